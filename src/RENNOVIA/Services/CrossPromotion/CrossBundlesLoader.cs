using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RENNOVIA.Services.CrossPromotion
{
/// <summary>
/// Loads one language's promo icons and then their banners from remote bundles, allowing only one
/// bundle load per language at a time.
/// </summary>
public class CrossBundlesLoader : MonoBehaviour
{
public delegate void IconDownloadEventHandler(PromoIconBehaviour iconCtrlComp);
public event IconDownloadEventHandler DownloadedIconEvent;

/// <summary>
/// Fetched in Start and again lazily in LoadIcon if still null; LoadBanner relies on it already
/// being set.
/// </summary>
private RuntimeBundleManager _bundleLoader;

// Varible for checking all requested langs at once and download priority if there are more langs than the max number of loading bundles curently.
Dictionary<MageAppUILang, bool> _requestedLangsLoaderState;

/// <summary>
/// Caches the default banner prefab so Resources.Load runs only until it first returns a non-null
/// asset.
/// </summary>
GameObject _defaultBannerPrefabContainer;
GameObject _defaultBannerPrefab
{
get
{
    if (_defaultBannerPrefabContainer == null)
    {
        _defaultBannerPrefabContainer = Resources.Load<GameObject>(CrossConstants.crossDefaultBannerPath);
    }
    return _defaultBannerPrefabContainer;
}
}

/// <summary>
/// Static cache shared by every loader instance; loaded from Resources on first use.
/// </summary>
static AdditionalBannerSettings _bannerSettingsContainer;
static AdditionalBannerSettings _bannerSettings
{
get
{
    if (_bannerSettingsContainer == null)
    {
    _bannerSettingsContainer = Resources.Load<AdditionalBannerSettings>(CrossConstants.additionalBannerComponentsPath);
    }
    return _bannerSettingsContainer;
}
}
/// <summary>
/// Never assigned; the close button is CustomCancelButton of the shared settings, which holds
/// DefaultCancelButton where none is set.
/// </summary>
GameObject _bannerCloseButtonContainer;
GameObject _bannerCloseButton
{
get
{
    return _bannerSettings.CustomCancelButton;
}
}

public static GameObject _bannerLockScreen
{
get
{

    return _bannerSettings.LockScreenPrefab;
}
}

/// <summary>
/// Скачивает список картинок (promotion) из тех, что лежат в бандлах, для той локализации, которая передается. Пока что возможно только для одной локализации одновременно.
/// </summary>
/// <param name="lang">Локализация, для которой надо скачать баннеры.</param>
/// <param name="numberOfPlaces">Maximum number of ad places runinng simultaneously (passed from CrossManager).</param>
public void RunDownloader(MageAppUILang lang, int numberOfPlaces)
{
// Created on demand because ClearLangData or RunDownloader may be called first.
if (_requestedLangsLoaderState == null)
{
    _requestedLangsLoaderState = new Dictionary<MageAppUILang, bool>();
}

// A language that is already requested is ignored, so repeat calls don't start a second coroutine.
if (numberOfPlaces <= 0 || _requestedLangsLoaderState.ContainsKey(lang))
{
    return;
}

_requestedLangsLoaderState.Add(lang, false);

StartCoroutine(LoadAllPromosConsequentially(lang, numberOfPlaces));
}

/// <summary>
/// Removing the key makes a running coroutine for that language stop at its next check.
/// </summary>
public void ClearLangData(MageAppUILang lang)
{
if (_requestedLangsLoaderState == null)
{
    _requestedLangsLoaderState = new Dictionary<MageAppUILang, bool>();
}

if (_requestedLangsLoaderState.ContainsKey(lang))
{
    _requestedLangsLoaderState.Remove(lang);
}
}

// Loading all needed icon bundles after each other to make global lang change smoother
// (each next icon bundle will start loading after previous prefab extrancted to the Scene)
private IEnumerator LoadAllPromosConsequentially(MageAppUILang lang, int numberOfPlaces)
{
// The app list needs CrossManager to be initialized, so this polls once per frame until it is.
while (!GlobalSingletonBehaviour<CrossManager>.instance.initialized)
{
    yield return new WaitForEndOfFrame();
}

var availableTags = GlobalSingletonBehaviour<CPStateController>.instance.GetAppList(lang);
// Loads at most numberOfPlaces apps; with 3 places and 2 tags, only the first 2 load.
for (var i = 0; i < numberOfPlaces; ++i)
{
    if (i < availableTags.Count)
    {
        // True means an icon or banner load is in flight, so this waits until ProcessBanner or a
        // failure resets it.
        while (_requestedLangsLoaderState.ContainsKey(lang) && _requestedLangsLoaderState[lang])
        {
            yield return new WaitForEndOfFrame();
        }

        // The language was cleared while waiting, so the rest of its loads are dropped.
        if (!_requestedLangsLoaderState.ContainsKey(lang))
        {
            break;
        }
        _requestedLangsLoaderState[lang] = true;

        LoadIcon(lang, availableTags[i]);
    }
}
}

/// <summary>
/// Resets the busy flag so the queue isn't stuck after a failed bundle; the language comes from the
/// bundle name.
/// </summary>
private void OnDownloadFailed(RemoteAssets.BundleDownloadEventArgs args)
{
var loadedLang = StringUtility.GetLangFromBundleName(args.bundleName);
if (_requestedLangsLoaderState.ContainsKey(loadedLang))
{
    _requestedLangsLoaderState[loadedLang] = false;
}
}

private void LoadIcon(MageAppUILang lang, AppBundleInfo appData)
{
if (_bundleLoader == null)
{
    _bundleLoader = RuntimeBundleManager.GetInstance();
}

_bundleLoader.GetAssetBundleWithCallback(appData.GetIconAssetBundleName(lang), (RemoteAssets.BundleDownloadEventArgs args) => {
    // The bundle callback starts a coroutine because loading an asset from the bundle is
    // asynchronous.
    StartCoroutine(LoadItemAsync(lang, appData, args.bundle, ProcessIcon));
});
}

private void LoadBanner(MageAppUILang lang, AppBundleInfo appData, PromoIconBehaviour iconCtrlComp)
{
_bundleLoader.GetAssetBundleWithCallback(appData.GetBannerAssetBundleName(lang), (RemoteAssets.BundleDownloadEventArgs args) => {
    StartCoroutine(LoadItemAsync(lang, appData, args.bundle, ProcessBanner, iconCtrlComp));
});
}

private IEnumerator LoadItemAsync(MageAppUILang lang, AppBundleInfo appData, AssetBundle bundle, System.Action<MageAppUILang, AppBundleInfo, GameObject, PromoIconBehaviour> callback, PromoIconBehaviour iconCtrlComp = null)
{   
// With a null bundle no callback runs and the busy flag stays set until OnDownloadFailed resets
// it; a bundle without the app's asset resets it here.
if (bundle != null)
{
    AssetBundleRequest request = bundle.LoadAssetAsync<GameObject>(appData.appTag);
    yield return request;

    if (request.asset != null)
    {
        var newObject = Instantiate(request.asset) as GameObject;
        if (newObject != null)
        {
            // Parented to the loader with a reset local transform, so the prefab's own offsets are
            // dropped.
            newObject.transform.parent = transform;
            newObject.transform.localScale = Vector3.one;
            newObject.transform.localPosition = Vector3.zero;
            newObject.transform.localRotation = Quaternion.identity;

            if (callback != null)
            {
                callback(lang, appData, newObject, iconCtrlComp);
            }
        }
    }
    else if (_requestedLangsLoaderState.ContainsKey(lang))
    {
        _requestedLangsLoaderState[lang] = false;
    }
}
}

private void ProcessIcon(MageAppUILang lang, AppBundleInfo appData, GameObject prefab, PromoIconBehaviour iconCtrlComp)
{
prefab.name = StringUtility.GetIconObjName(appData.appTag, lang);
var prefabCtrlComp = prefab.GetComponent<PromoIconBehaviour>();
if (prefabCtrlComp == null)
{
    prefabCtrlComp = prefab.AddComponent<PromoIconBehaviour>();
}

prefabCtrlComp.Init(appData.appTag, lang);
prefabCtrlComp.AssignDefaultBanner(_defaultBannerPrefab);

if (DownloadedIconEvent != null)
{
DownloadedIconEvent(prefabCtrlComp);
}

// The banner loads only after its icon is set up, keeping the one-at-a-time chain per language.
LoadBanner(lang, appData, prefabCtrlComp);
}

private void ProcessBanner(MageAppUILang lang, AppBundleInfo appData, GameObject prefab, PromoIconBehaviour iconCtrlComp)
{
// Cleared first, so the next icon in the queue can start even if the rest of this method throws. A
// language cleared meanwhile stays out, so that RunDownloader can request it again.
if (_requestedLangsLoaderState.ContainsKey(lang))
{
    _requestedLangsLoaderState[lang] = false;
}

prefab.name = StringUtility.GetBannerObjName(appData.appTag, lang);

// Expects the banner prefab to have at least one child, which acts as the scale root.
var scaleTransform = prefab.transform.GetChild(0);

// An invisible object whose collider takes touches over the close button image.
var closeButton = new GameObject("close_banner");
closeButton.transform.parent = scaleTransform;
closeButton.transform.localPosition = Vector3.zero;
closeButton.transform.localScale = Vector3.one;
closeButton.transform.localRotation = Quaternion.identity;

var buttonParent = prefab.FindChild(CrossConstants.cancelButtonPrefabName);
if (buttonParent == null)
{
    buttonParent = prefab;
}

// The instance's own scale is kept, because reparenting would otherwise change its local scale.
var closeBtnPrefab = GameObject.Instantiate<GameObject>(_bannerCloseButton);
var closeBtnScale = closeBtnPrefab.transform.localScale;
closeBtnPrefab.transform.parent = buttonParent.transform;
closeBtnPrefab.transform.localPosition = Vector3.zero;
closeBtnPrefab.transform.localScale = closeBtnScale;

var closeBtnBounds = CrossUtils.GetRendBounds(closeBtnPrefab);
var closeBtnCollider = closeButton.AddComponent<BoxCollider>();
closeBtnCollider.size = new Vector3(closeBtnBounds.size.x, closeBtnBounds.size.y, 1);
// The renderer bounds are in world space, so the center is converted into the close button's local
// space.
closeBtnCollider.center = closeButton.transform.InverseTransformPoint(closeBtnBounds.center);

var bannerGroupBounds = CrossUtils.GetBoundsOfObjectGroupInWorldSpace(prefab);
var position = closeButton.transform.position;
// Sits 0.01 past the banner group's farthest z so the close collider is found ahead of the banner.
position.z = bannerGroupBounds.max.z + 0.01f;
closeButton.transform.position = position;

// Starting position of zones slides back to them after second banner is shown (watch PromoBannerBehaviour Awake)
prefab.SetActive(false);

var prefabCtrlComp = prefab.GetComponent<PromoBannerBehaviour>();
if (prefabCtrlComp == null)
{
    prefabCtrlComp = prefab.AddComponent<PromoBannerBehaviour>();
}
prefabCtrlComp.appTag = appData.appTag;

// Reactivating runs the component's Awake after appTag has been set.
prefab.SetActive(true);

if (iconCtrlComp != null)
{
    iconCtrlComp.AssignLoadedBanner(prefabCtrlComp);
}
}

void Start()
{
_bundleLoader = RuntimeBundleManager.GetInstance();
_bundleLoader.DownloadFailed += OnDownloadFailed;

// Xiaomi x86 bundles caching failure fix attempt
if (Caching.cacheCount > 0)
{
    var cache = Caching.GetCacheAt(0);
    if (cache.valid)
    {
        // Seven days in seconds: 7*24*60*60 = 604800.
        cache.expirationDelay = 7*24*60*60;
    }
}
}

void OnDestroy()
{
if (_bundleLoader != null)
{
    _bundleLoader.DownloadFailed -= OnDownloadFailed;
}
}
}
}
