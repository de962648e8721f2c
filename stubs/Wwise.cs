// Stand-in for the Wwise sound engine: posting an event reports it and returns a playing id. No sound.
using UnityEngine;

public static class AkSoundEngine
{
    static uint lastId;
    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        Engine.Report($"sound {eventName} on {gameObject.name}");
        return ++lastId;
    }
    public static void StopPlayingID(uint playingId) { }
}

public static class AkBankManager
{
    public static void LoadBankAsync(string bankName) { }
}

public class AkEvent : MonoBehaviour { }
