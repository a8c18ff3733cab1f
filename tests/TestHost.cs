// Shared set-up of the tests: for each test a fresh engine, messenger and persistentDataPath, and the two
// stand-in servers on folders of its own, with the module's settings pointed at them.
using System;
using System.IO;
using StandInServers;
using Unity3dAzure.StorageServices;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class TestHost : IDisposable
{
    protected readonly string folder = Path.Combine(Path.GetTempPath(), "cp-tests-" + Guid.NewGuid().ToString("N"));
    protected readonly ContentServer content;
    protected readonly ContentServer blobs;

    protected TestHost()
    {
        SceneManager.LoadScene(0);
        EngineLoop.Reset();
        Messenger.eventTable.Clear();
        Application.openedUrls.Clear();
        Analytics.sentEvents.Clear();
        AudioSource.playedClips.Clear();
        PlayMakerFSM.broadcastEvents.Clear();
        NativeDevice.installedApps.Clear();
        Screen.SetResolution(1024, 768, true);

        Application.persistentDataPath = Path.Combine(folder, "persistent");
        content = new ContentServer(Path.Combine(folder, "content")).Start();
        blobs = new BlobServer(Path.Combine(folder, "blobs"), "exampleaccount", "AccessKeyPlaceholder").Start();
        AppSettings.instance.dlc.suffixContentUri = content.url;
        Auth.baseUrl = blobs.url + "/";
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        content.Dispose();
        blobs.Dispose();
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// The bundled config (slot 0) as text.
    /// </summary>
    protected static string bundledConfig
    {
        get { return File.ReadAllText(Path.Combine(Application.dataPath, "Resources", "UI", "CP", "cp31a.json")); }
    }

    /// <summary>
    /// Makes download slot 1 the active one, holding the config (none where null) and bundled images.
    /// </summary>
    protected static void UseSlot1(string config, params string[] images)
    {
        string slot = Path.Combine(Application.persistentDataPath, "free", "UI", "CP", "1");
        Directory.CreateDirectory(slot);
        if (config != null)
        {
            File.WriteAllText(Path.Combine(slot, "cp31a.json"), config);
        }
        foreach (string image in images)
        {
            File.Copy(Path.Combine(Application.dataPath, "Resources", "UI", "CP", image + ".png"), Path.Combine(slot, image + ".png"));
        }
        PlayerPrefs.SetInt("mg_CP31_ActiveUpdate", 1);
    }

    /// <summary>
    /// Puts a file on a stand-in server: under "content" or "blobs", at the url path given.
    /// </summary>
    protected void Serve(string server, string urlPath, string text)
    {
        string path = Path.Combine(folder, server, urlPath.TrimStart('/'));
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    /// <summary>
    /// The scene's stamp as the host builds it: camera, the stamp's parent, the stamp with its animator
    /// rules and its stamp and icon children, then CPStampController.
    /// </summary>
    protected static CPStampController MakeStamp()
    {
        new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0f, 0f, -10f);
        GameObject stamp = new GameObject("CPStamp");
        stamp.transform.parent = new GameObject("CPStampHolder").transform;
        new GameObject("stamp").AddComponent<MeshRenderer>().transform.parent = stamp.transform;
        new GameObject("icon").AddComponent<MeshRenderer>().transform.parent = stamp.transform;
        Animator animator = stamp.AddComponent<Animator>();
        animator.AddState("disabledStamp", ("isDisable", true));
        animator.AddState("bounceStamp", ("isBouncing", true));
        animator.AddState("shownStamp", ("isShowing", true));
        animator.AddState("hiddenStamp");
        return stamp.AddComponent<CPStampController>();
    }
}
