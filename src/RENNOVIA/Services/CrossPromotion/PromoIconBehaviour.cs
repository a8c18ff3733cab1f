using UnityEngine;

namespace RENNOVIA.Services.CrossPromotion
{
/// <summary>
/// A loaded promo icon and the banner it opens: the default banner until its own one is loaded.
/// </summary>
public class PromoIconBehaviour : MonoBehaviour
{
public string appTag;
public MageAppUILang lang;
public GameObject banner;

public void Init(string appTag, MageAppUILang lang)
{
    this.appTag = appTag;
    this.lang = lang;
}

public void AssignDefaultBanner(GameObject defaultBanner)
{
    banner = defaultBanner;
}

public void AssignLoadedBanner(PromoBannerBehaviour loadedBanner)
{
    banner = loadedBanner.gameObject;
}
}
}
