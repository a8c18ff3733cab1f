/*
 * Tests for the small helpers around the cross-promo code: request signing, URL building, XML
 * loading, bundle-name strings, platform-dependent keys, EventSystem deduplication and the lock
 * screen collider. Tests that change shared state (the Resources folder, Application.platform)
 * undo it in a finally block. Send and MakeAvoider are the shared setup steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RENNOVIA.Services.CrossPromotion;
using Unity3dAzure.StorageServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using Xunit;

public class HelperTests : TestHost
{
    /// <summary>
    /// Target type for XMLHelper.FromXml. Its field names match the elements written to item.xml.
    /// </summary>
    public class Item
    {
        public string Name;
        public int Count;
    }

    [Fact]
    public void AuthorizedRequestIsAcceptedUntilSignedHeaderChanges()
    {
        Serve("blobs", "/box/a.txt", "hello");
        var client = new StorageServiceClient("exampleaccount", "AccessKeyPlaceholder");
        var headers = new Dictionary<string, string> { { "X-Ms-Blob-Type", "BlockBlob" } };
        // Both requests are signed with the same header. Changing a header after signing must make
        // the served blob answer 403, while the untouched request gets the body.
        StorageRequest signed = Auth.CreateAuthorizedStorageRequest(client, Method.GET, "box/a.txt", null, headers);
        StorageRequest changed = Auth.CreateAuthorizedStorageRequest(client, Method.GET, "box/a.txt", null, headers);
        changed.request.SetRequestHeader("X-Ms-Blob-Type", "PageBlob");

        Assert.Equal(blobs.url + "/box/a.txt", signed.request.url);
        Assert.Equal("hello", Send(signed.request));
        Send(changed.request);
        Assert.Equal(403, changed.request.responseCode);
    }

    [Fact]
    public void BuildQueryJoinsBasePathAndParameters()
    {
        var query = new Dictionary<string, string> { { "comp", "list" }, { "n", "2" } };
        Assert.Equal("http://h/c/b?comp=list&n=2", UrlHelper.BuildQuery("http://h", query, "c/b"));
        Assert.Equal("http://h/c/b", UrlHelper.BuildQuery("http://h/", (Dictionary<string, string>)null, "c/b"));
        Assert.Equal("http://h/c/d/b", UrlHelper.BuildQuery("http://h", string.Empty, "c", "d/", "b"));
    }

    [Fact]
    public void XmlHelperReadsResourceAndAssetIntoObject()
    {
        // A unique folder name means the XML file cannot collide with an existing resource. The
        // folder is removed in the finally block.
        string name = "xml" + Guid.NewGuid().ToString("N");
        string dir = Path.Combine(Application.dataPath, "Resources", name);
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "item.xml"), "<Item><Name>box</Name><Count>3</Count></Item>");
        try
        {
            // LoadResourceDocument takes a path relative to Resources without extension, while
            // LoadAsset takes it relative to the data path and starts with "Resources/".
            Assert.Equal("box", XMLHelper.LoadResourceDocument(name + "/item").DocumentElement["Name"].InnerText);
            Item item = XMLHelper.FromXml<Item>(XMLHelper.LoadAsset("Resources/" + name + "/item"));
            Assert.Equal(("box", 3), (item.Name, item.Count));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void StringUtilityNamesBundlesLoadersAndObjects()
    {
        // The short bundle id is the second dash-separated field: "crosspromo-appA-icon-en" gives
        // "appA".
        Assert.Equal("appA", StringUtility.GetShortBundle("crosspromo-appA-icon-en"));
        Assert.Equal("appB", StringUtility.GetShortBundle("crosspromo-appB-banner-ru"));
        // The loader name is a fixed prefix followed by the bundle name without "crosspromo-".
        Assert.Equal("azure_bundle_downloader_appB-banner-ru", StringUtility.GetBundleLoaderName("crosspromo-appB-banner-ru"));
        Assert.Equal("appA-icon-ru", StringUtility.GetIconObjName("appA", MageAppUILang.ru));
        Assert.Equal("appA-banner-en", StringUtility.GetBannerObjName("appA", MageAppUILang.en));
    }

    [Fact]
    public void LangFromBundleNameNeedsExtensionAndKnownLang()
    {
        // The language is read only when the name ends in ".unity3d", also inside a full URL with
        // a query. A name without the extension, or with an unknown code like "xx", gives none.
        Assert.Equal(MageAppUILang.ru, StringUtility.GetLangFromBundleName("crosspromo-appA-icon-ru.unity3d"));
        Assert.Equal(MageAppUILang.ru, StringUtility.GetLangFromBundleName("http://h/crosspromo-appA-icon-ru.unity3d?v=2-1"));
        Assert.Equal(MageAppUILang.none, StringUtility.GetLangFromBundleName("crosspromo-appA-icon-ru"));
        Assert.Equal(MageAppUILang.none, StringUtility.GetLangFromBundleName("crosspromo-appA-icon-xx.unity3d"));
    }

    [Fact]
    public void PlatformDependantKeyNamesStoreOfPlatform()
    {
        RuntimePlatform platform = Application.platform;
        try
        {
            // Each platform adds its own suffix to the key. Any platform other than the two mobile
            // ones gets "_std".
            Application.platform = RuntimePlatform.Android;
            Assert.Equal("k_google", RemoteSettingsWrapper.GetPlatformDependantKey("k"));
            Application.platform = RuntimePlatform.IPhonePlayer;
            Assert.Equal("k_apple", RemoteSettingsWrapper.GetPlatformDependantKey("k"));
            Application.platform = RuntimePlatform.WindowsPlayer;
            Assert.Equal("k_std", RemoteSettingsWrapper.GetPlatformDependantKey("k"));
        }
        finally
        {
            Application.platform = platform;
        }
    }

    [Fact]
    public void BundledEventSystemActivatedWithoutCurrent()
    {
        // With no EventSystem in the scene, the avoider activates the bundled one, which then
        // becomes current.
        GameObject bundled = MakeAvoider();
        Assert.True(bundled.activeSelf);
        Assert.Same(bundled.GetComponent<EventSystem>(), EventSystem.current);
    }

    [Fact]
    public void BundledEventSystemStaysOffBesideCurrent()
    {
        // An existing EventSystem is already current, so the bundled one must stay inactive.
        new GameObject("EventSystem").AddComponent<EventSystem>();
        Assert.False(MakeAvoider().activeSelf);
    }

    [Fact]
    public void LockScreenColliderCoversCameraViewAroundCamera()
    {
        // Screen 800×400, camera at (3, 2, -10), lock screen at (1, 1, 0). The collider's centre
        // is the camera's x and y relative to the lock screen: 3 − 1 = 2 and 2 − 1 = 1.
        Screen.SetResolution(800, 400, true);
        new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(3f, 2f, -10f);
        GameObject lockScreen = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("CrossPromotion/LockScreen"));
        lockScreen.transform.position = new Vector3(1f, 1f, 0f);
        // The collider is only read after one frame has run.
        EngineLoop.Frame();

        BoxCollider box = lockScreen.GetComponent<BoxCollider>();
        Assert.Equal(new Vector3(70f, 60f, 1f), box.size);
        Assert.Equal(new Vector3(2f, 1f, 0f), box.center);
    }

    /// <summary>
    /// Attaches a buffer handler, sends the request and pumps EngineLoop for up to 60 s until it is
    /// done. The caller can then read the body or the responseCode.
    /// </summary>
    static string Send(UnityWebRequest request)
    {
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SendWebRequest();
        EngineLoop.RunUntil(() => request.isDone, 60f);
        return request.downloadHandler.text;
    }

    // An inactive EventSystem object handed to AvoidEventSystemDuplicates before its Awake.
    static GameObject MakeAvoider()
    {
        GameObject bundled = new GameObject("BundledEventSystem");
        // The bundled object starts inactive, so its EventSystem cannot make itself current before
        // the avoider decides.
        bundled.SetActive(false);
        bundled.AddComponent<EventSystem>();
        GameObject host = new GameObject("Avoider");
        host.SetActive(false);
        host.AddComponent<AvoidEventSystemDuplicates>().eventSystemObj = bundled;
        host.SetActive(true);
        return bundled;
    }
}
