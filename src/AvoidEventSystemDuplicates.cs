using UnityEngine;
using EventSystem = UnityEngine.EventSystems.EventSystem;
/// <summary>
/// This script is needed to avoid duplications of EventSystem objects, when cross plugin is added to the already existing 
/// project that already has are used EventSystem component in some UI components
/// </summary>
public class AvoidEventSystemDuplicates : MonoBehaviour
{
public GameObject eventSystemObj;

void Awake()
{
// Turns on the bundled EventSystem only when the scene has no active one.
if (eventSystemObj != null && EventSystem.current == null)
{
    eventSystemObj.SetActive(true);
}
}
}
