/*
 * Tests for CPStateController. They cover starting from the bundled config or a downloaded slot,
 * the remote update that writes the config and then its images into slot 1, per-language sequences
 * and whether the stamp is enabled, and which apps are kept. The constructor listens for
 * "mg_cpRemoteUpdateData" and records each report as "loader state" in reports; tests wait on it
 * and compare it. Remote files are served under "content". Config and NewConfig build config text,
 * and Slot, Bundled and Ids name the paths and results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StateControllerTests : TestHost
{
    /// <summary>
    /// Three free apps written with single quotes, which Config turns into double quotes.
    /// </summary>
    const string Abc = "'appA': {'appId': 'com.a', 'appTp': 'free'}, 'appB': {'appId': 'com.b', 'appTp': 'free'}, 'appC': {'appId': 'com.c', 'appTp': 'free'}";
    readonly List<string> reports = new List<string>();

    public StateControllerTests()
    {
        // xUnit creates a new instance for each test, so reports holds only the current test's
        // update steps.
        Messenger.AddListener<DLCLoader.ActionState, string>("mg_cpRemoteUpdateData", (state, name) => reports.Add(name + " " + state));
    }

    [Fact]
    public void StartReadsBundledConfigForCurrentLanguage()
    {
        CPStateController state = StartController();
        EngineLoop.Frame();

        Assert.Equal(0, state.activeUpdate);
        Assert.Equal("1.31.0.1", state.appDataHolder.BundleId);
        // In English the bundled sequence is appA, appB, appC. Switching to Russian reorders the
        // apps, the banner and the stamp list to appB, appA, appC. German has no list of its own
        // and gets the English order back, with the stamp still enabled.
        Assert.Equal(new[] { "appA", "appB", "appC" }, Ids(state));
        Assert.Equal("PLAY APP A", state.appDataHolder.ActiveBanner.langInfo.bannerText.h1);
        Assert.Equal(new[] { "appA", "appB", "appC" }, state.appDataHolder.StampBundles);
        Assert.True(CPStateController.stampEnabled);

        AppState.instance.currentLang = MageAppUILang.ru;
        Assert.Equal(new[] { "appB", "appA", "appC" }, Ids(state));
        Assert.Equal("ИГРАЙ В B", state.appDataHolder.ActiveBanner.langInfo.bannerText.h1);
        Assert.Equal(new[] { "appB", "appA", "appC" }, state.appDataHolder.StampBundles);

        AppState.instance.currentLang = MageAppUILang.de;
        Assert.Equal("PLAY APP A", state.appDataHolder.ActiveBanner.langInfo.bannerText.h1);
        Assert.Equal(new[] { "appA", "appB", "appC" }, state.appDataHolder.StampBundles);
        Assert.True(CPStateController.stampEnabled);
    }

    [Fact]
    public void RemoteUpdateSwitchesSlotAndHolder()
    {
        // The served config has a new id and a new sequence. The update must move to slot 1 and
        // store the config text unchanged.
        string config = NewConfig("1.31.0.2");
        Serve("content", "/UI/CP/" + Application.platform + "/cp31a.json", config);
        ServeImages();
        int stampUpdates = 0;
        Messenger.AddListener("mg_cpStampUpdate", () => stampUpdates++);
        CPStateController state = StartController();

        Assert.True(EngineLoop.RunUntil(() => state.activeUpdate == 1, 60f));
        Assert.Equal("1.31.0.2", state.appDataHolder.BundleId);
        Assert.Equal(new[] { "appC", "appA", "appB" }, Ids(state));
        Assert.Equal(config, File.ReadAllText(Slot(1) + "/cp31a.json"));
        // The expected slot files: icons for all three apps, hot and screenshot images only for
        // appB and appC, and the config. They are sorted ordinally to match the OrderBy below.
        string[] images = { "appA", "appB", "appB_hot", "appB_shot", "appC", "appC_hot", "appC_shot" };
        Assert.Equal(images.Select(i => i + ".png").Append("cp31a.json"), Directory.GetFiles(Slot(1)).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
        Assert.Equal(File.ReadAllBytes(Bundled("appB_hot.png")), File.ReadAllBytes(Slot(1) + "/appB_hot.png"));
        Assert.Equal(1, stampUpdates);
        Assert.Equal(DLCLoader.LoadingState.Ready, CPStateController.updateState);
        // The active slot is also kept in PlayerPrefs, and the stamp is told to update exactly
        // once.
        Assert.Equal(1, PlayerPrefs.GetInt("mg_CP31_ActiveUpdate", 0));
    }

    [Theory]
    [InlineData("1.31.0.2", 1)]
    [InlineData("1.31.0.1", 0)]
    public void RemoteAppConfigIsTakenBeforeCommonOne(string appConfigId, int slot)
    {
        // A config under the host's own path is taken instead of the common one. If its id equals
        // the bundled id, nothing switches even though the common config has a newer id.
        Serve("content", "/cpHost/UI/CP/" + Application.platform + "/cp31a.json", NewConfig(appConfigId));
        Serve("content", "/UI/CP/" + Application.platform + "/cp31a.json", NewConfig("1.31.0.3"));
        ServeImages();
        CPStateController state = StartController();

        Assert.True(EngineLoop.RunUntil(() => state.activeUpdate == slot && reports.Count > 0, 60f));
        EngineLoop.RunFor(30f);
        Assert.Equal(slot, state.activeUpdate);
        Assert.Equal(appConfigId, state.appDataHolder.BundleId);
    }

    [Fact]
    public void UnchangedBundleIdChangesNothing()
    {
        // The served config keeps the bundled id but has appA and appB swapped. The update is
        // aborted, nothing is written to slot 1, and the Russian order stays appB, appA, appC.
        Serve("content", "/UI/CP/" + Application.platform + "/cp31a.json", bundledConfig.Replace("appB\", \"appA", "appA\", \"appB"));
        ServeImages();
        CPStateController state = StartController();

        Assert.True(EngineLoop.RunUntil(() => reports.Count > 0, 60f));
        EngineLoop.RunFor(30f);
        Assert.Equal(new[] { "CPAppInfoLoader Abort" }, reports);
        Assert.Equal(0, state.activeUpdate);
        Assert.False(File.Exists(Slot(1) + "/cp31a.json"));
        Assert.Equal(DLCLoader.LoadingState.Ready, CPStateController.updateState);
        AppState.instance.currentLang = MageAppUILang.ru;
        Assert.Equal(new[] { "appB", "appA", "appC" }, Ids(state));
    }

    [Fact]
    public void GetSequenceAppFallsBackByLanguage()
    {
        CPStateController state = StartWith(Config(Abc, "'appA', 'appB', 'appC'",
            ", 'ru': {'langCfgInfo': {'defSeq': false, 'seq': ['appB', 'appA']}}, 'de': {'langCfgInfo': {'defSeq': false, 'seq': ['appC', 'appB']}}"));

        // German has its own sequence, yet its default order is expected; Russian returns its own
        // two apps. Passing none uses the current language (Russian here).
        Assert.Equal(new[] { "appA", "appB", "appC" }, state.appDataHolder.GetSequenceApp(MageAppUILang.de));
        Assert.Equal(new[] { "appB", "appA" }, state.appDataHolder.GetSequenceApp(MageAppUILang.ru));
        AppState.instance.currentLang = MageAppUILang.ru;
        Assert.Equal(new[] { "appB", "appA" }, state.appDataHolder.GetSequenceApp(MageAppUILang.none));
    }

    [Fact]
    public void ShortLanguageSequenceIgnoredForBannersButDisablesStamp()
    {
        // Russian lists just one app. The apps stay in the default order, but the language counts
        // as having an empty list and the stamp is disabled.
        CPStateController state = StartWith(Config(Abc, "'appA', 'appB', 'appC'", ", 'ru': {'langCfgInfo': {'defSeq': false, 'seq': ['appB']}}"));
        Assert.True(CPStateController.stampEnabled);

        AppState.instance.currentLang = MageAppUILang.ru;
        Assert.Equal(new[] { "appA", "appB", "appC" }, Ids(state));
        Assert.True(state.isEmptyAppListForCurrentLang);
        Assert.False(CPStateController.stampEnabled);
    }

    [Fact]
    public void BannersAndLoadListSkipOtherTypesAndHostApp()
    {
        CPStateController state = StartWith(Config(
            "'appP': {'appId': 'com.p', 'appTp': 'paid'}, 'cpHost': {'appId': 'com.h', 'appTp': 'free'}, 'appA': {'appId': 'com.a', 'appTp': 'free'}, 'appN': {'appId': 'com.n', 'appTp': 'none'}",
            "'appP', 'cpHost', 'ghost', 'appA', 'appN'"));

        // The paid app, the host app "cpHost" and "ghost" (which has no entry) are dropped; an app
        // of type none is kept. The load list holds both icons, plus hot and screenshot images for
        // appA only.
        Assert.Equal(new[] { "appA", "appN" }, Ids(state));
        Assert.Equal(new[] { "appA", "appN", "appA_hot", "appA_shot" }, state.appDataHolder.LoadingShortBundleIds);
        Assert.Equal(new[] { "appA", "appN" }, state.GetAppList(MageAppUILang.en).Select(app => app.appTag));
    }

    [Fact]
    public void InstalledAppsSkippedAfterFirstBanner()
    {
        // appA and appB are installed. appA stays first, appB is dropped, and the stamp list skips
        // it too.
        NativeDevice.installedApps.Add("com.sample.appa");
        NativeDevice.installedApps.Add("com.sample.appb");
        CPStateController state = StartController();

        Assert.Equal(new[] { "appA", "appC" }, Ids(state));
        Assert.Equal(new[] { "appA", "appC" }, state.appDataHolder.StampBundles);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("{\"BundleId\": \"1.31.0.9\", \"cfgInfo\": {\"seq\": [")]
    public void BrokenDownloadedSlotFallsBackToBundledConfig(string slotFile)
    {
        // Missing or truncated slot JSON both lead back to slot 0. The stored active slot is reset
        // to 0 and the bundled apps are used.
        CPStateController state = StartWith(slotFile);

        Assert.Equal(0, state.activeUpdate);
        Assert.Equal(0, PlayerPrefs.GetInt("mg_CP31_ActiveUpdate", -1));
        Assert.Equal("1.31.0.1", state.appDataHolder.BundleId);
        Assert.Equal(new[] { "appA", "appB", "appC" }, Ids(state));
        Assert.True(CPStateController.stampEnabled);
    }

    [Fact]
    public void FailedImageDownloadAbortsUpdateAfterRetries()
    {
        Serve("content", "/UI/CP/" + Application.platform + "/cp31a.json", NewConfig("1.31.0.2"));
        ServeImages();
        // One image is removed from the served folder, so the image step fails after the config
        // step succeeded.
        File.Delete(Path.Combine(folder, "content", "UI", "CP", "Textures", "appB_hot.png"));
        CPStateController state = StartController();

        Assert.True(EngineLoop.RunUntil(() => reports.Count > 0, 60f));
        float configDone = Time.time;
        Assert.True(EngineLoop.RunUntil(() => reports.Count > 1, 120f));
        // The abort comes more than 25 s after the config step, so the image step retries before
        // giving up. The controller stays on the bundled config.
        Assert.True(Time.time - configDone > 25f);
        Assert.Equal(new[] { "CPAppInfoLoader Complete", "CPAppImagesLoader Abort" }, reports);
        Assert.Equal(0, state.activeUpdate);
        Assert.Equal("1.31.0.1", state.appDataHolder.BundleId);
        Assert.Equal(DLCLoader.LoadingState.Ready, CPStateController.updateState);
    }

    [Fact]
    public void ImageKeyLeavingSlotFolderIsNotWritten()
    {
        string app = "\"appC\": {\"appId\": \"com.sample.appc\", \"appTp\": \"free\"}";
        Serve("content", "/UI/CP/" + Application.platform + "/cp31a.json",
            NewConfig("1.31.0.2").Replace(app, app + ", \"../x\": {\"appId\": \"com.x\", \"appTp\": \"free\"}"));
        Serve("content", "/UI/CP/x.png", "x");
        ServeImages();
        CPStateController state = StartController();

        Assert.True(EngineLoop.RunUntil(() => state.activeUpdate == 1, 60f));
        Assert.Contains("../x", state.appDataHolder.LoadingShortBundleIds);
        // The update still succeeds and lists the key, but no x.png may appear anywhere under
        // persistentDataPath.
        Assert.Empty(Directory.GetFiles(Application.persistentDataPath, "x.png", SearchOption.AllDirectories));
    }

    [Theory]
    [InlineData(0, 1)]
    [InlineData(1, 0)]
    public void UpdateDeniedFromSceneLevel(int scene, int slot)
    {
        // Updates are denied from scene 1 on. Scene 0 updates to slot 1 with two reports; scene 1
        // creates no slot folder and sends no report within 30 s.
        AppSettings.instance.cp.denyRunUpdateFromLevel = 1;
        SceneManager.LoadScene(scene);
        Serve("content", "/UI/CP/" + Application.platform + "/cp31a.json", NewConfig("1.31.0.2"));
        ServeImages();
        CPStateController state = StartController();

        EngineLoop.RunUntil(() => state.activeUpdate > 0, 30f);
        Assert.Equal(slot, state.activeUpdate);
        Assert.Equal(slot == 1, Directory.Exists(Slot(1)));
        Assert.Equal(slot * 2, reports.Count);
    }

    static CPStateController StartController()
    {
        return new GameObject("CPStateController").AddComponent<CPStateController>();
    }

    static CPStateController StartWith(string slotFile)
    {
        UseSlot1(slotFile);
        return StartController();
    }

    static string Config(string apps, string seq, string langs = "")
    {
        return ("{'BundleId': '1.31.0.7', 'cfgInfo': {'seq': [" + seq + "], 'apps': {" + apps + "}}, 'en': {'langCfgInfo': {'apps': {}}}" + langs + "}").Replace('\'', '"');
    }

    static string NewConfig(string bundleId)
    {
        // Puts the given id into the bundled config and changes its default sequence to appC,
        // appA, appB.
        return bundledConfig.Replace("1.31.0.1", bundleId).Replace("\"seq\": [\"appA\", \"appB\", \"appC\"]", "\"seq\": [\"appC\", \"appA\", \"appB\"]");
    }

    void ServeImages()
    {
        // Copies every PNG that ships in Resources/UI/CP into the served Textures folder, so
        // updates can download each image.
        string textures = Directory.CreateDirectory(Path.Combine(folder, "content", "UI", "CP", "Textures")).FullName;
        foreach (string image in Directory.GetFiles(Bundled(""), "*.png"))
        {
            File.Copy(image, Path.Combine(textures, Path.GetFileName(image)));
        }
    }

    static string Bundled(string file)
    {
        return Path.Combine(Application.dataPath, "Resources", "UI", "CP", file);
    }

    static string Slot(int slot)
    {
        // Folder of download slot n under persistentDataPath, where updates write the config and
        // its images.
        return Application.persistentDataPath + "/free/UI/CP/" + slot;
    }

    static string[] Ids(CPStateController state)
    {
        return state.appDataHolder.Apps.Select(a => a.shortBundleId).ToArray();
    }
}
