namespace RENNOVIA.Services.CrossPromotion
{
/// <summary>
/// One promoted app, by the tag its bundles and prefabs are named with.
/// </summary>
public class AppBundleInfo
{
public string appTag;

public AppBundleInfo(string appTag)
{
    this.appTag = appTag;
}

public string GetIconAssetBundleName(MageAppUILang lang)
{
    return GetAssetBundleName(CrossConstants.defaultIcoBundleName, lang);
}

public string GetBannerAssetBundleName(MageAppUILang lang)
{
    return GetAssetBundleName(CrossConstants.defaultBannerBundleName, lang);
}

string GetAssetBundleName(string bundleType, MageAppUILang lang)
{
    return string.Format("{0}-{1}-{2}-{3}", CrossConstants.defaultPrefabBundleName, appTag, bundleType, lang.ToString());
}
}
}
