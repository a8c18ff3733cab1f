/*
 * Tests for the cross-promo stamp widget, the parental gate, the app view and the language-switch
 * analytics. Stamp builds a stamp, StampShown waits for its Animator to reach "shownStamp", and
 * taps are sent as the "OnMouseUpAsButton" message. AnswerGate solves the gate by reading its
 * question. OpenView chains these steps until a "CPUIView" object exists. Results are read through
 * GameObject.Find names, Application.openedUrls and Analytics.sentEvents, which these tests treat
 * as recorded lists. HotInfo builds a bare CPAppHotInfo hierarchy to check UpdateAppInfo's return
 * codes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

public class StampAndViewTests : TestHost
{
    /// <summary>
    /// The store link a hot-app tap is expected to open for appA.
    /// </summary>
    const string appAStore = "https://play.google.com/store/apps/details?id=com.sample.appa";

    static CPStampController Stamp()
    {
        CPStampController stamp = MakeStamp();
        // Turned off right after the stamp is made. The tests then expect the config present at
        // start, such as appA's icon and texts.
        CPStateController.instance.isAccessToRunUpdate = false;
        return stamp;
    }

    static CPStampController StampShown(GameObject mainObject = null)
    {
        CPStampController stamp = Stamp();
        // These objects are hidden while the view is open and shown again when it closes (see
        // ViewShowsHotAppAndCloseBringsStampBack).
        if (mainObject != null) stamp.deactivateObjects = new[] { mainObject };
        Animator animator = stamp.GetComponent<Animator>();
        // A tap before the "shownStamp" state is ignored (StampTapWhileNotShownDoesNothing), so
        // callers always wait for it, for up to 10 s.
        Assert.True(EngineLoop.RunUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("shownStamp"), 10f));
        return stamp;
    }

    static GameObject OpenView(GameObject mainObject = null, MageAppType hostType = MageAppType.free)
    {
        CPStampController stamp = StampShown(mainObject);
        // After the config's parse: the bundled config lists free apps only.
        AppSettings.instance.appInfo.activeAppType = hostType;
        // Tap, right gate answer, then wait up to 5 s for the view. One more frame runs before the
        // view is returned, and only then are its texts read.
        stamp.SendMessage("OnMouseUpAsButton");
        AnswerGate(true);
        Assert.True(EngineLoop.RunUntil(() => GameObject.Find("CPUIView") != null, 5f));
        EngineLoop.Frame();
        return GameObject.Find("CPUIView");
    }

    static void AssertTapOpensNothing(CPStampController stamp)
    {
        // A tap that must be ignored: after 2 s there is no gate, no view and no analytics event.
        stamp.SendMessage("OnMouseUpAsButton");
        EngineLoop.RunFor(2f);
        Assert.Null(GameObject.Find("ParentalGate"));
        Assert.Null(GameObject.Find("CPUIView"));
        Assert.Empty(Analytics.sentEvents);
    }

    // The player at the parental gate: adds up the question's two numbers and taps the one answer showing
    // the sum, or a wrong one.
    static void AnswerGate(bool right)
    {
        GameObject gate = GameObject.Find("ParentalGate");
        string[] terms = gate.FindChild("question").GetComponent<TextMesh>().text.Split(' ');
        // The question is split on spaces and the first and third terms are added. For "3 + 4" the
        // sum is "7".
        string sum = (int.Parse(terms[0]) + int.Parse(terms[2])).ToString();
        TextMesh[] answers = gate.GetComponentsInChildren<MgParentalGateAnswerButton>().Select(b => b.GetComponent<TextMesh>()).ToArray();
        // Exactly one answer must show the sum. With right true that one is tapped, otherwise the
        // first answer that shows something else.
        Assert.Single(answers, a => a.text == sum);
        answers.First(a => (a.text == sum) == right).SendMessage("OnMouseUpAsButton");
    }

    static Texture IconOf(Component stamp)
    {
        return stamp.gameObject.FindChild("icon").GetComponent<Renderer>().material.mainTexture;
    }

    static string[] EventActions(string eventName)
    {
        return Analytics.sentEvents.Where(e => e.Key == eventName).Select(e => (string)e.Value["action"]).ToArray();
    }

    /// <summary>
    /// Simulates the next app start: the loop and the event list are reset, touching
    /// UA_LangSwitchesCounter.instance brings the counter up, and one frame runs. Returns the
    /// events sent during that start.
    /// </summary>
    static string[] EventsOfNextStart()
    {
        EngineLoop.Reset();
        Analytics.sentEvents.Clear();
        UA_LangSwitchesCounter.instance.ToString();
        EngineLoop.Frame();
        return Events();
    }

    static string[] Events()
    {
        // Formats each event as "name key=value,key=value", the form the timer tests compare
        // against.
        return Analytics.sentEvents.Select(e => e.Key + " " + string.Join(",", e.Value.Select(p => p.Key + "=" + p.Value))).ToArray();
    }

    /// <summary>
    /// Builds the children CPAppHotInfo looks up: iconFrame/iconHot, textHot, textDescript and
    /// screenshot. withIcon or withTitle drops one of them to get return code 1 or 2.
    /// </summary>
    static CPAppHotInfo HotInfo(bool withIcon = true, bool withTitle = true)
    {
        GameObject hot = new GameObject("hot");
        if (withIcon) Child(Child(hot, "iconFrame"), "iconHot").AddComponent<MeshRenderer>();
        if (withTitle) Child(hot, "textHot").AddComponent<TextMesh>();
        Child(hot, "textDescript").AddComponent<TextMesh>();
        Child(hot, "screenshot").AddComponent<MeshRenderer>();
        return hot.AddComponent<CPAppHotInfo>();
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    [Fact]
    public void StampShowsFirstIconThenCyclesToAnother()
    {
        CPStampController stamp = Stamp();
        CP31AppDataHolder holder = CPStateController.instance.appDataHolder;
        // After waitFramesInInit + 1 frames the stamp shows the first app's icon. It must still
        // show that app after 15 s and change to another app within the next 5 s.
        EngineLoop.RunFrames(stamp.waitFramesInInit + 1);
        Assert.Same(Resources.Load<Texture2D>("UI/CP/appA"), IconOf(stamp));
        EngineLoop.RunFor(15f);
        Assert.Equal("appA", holder.ActiveStampBundle);

        Assert.True(EngineLoop.RunUntil(() => holder.ActiveStampBundle != "appA", 5f));
        // One more frame before the texture check, so the icon has caught up with the new
        // ActiveStampBundle.
        EngineLoop.Frame();
        Assert.Contains(holder.ActiveStampBundle, new[] { "appB", "appC" });
        Assert.Same(Resources.Load<Texture2D>("UI/CP/" + holder.ActiveStampBundle), IconOf(stamp));
    }

    [Fact]
    public void StampTapOpensViewAfterGateYes()
    {
        GameObject main = new GameObject("MainObjects");
        GameObject container = new GameObject("UIContainer");
        CPStampController stamp = StampShown(main);
        stamp.SendMessage("OnMouseUpAsButton");
        EngineLoop.RunFor(2f);
        Assert.Null(GameObject.Find("CPUIView"));
        Assert.Same(container.transform, GameObject.Find("ParentalGate").transform.parent);

        AnswerGate(true);
        EngineLoop.RunFor(1f);
        Assert.Null(GameObject.Find("ParentalGate"));
        Assert.NotNull(GameObject.Find("CPUIView"));
        // Passing the gate hides the main objects given to the stamp and puts the UI in CPView
        // mode.
        Assert.False(main.activeSelf);
        Assert.Equal(MageAppUIViewMode.CPView, AppState.instance.uiViewMode);
    }

    [Fact]
    public void StampTapInUnsupportedLanguageOpensDeveloperPageAfterGate()
    {
        // German is the current language here. After the gate, the tap opens the developer page in
        // the store, and no view is created.
        AppState.instance.currentLang = MageAppUILang.de;
        CPStampController stamp = StampShown();
        stamp.SendMessage("OnMouseUpAsButton");
        EngineLoop.RunFor(1f);
        Assert.Empty(Application.openedUrls);

        AnswerGate(true);
        EngineLoop.RunFor(1f);
        Assert.Equal(new[] { "https://play.google.com/store/apps/developer?id=RENNOVIA" }, Application.openedUrls);
        Assert.Null(GameObject.Find("CPUIView"));
    }

    [Fact]
    public void ViewShowsHotAppAndCloseBringsStampBack()
    {
        GameObject main = new GameObject("MainObjects");
        GameObject view = OpenView(main);
        Assert.Same(Resources.Load<Texture2D>("UI/CP/appA_hot"), view.FindChild("iconHot").GetComponent<Renderer>().material.mainTexture);
        Assert.Equal("PLAY APP A", view.FindChild("textHot").GetComponent<TextMesh>().text);
        Assert.Equal("A free sample game", view.FindChild("textDescript").GetComponent<TextMesh>().text);

        // Close starts a fade. The view still exists after 0.2 s and must be gone within the next
        // 0.3 s.
        view.FindChild("close").SendMessage("OnMouseUpAsButton");
        EngineLoop.RunFor(0.2f);
        Assert.NotNull(GameObject.Find("CPUIView"));
        Assert.True(EngineLoop.RunUntil(() => GameObject.Find("CPUIView") == null, 0.3f));
        CPStampController stamp = GameObject.Find("CPStamp").GetComponent<CPStampController>();
        // After closing, the stamp is showing and can be tapped, the main objects are active
        // again, and both the view and widget-lock flags are cleared.
        Assert.True(stamp.GetComponent<Animator>().GetBool("isShowing"));
        Assert.True(stamp.widgetSettings.canExecute);
        Assert.True(main.activeSelf);
        Assert.False(AppState.instance.isShowUIView);
        Assert.False(AppState.instance.lockWidgets);
    }

    [Fact]
    public void HotTapSendsEventsAndOpensStore()
    {
        GameObject view = OpenView();
        Analytics.sentEvents.Clear();
        // In a free host the tap sends "touchHot", then "openHot" with the app's bundleId, and
        // opens the store at once.
        view.FindChild("hot").SendMessage("OnMouseUpAsButton");
        Assert.Equal(new[] { "touchHot", "openHot" }, EventActions("CPUIViewManager"));
        Assert.Equal("appA", Analytics.sentEvents[1].Value["bundleId"]);
        Assert.Equal(new[] { appAStore }, Application.openedUrls);
    }

    [Fact]
    public void HotTapInPaidAppWaitsForGate()
    {
        // A paid host gates the store. Only "touchHot" is sent until the gate is answered. Then
        // "openHot" follows and the store opens.
        GameObject view = OpenView(hostType: MageAppType.paid);
        Analytics.sentEvents.Clear();
        view.FindChild("hot").SendMessage("OnMouseUpAsButton");
        EngineLoop.RunFor(1f);
        Assert.Equal(new[] { "touchHot" }, EventActions("CPUIViewManager"));
        Assert.Empty(Application.openedUrls);

        AnswerGate(true);
        Assert.Equal(new[] { "touchHot", "openHot" }, EventActions("CPUIViewManager"));
        Assert.Equal(new[] { appAStore }, Application.openedUrls);
    }

    [Fact]
    public void InvokeCloseUIViewClosesViewAfterGateAnswer()
    {
        GameObject close = OpenView().FindChild("close");
        close.SetActive(false);
        close.AddComponent<InvokeCloseUIView>().autoInvokeAfterPG = true;
        close.SetActive(true);
        // Opens a gate directly through the service with an empty callback. The view stays open
        // while the gate is shown.
        AppState.instance.parentalGateSvc.CreateUIView(p => { });
        EngineLoop.RunFor(1f);
        Assert.NotNull(GameObject.Find("CPUIView"));

        // Closing the gate with its own close button must also close the view through the added
        // component.
        GameObject.Find("ParentalGate").FindChild("close").SendMessage("OnMouseUpAsButton");
        EngineLoop.RunFor(1f);
        Assert.Null(GameObject.Find("CPUIView"));
        Assert.False(AppState.instance.isShowUIView);
    }

    [Fact]
    public void LangSwitchesAreTimedCountedAndReportedAtNextStart()
    {
        UA_LangSwitchesCounter.instance.ToString();
        // 130 s in English, then Russian for 400 s, then English again. The leaving switch reports
        // English active for "2-3 minutes". The return reports both the time away from English and
        // Russian's active time as "5-7 minutes".
        EngineLoop.RunFor(130f);
        AppState.instance.currentLang = MageAppUILang.ru;
        EngineLoop.RunFor(400f);
        AppState.instance.currentLang = MageAppUILang.en;
        Assert.Equal(new[]
        {
            "rennovia.cp.activeLangTimer.en-zh en=2-3 minutes",
            "rennovia.cp.returnToLangTimer.en-zh en=5-7 minutes",
            "rennovia.cp.activeLangTimer.en-zh ru=5-7 minutes"
        }, Events());

        // The next start reports the switch count and one activation per language. A second start
        // reports zero switches and no counts, so the counters are cleared once reported.
        Assert.Equal(new[]
        {
            "rennovia.cp.langSwitches switches=2",
            "rennovia.cp.activeLangCount.en-zh en=1",
            "rennovia.cp.activeLangCount.en-zh ru=1"
        }, EventsOfNextStart());
        Assert.Equal(new[] { "rennovia.cp.langSwitches switches=0" }, EventsOfNextStart());
    }

    [Fact]
    public void UpdateAppInfoNeedsIconAndTitleObjects()
    {
        // With the icon object missing UpdateAppInfo returns 1; with the title object missing it
        // returns 2.
        Assert.Equal(1, HotInfo(withIcon: false).UpdateAppInfo());
        Assert.Equal(2, HotInfo(withTitle: false).UpdateAppInfo());
    }

    [Fact]
    public void UpdateAppInfoHidesFailedIconFrame()
    {
        // Slot 1 holds the bundled config but only appA's screenshot image. The icon fails (-1)
        // and its frame is hidden, while the screenshot stays and the title is still filled in.
        UseSlot1(bundledConfig, "appA_shot");
        CPAppHotInfo hot = HotInfo();
        Assert.Equal(-1, hot.UpdateAppInfo());
        Assert.False(hot.gameObject.FindChild("iconFrame").activeSelf);
        Assert.True(hot.gameObject.FindChild("screenshot").activeSelf);
        Assert.Equal("PLAY APP A", hot.gameObject.FindChild("textHot").GetComponent<TextMesh>().text);
    }

    [Fact]
    public void UpdateAppInfoReportsEmptyTitle()
    {
        // An empty hot title with both images present gives -2.
        UseSlot1(bundledConfig.Replace("\"PLAY APP A\"", "\"\""), "appA_hot", "appA_shot");
        Assert.Equal(-2, HotInfo().UpdateAppInfo());
    }

    [Fact]
    public void UpdateAppInfoHidesFailedScreenshot()
    {
        // Only the hot icon image exists, so the screenshot fails (-4) and is hidden while the
        // icon frame stays.
        UseSlot1(bundledConfig, "appA_hot");
        CPAppHotInfo hot = HotInfo();
        Assert.Equal(-4, hot.UpdateAppInfo());
        Assert.False(hot.gameObject.FindChild("screenshot").activeSelf);
        Assert.True(hot.gameObject.FindChild("iconFrame").activeSelf);
    }

    [Fact]
    public void HotTapDuringCloseFadeOpensNothing()
    {
        GameObject view = OpenView();
        Analytics.sentEvents.Clear();
        // Tapping the hot app one frame into the close fade must send nothing and open nothing.
        view.FindChild("close").SendMessage("OnMouseUpAsButton");
        EngineLoop.Frame();
        AppState.instance.lockWidgets = false; // isolates the closing check from the close's own lock
        view.FindChild("hot").SendMessage("OnMouseUpAsButton");
        Assert.Empty(EventActions("CPUIViewManager"));
        Assert.Empty(Application.openedUrls);
    }

    [Fact]
    public void StampTapWhileWidgetsLockedDoesNothing()
    {
        CPStampController stamp = StampShown();
        AppState.instance.lockWidgets = true;
        AssertTapOpensNothing(stamp);
    }

    [Fact]
    public void StampTapWhileNotShownDoesNothing()
    {
        CPStampController stamp = Stamp();
        // waitFramesInInit + 2 frames leave the Animator in "hiddenStamp", where taps are ignored.
        EngineLoop.RunFrames(stamp.waitFramesInInit + 2);
        Assert.True(stamp.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("hiddenStamp"));
        AssertTapOpensNothing(stamp);
    }

    [Fact]
    public void StampTapGateRejectLeavesStampLive()
    {
        int cancels = 0;
        Messenger.AddListener("mg_cpCancelCreateUIView", () => cancels++);
        CPStampController stamp = StampShown();
        stamp.SendMessage("OnMouseUpAsButton");
        // While the gate is open the stamp's Animator is paused.
        Assert.False(stamp.GetComponent<Animator>().enabled);

        // A wrong answer closes the gate, sends "mg_cpCancelCreateUIView" once, turns the Animator
        // back on and leaves the stamp tappable.
        AnswerGate(false);
        EngineLoop.RunFor(1f);
        Assert.Null(GameObject.Find("ParentalGate"));
        Assert.Equal(1, cancels);
        Assert.True(stamp.GetComponent<Animator>().enabled);
        Assert.Null(GameObject.Find("CPUIView"));
        Assert.True(stamp.widgetSettings.canExecute);
    }

    [Fact]
    public void LangSwitchKeepsVisibleStampIcon()
    {
        CPStampController stamp = StampShown();
        // The active stamp app follows the Russian sequence (appB) at once, but the icon on screen
        // stays appA until the next change.
        AppState.instance.currentLang = MageAppUILang.ru;
        EngineLoop.Frame();
        Assert.Equal("appB", CPStateController.instance.appDataHolder.ActiveStampBundle);
        Assert.Same(Resources.Load<Texture2D>("UI/CP/appA"), IconOf(stamp));
    }

    [Fact]
    public void PortraitScreenOpensPortraitView()
    {
        // A portrait screen, 768 wide and 1024 high, makes the stamp open "CPUIView_P" instead of
        // "CPUIView".
        Screen.SetResolution(768, 1024, true);
        StampShown().SendMessage("OnMouseUpAsButton");
        AnswerGate(true);
        EngineLoop.RunFor(1f);
        Assert.NotNull(GameObject.Find("CPUIView_P"));
        Assert.Null(GameObject.Find("CPUIView"));
    }

    [Fact]
    public void StampIconMissingInSlotFallsBackToBundledConfig()
    {
        // Slot 1 holds a config with a new id and no images. The holder starts from that slot.
        // When the stamp icon cannot be loaded, the controller falls back to slot 0 and the
        // bundled config, and the bundled icon is shown.
        UseSlot1(bundledConfig.Replace("1.31.0.1", "1.31.0.2"));
        CPStampController stamp = Stamp();
        Assert.Equal("1.31.0.2", CPStateController.instance.appDataHolder.BundleId);
        EngineLoop.RunFrames(stamp.waitFramesInInit + 1);
        Assert.Same(Resources.Load<Texture2D>("UI/CP/appA"), IconOf(stamp));
        Assert.Equal(0, CPStateController.instance.activeUpdate);
        Assert.Equal("1.31.0.1", CPStateController.instance.appDataHolder.BundleId);
    }
}
