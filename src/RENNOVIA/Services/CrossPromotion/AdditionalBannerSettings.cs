/*
 * Asset holding the lock-screen prefab and the banner close-button prefabs. Whenever it is
 * enabled, an unset CustomCancelButton is filled with DefaultCancelButton, so CustomCancelButton
 * serves as the fallback-resolved button.
 */
using UnityEngine;

namespace RENNOVIA.Services.CrossPromotion
{
[CreateAssetMenu(fileName = "Additional settings for banner", menuName = "CrossPromotion/Utils/Additional banner settings")]
public class AdditionalBannerSettings : ScriptableObject
{
    public GameObject LockScreenPrefab;

    [Header("Cancel banner prefabs")]
    [Tooltip ("Will be picked, if CustomCancelButton is null")]
    public GameObject DefaultCancelButton;
    public GameObject CustomCancelButton;

    void OnEnable()
    {
        if (CustomCancelButton == null)
        {
            CustomCancelButton = DefaultCancelButton;
        }
    }
}
}
