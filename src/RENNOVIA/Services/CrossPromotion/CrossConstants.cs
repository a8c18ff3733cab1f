namespace RENNOVIA.Services.CrossPromotion
{
/// <summary>
/// Names shared by the bundle loaders: bundles are named prefix-appTag-icon-lang and prefix-appTag-banner-lang.
/// </summary>
public static class CrossConstants
{
public const string defaultPrefabBundleName = "crosspromo";
public const string defaultIcoBundleName = "icon";
public const string defaultBannerBundleName = "banner";
public const string crossDefaultBannerPath = "CrossPromotion/DefaultBanner";
public const string additionalBannerComponentsPath = "CrossPromotion/AdditionalBannerSettings";
public const string cancelButtonPrefabName = "cancel_button";
}
}
