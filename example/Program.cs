// The host's part, as Unity and the game's scene would do it: paths, the scene's objects, frames and the
// player's taps, with the two stand-in servers (stubs/Servers) serving a small sample of remote content.
using System;
using System.IO;
using RENNOVIA.Services.CrossPromotion;
using StandInServers;
using Unity3dAzure.StorageServices;
using UnityEngine;

static class Program
{
    static void Main()
    {
        // A fresh GUID in the folder name keeps separate runs apart; the whole folder is removed
        // at the end.
        string workFolder = Path.Combine(Path.GetTempPath(), "cp-example-" + Guid.NewGuid().ToString("N"));
        // This is set before any component reads persistentDataPath, so the downloaded slots land
        // inside the work folder.
        Application.persistentDataPath = Path.Combine(workFolder, "persistent");
        // The content exists on disk before the servers start serving these folders.
        WriteSampleContent(workFolder);

        // The using blocks dispose both servers once the walkthrough ends, before the folder is
        // deleted.
        using (ContentServer contentServer = new ContentServer(Path.Combine(workFolder, "content")).Start())
        using (ContentServer blobServer = new BlobServer(Path.Combine(workFolder, "blobs"), "exampleaccount", "AccessKeyPlaceholder").Start())
        {
            // Both addresses are set before the scene or CPStateController.instance is first
            // touched.
            AppSettings.instance.dlc.suffixContentUri = contentServer.url;
            Auth.baseUrl = blobServer.url + "/";
            Say("content server " + contentServer.url + ", blob server " + blobServer.url);

            GameObject stamp = BuildScene();
            CPStateController state = CPStateController.instance;
            // At this point the controller has read the config from its active slot, not yet the
            // remote one.
            Say("config loaded from slot " + state.activeUpdate + ": BundleId " + state.appDataHolder.BundleId + ", stamps " + string.Join(",", state.appDataHolder.StampBundles));

            Messenger.AddListener<DLCLoader.ActionState, string>("mg_cpRemoteUpdateData", (actionState, actionName) => Say("remote update: " + actionName + " " + actionState));
            // Run throws TimeoutException if the slot is still 0 after 60 s.
            Run("the remote update switching slot", () => state.activeUpdate > 0, 60f);
            // Dropping the file name from the config path gives the slot's folder, whose files are
            // listed.
            Say("slot " + state.activeUpdate + " holds " + string.Join(", ", Array.ConvertAll(Directory.GetFiles(state.localCPConfigUri.Replace("/cp31a.json", "")), Path.GetFileName)));
            Say("active config: BundleId " + state.appDataHolder.BundleId + ", stamps " + string.Join(",", state.appDataHolder.StampBundles));

            Run("icons and banners of en", () => GameObject.Find("appC-banner-en") != null, 60f);
            Say("banners loaded: " + LoadedBanners());
            // GetChild(1) is the icon child, because BuildScene adds stamp first and icon second.
            Say("stamp icon: " + state.appDataHolder.ActiveStampBundle + ", " + stamp.transform.GetChild(1).GetComponent<Renderer>().material.mainTexture.width + " px");

            Animator animator = stamp.GetComponent<Animator>();
            Run("the stamp shown", () => animator.GetCurrentAnimatorStateInfo(0).IsName("shownStamp"), 30f);
            Say("tap on the stamp");
            stamp.SendMessage("OnMouseUpAsButton");
            // With false, the player taps a wrong answer, so after two seconds no view is
            // expected.
            AnswerGate(false);
            EngineLoop.RunFor(2f);
            Say(GameObject.Find("CPUIView") == null ? "no CP view opened" : "the CP view opened");
            Say("tap on the stamp");
            stamp.SendMessage("OnMouseUpAsButton");
            // This time the right sum is tapped, so the view is awaited.
            AnswerGate(true);
            Run("the CP view", () => GameObject.Find("CPUIView") != null, 5f);
            // Components on the new view run Start on a later frame, so one more frame passes
            // before its texts are read.
            EngineLoop.Frame();
            GameObject view = GameObject.Find("CPUIView");
            Say("CP view open: \"" + view.FindChild("textHot").GetComponent<TextMesh>().text + "\" / \"" + view.FindChild("textDescript").GetComponent<TextMesh>().text + "\"");

            Say("tap on the hot app");
            view.FindChild("hot").SendMessage("OnMouseUpAsButton");
            Say("tap on close");
            view.FindChild("close").SendMessage("OnMouseUpAsButton");
            // Closing counts only when the object is gone and AppState's view mode is back to
            // None.
            Run("the view closed", () => GameObject.Find("CPUIView") == null && !AppState.instance.isShowUIView, 5f);
            Say("view closed");

            Say("language switch to ru");
            // The setter broadcasts LangUI, and CrossManager clears the en data and starts the
            // loader for ru.
            AppState.instance.currentLang = MageAppUILang.ru;
            Run("icons and banners of ru", () => GameObject.Find("appC-banner-ru") != null, 60f);
            Say("banners loaded: " + LoadedBanners());
            Say("stamps for ru: " + string.Join(",", state.appDataHolder.StampBundles));
            EngineLoop.RunFor(30f);
            Say("language switch back to en");
            AppState.instance.currentLang = MageAppUILang.en;
            EngineLoop.RunFor(1f);
        }
        Directory.Delete(workFolder, true);
    }

    /// <summary>
    /// The scene: camera, UI container, the stamp with its animator, the cross manager and the
    /// language-switch counter.
    /// </summary>
    static GameObject BuildScene()
    {
        new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0f, 0f, -10f);
        new GameObject("UIContainer");

        GameObject stamp = new GameObject("CPStamp");
        stamp.transform.parent = new GameObject("CPStampHolder").transform;
        // Child order matters: stamp is index 0 and icon is index 1.
        new GameObject("stamp").AddComponent<MeshRenderer>().transform.parent = stamp.transform;
        new GameObject("icon").AddComponent<MeshRenderer>().transform.parent = stamp.transform;
        Animator animator = stamp.AddComponent<Animator>();
        // Each state is entered through its bool parameter; hiddenStamp has none.
        animator.AddState("disabledStamp", ("isDisable", true));
        animator.AddState("bounceStamp", ("isBouncing", true));
        animator.AddState("shownStamp", ("isShowing", true));
        animator.AddState("hiddenStamp");
        stamp.AddComponent<CPStampController>();

        GameObject crossManager = new GameObject("CrossManager");
        crossManager.AddComponent<CrossBundlesLoader>().DownloadedIconEvent += icon => Say("icon loaded: " + icon.name);
        // Adding CrossManager after the loader lets its DoAwake find this loader instead of adding
        // a second one.
        crossManager.AddComponent<CrossManager>();
        // Only the instance read matters here; the ToString result is discarded.
        UA_LangSwitchesCounter.instance.ToString();
        return stamp;
    }

    /// <summary>
    /// Remote content: a config with a new BundleId and its images on the content server, icon and banner
    /// bundles of the config's apps in en and ru in the blob storage.
    /// </summary>
    static void WriteSampleContent(string folder)
    {
        string resources = Path.Combine(Application.dataPath, "Resources", "UI", "CP");
        // Replace matches exact text, including the spacing of the seq array, and leaves the
        // config unchanged if nothing matches.
        string config = File.ReadAllText(Path.Combine(resources, "cp31a.json"))
            .Replace("1.31.0.1", "1.31.0.2")
            .Replace("\"seq\": [\"appA\", \"appB\", \"appC\"]", "\"seq\": [\"appC\", \"appA\", \"appB\"]");
        // The config folder is named after the runtime platform.
        string configFolder = Directory.CreateDirectory(Path.Combine(folder, "content", "UI", "CP", Application.platform.ToString())).FullName;
        File.WriteAllText(Path.Combine(configFolder, "cp31a.json"), config);
        string textures = Directory.CreateDirectory(Path.Combine(folder, "content", "UI", "CP", "Textures")).FullName;
        foreach (string image in Directory.GetFiles(resources, "*.png"))
        {
            File.Copy(image, Path.Combine(textures, Path.GetFileName(image)));
        }

        foreach (string appTag in new[] { "appA", "appB", "appC" })
        {
            string blobs = Directory.CreateDirectory(Path.Combine(folder, "blobs", "app-communication", "release", appTag)).FullName;
            foreach (string lang in new[] { "en", "ru" })
            {
                // Names follow the crosspromo-appTag-type-lang pattern, so appA in en gives
                // crosspromo-appA-icon-en.unity3d.
                File.WriteAllText(Path.Combine(blobs, "crosspromo-" + appTag + "-icon-" + lang + ".unity3d"), appTag + ": MeshRenderer\n");
                // The banner text names appTag/scale/cancel_button, a path under the app's object.
                File.WriteAllText(Path.Combine(blobs, "crosspromo-" + appTag + "-banner-" + lang + ".unity3d"), appTag + ": MeshRenderer\n" + appTag + "/scale: MeshRenderer\n" + appTag + "/scale/cancel_button\n");
            }
        }
    }

    /// <summary>
    /// The player at the parental gate: reads the question, adds it up and taps the answer that shows the
    /// sum, or one that doesn't.
    /// </summary>
    static void AnswerGate(bool right)
    {
        GameObject gate = GameObject.Find("ParentalGate");
        string question = gate.FindChild("question").GetComponent<TextMesh>().text;
        // The question reads like "3 + 5 = ?", so the terms at indexes 0 and 2 are the addends,
        // and the sum is "8".
        string[] terms = question.Split(' ');
        string sum = (int.Parse(terms[0]) + int.Parse(terms[2])).ToString();
        foreach (MgParentalGateAnswerButton button in gate.GetComponentsInChildren<MgParentalGateAnswerButton>())
        {
            string answer = button.GetComponent<TextMesh>().text;
            // When right is false, this picks the first button whose text differs from the sum.
            if ((answer == sum) == right)
            {
                Say("parental gate asks \"" + question + "\"; the player taps " + answer + (right ? ", the right answer" : ", a wrong answer"));
                button.SendMessage("OnMouseUpAsButton");
                // Only one button is tapped; if none matches, nothing is tapped.
                return;
            }
        }
    }

    static string LoadedBanners()
    {
        string names = string.Empty;
        foreach (PromoBannerBehaviour banner in CrossManager.instance.GetComponentsInChildren<PromoBannerBehaviour>())
        {
            // Each banner adds its name and close collider size with a trailing space; with no
            // banners the result is empty.
            names += banner.name + " (close button " + banner.gameObject.FindChild("close_banner").GetComponent<BoxCollider>().size + ") ";
        }
        return names;
    }

    static void Run(string waitingFor, Func<bool> condition, float maxSeconds)
    {
        if (!EngineLoop.RunUntil(condition, maxSeconds)) throw new TimeoutException("no " + waitingFor + " within " + maxSeconds + " s");
    }

    static void Say(string text)
    {
        // Lines are stamped with engine time in seconds, to two decimals.
        Console.WriteLine("[" + Time.realtimeSinceStartup.ToString("0.00") + " s] " + text);
    }
}
