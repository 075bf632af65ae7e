// Stand-in for UnityEngine.Networking (the HLAPI): the game runs as a single-player host, so the
// host sets NetworkServer.active and nothing goes over a network.
namespace UnityEngine.Networking
{
    public class NetworkIdentity : MonoBehaviour
    {
        public bool localPlayerAuthority;
    }

    public static class NetworkServer
    {
        public static bool active { get; set; }
    }
}
