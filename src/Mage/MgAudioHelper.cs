using UnityEngine;

public static class MgAudioHelper
{
    // Blank placeholder for the click sound's art.
    static AudioClip _click;

    public static void Click()
    {
        if (_click == null) _click = AudioClip.Create("click", 441, 1, 44100, false);
        AudioSource.PlayClipAtPoint(_click, Vector3.zero);
    }
}
