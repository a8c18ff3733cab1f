/// <summary>
/// Suffixes a key with an underscore and the detected app store.
/// </summary>
public static class RemoteSettingsWrapper {
public static string GetPlatformDependantKey (string key) {
    return key + "_" + MgUnityExtension.AutoDetect (MageAppStore.std);
}
}
