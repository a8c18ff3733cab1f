// Stand-in for PlayMaker's PlayMakerFSM (a MonoBehaviour in Unity; a plain class here): written from
// its callers in src/.
using System.Collections.Generic;

public class PlayMakerFSM
{
    // Stand-in only: every event name broadcast so far, oldest first.
    public static readonly List<string> broadcastEvents = new List<string>();

    public static void BroadcastEvent(string fsmEventName)
    {
        broadcastEvents.Add(fsmEventName);
        UnityEngine.Debug.Log("PlayMaker: " + fsmEventName);
    }
}
