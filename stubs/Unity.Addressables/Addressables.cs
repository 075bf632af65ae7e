// Stand-in for Unity.Addressables: a key loads at once from the game's content stand-in
// (RoR2/Content.cs), so WaitForCompletion only hands the result on.
namespace UnityEngine.AddressableAssets
{
    public struct AsyncOperationHandle<T>
    {
        private readonly T result;
        internal AsyncOperationHandle(T result) { this.result = result; }
        public T WaitForCompletion() => result;
    }

    public static class Addressables
    {
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object =>
            new AsyncOperationHandle<T>(RoR2.LegacyResourcesAPI.Load<T>((string)key));
    }
}
