/*
 * Tests for cross-promo bundle loading. UseApps renames the bundled config's three apps,
 * ServeBundles serves fake icon and banner bundles for those tags, and MakeManager adds a
 * CrossBundlesLoader and a CrossManager to a new object. Each test then runs EngineLoop until
 * objects with names like "j9b-banner-en" appear or stay absent. Together they check load order,
 * the place limit, how failures release the queue and are retried, language switches, and how
 * RuntimeBundleManager answers from its cache and pending callbacks. Each test uses its own tag
 * prefix, so the names GameObject.Find looks for differ between tests.
 */
using System.Collections.Generic;
using RemoteAssets;
using RENNOVIA.Services.CrossPromotion;
using UnityEngine;
using Xunit;

public class BundleTests : TestHost
{
    [Fact]
    public void LoaderLoadsIconThenBannerOfFirstPlacesWithCustomCancel()
    {
        // Three apps but only two places, so the test expects the loader to stop after the second
        // app.
        UseApps("j9a", "j9b", "j9c");
        ServeBundles("j9a", "j9b", "j9c");
        GameObject custom = new GameObject("MyCancel");
        custom.AddComponent<MeshRenderer>();
        custom.transform.localScale = new Vector3(2f, 3f, 1f);
        Resources.Load<AdditionalBannerSettings>(CrossConstants.additionalBannerComponentsPath).CustomCancelButton = custom;
        var icons = new List<string>();
        CrossBundlesLoader loader = MakeManager(2);
        // Each icon event records the icon's name and how many banners already sit under the
        // loader. "j9a-icon-en:0" followed by "j9b-icon-en:1" means the order is icon A, banner A,
        // icon B, because app A's banner exists before app B's icon is raised.
        loader.DownloadedIconEvent += icon => icons.Add(icon.name + ":" + loader.GetComponentsInChildren<PromoBannerBehaviour>().Length);

        Assert.True(EngineLoop.RunUntil(() => GameObject.Find("j9b-banner-en") != null, 60f));
        EngineLoop.RunFor(30f);

        Assert.Equal(new[] { "j9a-icon-en:0", "j9b-icon-en:1" }, icons);
        Assert.Null(GameObject.Find("j9c-icon-en"));
        GameObject banner = GameObject.Find("j9a-banner-en");
        Assert.Equal("j9a", banner.GetComponent<PromoBannerBehaviour>().appTag);
        GameObject close = banner.FindChild("close_banner");
        // close_banner must hang directly under the banner's first child, not under the banner
        // root.
        Assert.Same(banner.transform.GetChild(0), close.transform.parent);
        Assert.Equal(new Vector3(2f, 3f, 1f), close.GetComponent<BoxCollider>().size);
        Assert.Equal("MyCancel(Clone)", banner.FindChild("cancel_button").transform.GetChild(0).name);
    }

    [Fact]
    public void FailedBundleReleasesQueueAndIsRetriedAfterTenMinutes()
    {
        UseApps("r1a", "r1b", "r1c");
        // Only the second app is served, so the first app's icon download fails first.
        ServeBundles("r1b");
        float failedAt = -1f;
        BundleDownloadEventHandler failed = args => failedAt = Time.time;
        RuntimeBundleManager.GetInstance().DownloadFailed += failed;
        MakeManager(2);

        // The second app's banner still arrives, so a failed bundle does not block the queue.
        Assert.True(EngineLoop.RunUntil(() => GameObject.Find("r1b-banner-en") != null, 60f));
        RuntimeBundleManager.GetInstance().DownloadFailed -= failed;
        // Serves the first app only after its failure, so any later success must come from a
        // retry.
        ServeBundles("r1a");
        // Runs until one second short of 600 s after the failure. With no icon at that point, the
        // retry cannot have happened early.
        EngineLoop.RunFor(failedAt + 599f - Time.time);
        Assert.Null(GameObject.Find("r1a-icon-en"));

        // Within the following minute the retry brings both the icon and the banner.
        Assert.True(EngineLoop.RunUntil(() => GameObject.Find("r1a-banner-en") != null, 60f));
        Assert.NotNull(GameObject.Find("r1a-icon-en"));
    }

    [Fact]
    public void BundleWithoutAppAssetReleasesQueue()
    {
        UseApps("w1a", "w1b", "w1c");
        ServeBundles("w1b");
        // This icon bundle holds an object named "other" instead of the app tag, so the loader
        // finds no app asset in it.
        Serve("blobs", "/app-communication/release/w1a/crosspromo-w1a-icon-en.unity3d", "other: MeshRenderer\n");
        MakeManager(2);

        Assert.True(EngineLoop.RunUntil(() => GameObject.Find("w1b-banner-en") != null, 60f));
        Assert.Null(GameObject.Find("w1a-icon-en"));
    }

    [Fact]
    public void LanguageSwitchLoadsBundlesOfAppsWhoseFirstLanguageWaitsToRetry()
    {
        UseApps("p2a", "p2b", "p2c");
        int failures = 0;
        BundleDownloadEventHandler failed = args => failures++;
        RuntimeBundleManager.GetInstance().DownloadFailed += failed;
        MakeManager(2);
        // Nothing is served, so both English apps of the two places fail and then wait for their
        // retry.
        Assert.True(EngineLoop.RunUntil(() => failures == 2, 60f));
        RuntimeBundleManager.GetInstance().DownloadFailed -= failed;

        ServeBundles("p2a", "p2b", "p2c");
        // The Russian bundles are served and Russian is switched on. Their loading must not wait
        // out the English retry delay.
        AppState.instance.currentLang = MageAppUILang.ru;

        Assert.True(EngineLoop.RunUntil(() => GameObject.Find("p2a-banner-ru") != null, 60f));
        Assert.NotNull(GameObject.Find("p2b-banner-ru"));
    }

    [Fact]
    public void ClearLangDataStopsRemainingAppsOfLanguage()
    {
        UseApps("c1a", "c1b", "c1c");
        ServeBundles("c1a", "c1b", "c1c");
        CrossBundlesLoader loader = MakeManager(3);

        Assert.True(EngineLoop.RunUntil(() => GameObject.Find("c1a-icon-en") != null, 60f));
        loader.ClearLangData(MageAppUILang.en);
        Assert.True(EngineLoop.RunUntil(() => GameObject.Find("c1a-banner-en") != null, 60f));
        EngineLoop.RunFor(30f);

        Assert.Null(GameObject.Find("c1b-icon-en"));
    }

    [Fact]
    public void LanguageQueueGoesOnAfterSwitchingBack()
    {
        UseApps("s1a", "s1b", "s1c");
        ServeBundles("s1a", "s1b", "s1c");
        MakeManager(3);

        Assert.True(EngineLoop.RunUntil(() => GameObject.Find("s1a-icon-en") != null, 60f));
        // Switching away after the first icon and back 60 s later must resume the English queue up
        // to the third app's banner.
        AppState.instance.currentLang = MageAppUILang.ru;
        EngineLoop.RunFor(60f);
        AppState.instance.currentLang = MageAppUILang.en;

        Assert.True(EngineLoop.RunUntil(() => GameObject.Find("s1c-banner-en") != null, 60f));
    }

    [Fact]
    public void CachedBundleAnswersAtOnce()
    {
        const string name = "crosspromo-m10-icon-en";
        ServeBundles("m10");
        RuntimeBundleManager manager = RuntimeBundleManager.GetInstance();
        // The first request finds nothing cached and returns null. The wait on the next line
        // expects that same request to fill the cache.
        Assert.Null(manager.GetAssetBundle(name));
        Assert.True(EngineLoop.RunUntil(() => manager.GetAssetBundle(name) != null, 60f));
        AssetBundle bundle = manager.GetAssetBundle(name);

        var answers = new List<AssetBundle>();
        BundleDownloadEventHandler completed = args => answers.Add(args.bundle);
        manager.DownloadCompleted += completed;
        // For a cached bundle, DownloadCompleted is raised during this call, because the handler
        // is removed on the very next line and still has to see exactly this bundle.
        manager.GetAssetBundleAsync(name);
        manager.DownloadCompleted -= completed;

        Assert.Equal(new[] { bundle }, answers);
        // The served body names an object "m10", so the bundle holds an asset under the tag name.
        Assert.NotNull(bundle.LoadAsset<GameObject>("m10"));
    }

    [Fact]
    public void QueuedCallbackTakesCompletionBeforeEvent()
    {
        const string name = "crosspromo-q10-banner-en";
        ServeBundles("q10");
        RuntimeBundleManager manager = RuntimeBundleManager.GetInstance();
        var events = new List<string>();
        var calls = new List<string>();
        BundleDownloadEventHandler completed = args => events.Add(args.bundleName);
        manager.DownloadCompleted += completed;
        // Two callback requests for the same bundle while the first is pending. Both callbacks
        // run, in request order.
        manager.GetAssetBundleWithCallback(name, args => calls.Add(args.bundleName));
        manager.GetAssetBundleWithCallback(name, args => calls.Add("also " + args.bundleName));
        EngineLoop.RunUntil(() => calls.Count > 1, 60f);
        // After the download, a callback request is answered from memory with the message
        // "Downloaded from RAM". The event list staying empty shows that callback requests never
        // raise DownloadCompleted.
        manager.GetAssetBundleWithCallback(name, args => calls.Add(args.message));
        manager.DownloadCompleted -= completed;

        Assert.Equal(new[] { name, "also " + name, "Downloaded from RAM" }, calls);
        Assert.Empty(events);
    }

    // The bundled config with its apps renamed, as the active download slot 1.
    static void UseApps(string a, string b, string c)
    {
        UseSlot1(bundledConfig.Replace("appA", a).Replace("appB", b).Replace("appC", c));
    }

    /// <summary>
    /// Serves an icon and a banner for each tag in both English and Russian under the release path.
    /// Each body line names an object (with "/" for child paths) and optionally a component. Banner
    /// bodies add a "scale" child and "scale/cancel_button", which the first test looks up.
    /// </summary>
    void ServeBundles(params string[] tags)
    {
        foreach (string tag in tags)
        {
            foreach (string lang in new[] { "en", "ru" })
            {
                string path = "/app-communication/release/" + tag + "/crosspromo-" + tag + "-";
                Serve("blobs", path + "icon-" + lang + ".unity3d", tag + ": MeshRenderer\n");
                Serve("blobs", path + "banner-" + lang + ".unity3d", tag + ": MeshRenderer\n" + tag + "/scale: MeshRenderer\n" + tag + "/scale/cancel_button\n");
            }
        }
    }

    /// <summary>
    /// numberOfPlaces limits how many apps get bundles. With 2, the third app in the sequence is
    /// never loaded.
    /// </summary>
    static CrossBundlesLoader MakeManager(int places)
    {
        GameObject manager = new GameObject("CrossManager");
        CrossBundlesLoader loader = manager.AddComponent<CrossBundlesLoader>();
        manager.AddComponent<CrossManager>().numberOfPlaces = places;
        return loader;
    }
}
