// Stand-in for the Wwise sound engine's C# surface: no audio; it keeps the events posted and the
// ids still playing, and forgets an id when it is stopped.
using System.Collections.Generic;
using UnityEngine;

public static class AkSoundEngine
{
    private static uint lastPlayingId;
    /// <summary>Playing id to the event posted and the object it plays on.</summary>
    public static readonly Dictionary<uint, (object eventId, GameObject gameObject)> playing = new Dictionary<uint, (object, GameObject)>();

    public static uint PostEvent(uint eventId, GameObject gameObject) => Post(eventId, gameObject);
    public static uint PostEvent(string eventName, GameObject gameObject) => Post(eventName, gameObject);

    private static uint Post(object eventId, GameObject gameObject)
    {
        lock (playing)
        {
            playing[++lastPlayingId] = (eventId, gameObject);
            return lastPlayingId;
        }
    }

    public static void StopPlayingID(uint playingId)
    {
        lock (playing) playing.Remove(playingId);
    }
}
