/*
 * Builds store page links for the platform's store, checks installed apps through NativeDevice,
 * and classifies a camera's aspect ratio against four common ratios.
 */
using Mage;
using UnityEngine;

public static class MgCommonUtils
{
    /// <summary>
    /// These two arrays run in parallel: index i of _ratios names the ratio at index i of
    /// _ratioNames.
    /// </summary>
    static readonly float[] _ratios = { 4f / 3f, 3f / 2f, 16f / 10f, 16f / 9f };
    static readonly MageAppAspectRatio[] _ratioNames = { MageAppAspectRatio.Aspect4by3, MageAppAspectRatio.Aspect3by2, MageAppAspectRatio.Aspect16by10, MageAppAspectRatio.Aspect16by9 };

    public static string GetAppStoreUri(string appId)
    {
        // Only iPhone and macOS players get the Apple link; every other platform, including the
        // editor, gets the Google Play link.
        if (MgUnityExtension.AutoDetect(MageAppStore.std) == MageAppStore.apple) return "https://apps.apple.com/app/id" + appId;
        return "https://play.google.com/store/apps/details?id=" + appId;
    }

    /// <summary>
    /// The store page of the brand's apps.
    /// </summary>
    public static string GetAppsDevUri()
    {
        string developer = PrjSettings.instance.brand.ToString();
        if (MgUnityExtension.AutoDetect(MageAppStore.std) == MageAppStore.apple) return "https://apps.apple.com/developer/" + developer;
        return "https://play.google.com/store/apps/developer?id=" + developer;
    }

    public static bool IsAppInstalled(string appId)
    {
        return NativeDevice.IsAppInstalled(appId);
    }

    /// <summary>
    /// The common ratio the camera's aspect (landscape or portrait) is closest to, within 0.01.
    /// </summary>
    public static MageAppAspectRatio GetAspectRatio(Camera camera)
    {
        // Portrait aspects are inverted first, so 1080x1920 gives 0.5625, becomes 1.7778, and lies
        // within 0.01 of 16/9.
        float aspect = camera.aspect < 1f ? 1f / camera.aspect : camera.aspect;
        for (int i = 0; i < _ratios.Length; i++)
        {
            if (Mathf.Abs(aspect - _ratios[i]) < 0.01f) return _ratioNames[i];
        }
        return MageAppAspectRatio.AspectOthers;
    }
}
