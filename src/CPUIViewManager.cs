using UnityEngine;

/// <summary>
/// Root component of the cross-promotion view.
/// </summary>
public class CPUIViewManager : MonoBehaviour
{
    void Start()
    {
        foreach (CPAppHotInfo hotInfo in GetComponentsInChildren<CPAppHotInfo>())
        {
            hotInfo.UpdateAppInfo();
        }
    }
}
