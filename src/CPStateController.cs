/*
 * Keeps the cross-promotion state as a global singleton: the active stored config slot, the parsed
 * app data, the stamp flags and the promotion UI view, with the serializable classes after it
 * reading and writing the pieces of the JSON config. DoAwake builds the remote and local paths,
 * parses the active config and falls back to the resources copy at slot 0, then registers
 * Messenger listeners. Start launches a coroutine that starts CPAppInfoLoader when the device is
 * online, the persisted update state is Ready and the scene allows it. Loader results come back on
 * "mg_cpRemoteUpdateData": a finished config download is parsed into appDataHolderNew and starts
 * CPAppImagesLoader, and finished images swap that holder in as appDataHolder. Downloads go to the
 * slot newUpdate names, so they never overwrite the active folder.
 */
using Mage;
using Mage.Effects;
using RENNOVIA.Services.CrossPromotion;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Fields below are shared by the DoAwake setup, the background coroutine and the loader callbacks.
/// The active slot and update state are also stored in PlayerPrefs, so they carry over between
/// sessions.
/// </summary>
public class CPStateController : GlobalSingletonBehaviour<CPStateController>
{
    /// <summary>
    /// Selects one of the three remote config URIs in GetRemoteCPConfigUri. App uses a path built
    /// from this app's shortBundleId, Cat uses the fixed "Cat" folder, and Com uses the common CP
    /// folder.
    /// </summary>
    public enum RemoteTypeConfig
    {
        App = 0,
        Cat = 1,
        Com = 2
    }

    /*
     * {"seq":["bmW", "bg", "bl","bi","bt","ru","no","jp","kr","ar","ko","ph",
     * "mas","vi","th","id","es","pt","fr","de","it","cn","hk","nl","tw","sg","ir","pk","in","bn","lp"]}
     * 
     * "seq":["bmW", "bg", "bl","bi","bt","ru","no","jp","kr"]
     * */
    const string cpConfigName = "cp31a";
    /// <summary>
    /// The leading slash lets it be appended straight to a folder path. For example, slot 1's local
    /// config is _localCPAppConfigUri + "1" + "/cp31a.json".
    /// </summary>
    const string cpConfigFile = "/cp31a.json";

    /// <summary>
    /// The "Sub" forms start with a slash so they can be appended to URI or path prefixes. The
    /// "Res" forms are relative because they are used as Resources.Load paths.
    /// </summary>
    const string cpSubFolder = "/UI/CP";
    const string cpResFolder = "UI/CP";
    const string cpSubFolderWithSlash = "/UI/CP/";
    const string cpResFolderWithSlash = "UI/CP/";

    /// <summary>
    /// Loop condition of BackgroundWorker. DoAwake sets it from the config parse result and the
    /// disable setting, and clearing it ends the loop once the current wait is over.
    /// </summary>
    public bool isBackgroundWorker = true;
    /// <summary>
    /// When false, the worker still cycles through its waits but never starts a loader.
    /// </summary>
    public bool isAccessToRunUpdate = true;

    /// <summary>
    /// _appDataHolder holds the parsed active config that the stamp and UI read. _appDataHolderNew
    /// receives a downloaded config and replaces it only after the images download finishes.
    /// </summary>
    private CP31AppDataHolder _appDataHolder;
    private CP31AppDataHolder _appDataHolderNew;

    public CPStampState stampState;

    /// <summary>
    /// -1 means the slot has not yet been read from PlayerPrefs. Valid slots are 0, the resources
    /// config, and 1 or 2, folders under persistentDataPath.
    /// </summary>
    int _activeUpdate = -1;

    /// <summary>
    /// BackgroundWorker measures its wait from this value, and every loader callback resets it, so
    /// the interval counts from the last loader event.
    /// </summary>
    DateTime _lastTimeUpdated = DateTime.Now;
    /// <summary>
    /// Static, so it outlives a single instance. None means it has not been read from PlayerPrefs
    /// yet, and DoDestroy puts it back to None.
    /// </summary>
    private static DLCLoader.LoadingState _updateState;

    string _remoteCPUri = string.Empty;
    string _remoteCPAppConfigUri = string.Empty;
    string _remoteCPCatConfigUri = string.Empty;
    string _remoteCPConfigUri = string.Empty;
    string _localCPAppConfigUri;
    string _localCPResConfigUri;

    /// <summary>
    /// In seconds: 10800 is three hours between update attempts. The 900-second check step means
    /// the real wait ends at the first 15-minute check after those three hours.
    /// </summary>
    int _updateTimeInterval = 10800;
    int _checkInterval = 900;
    AppSettings.CPSettings _settings;

    /// <summary>
    /// All four conditions must pass. A disabled setting, a missing instance, a disabled stamp
    /// state or fewer than two apps for the current language each return false.
    /// </summary>
    public static bool stampEnabled
    {
        get
        {
            if (AppSettings.instance.cp.disable) return false;
            if (_instance == null) return false;
            if (_instance.stampState.enabled == false) return false;
            if (_instance.isEmptyAppListForCurrentLang == true) return false;
            return true;
        }
    }

    public CP31AppDataHolder appDataHolder 
    {
        get
        {
            // Built lazily from the active local config when nothing is parsed yet, passing true
            // only for slot 0, as DoAwake does.
            if (_appDataHolder == null) _appDataHolder = new CP31AppDataHolder(localCPConfigUri, activeUpdate == 0);
            return _appDataHolder;
        }
        private set
        {
            _appDataHolder = value;
        }        
    }

    public CP31AppDataHolder appDataHolderNew
    {
        get
        {
            if (_appDataHolderNew == null) _appDataHolderNew = new CP31AppDataHolder();
            return _appDataHolderNew;
        }
        private set
        {
            _appDataHolderNew = value;
        }
    }

    public bool isEmptyAppListForCurrentLang
    {
        get
        {
            // A sequence with fewer than two entries counts as empty. For example, a language
            // listing one app gives true, and stampEnabled then returns false.
            if (appDataHolder.GetSequenceApp(GlobalSingletonBehaviour<AppState>.instance.currentLang).Count < 2) return true;
            return false;
        }
    }

    [Obsolete("use property isEmptyAppListForCurrentLang")]
    public bool IsEmptyAppListForCurrentLang
    {
        get
        {
            return isEmptyAppListForCurrentLang;
        }
    }

    public int activeUpdate
    {
        get
        {
            // The first read loads the stored slot, defaulting to 0, the resources config.
            if (_activeUpdate < 0) _activeUpdate = PlayerPrefs.GetInt("mg_CP31_ActiveUpdate", 0);
            return _activeUpdate;
        } 
        set
        {
            // Values outside 0..2 are logged and ignored. PlayerPrefs is written and saved only
            // when the slot actually changes.
            if (value >= 0 && value <= 2)
            {
                if (_activeUpdate != value)
                {
                    _activeUpdate = value;
                    PlayerPrefs.SetInt("mg_CP31_ActiveUpdate", _activeUpdate);
                    PlayerPrefs.Save();
                }
            }
            else Debug.LogError("cpActiveUpdate is bad " + value);
        }
    }

    public int newUpdate
    {
        get
        {
            // Returns the other download slot: active 0 gives 1, 1 gives 2, and 2 gives 1.
            return (activeUpdate % 2) + 1;
        }
    }

    public static DLCLoader.LoadingState updateState
    {
        get
        {
            // When the field is None, the stored enum name is read back from PlayerPrefs, with
            // "Ready" as the default when nothing is stored.
            if (_updateState == DLCLoader.LoadingState.None) _updateState = (DLCLoader.LoadingState)Enum.Parse(_updateState.GetType(), PlayerPrefs.GetString("mg_cpRemoteUpdateData", Enum.GetName(_updateState.GetType(), DLCLoader.LoadingState.Ready)));
            return _updateState;
        } 
        set
        {
            DLCLoader.LoadingState old = _updateState;
            _updateState = value;
            // The field is always updated, but PlayerPrefs is written only on a change.
            if (_updateState != old)
            {
                PlayerPrefs.SetString("mg_cpRemoteUpdateData", Enum.GetName(value.GetType(), value));
                PlayerPrefs.Save();
            }
        }
    }

    [Obsolete("use property updateState")]
    public static DLCLoader.LoadingState UpdateState
    {
        get
        {
            return updateState;
        }

        set
        {
            updateState = value;
        }
    }

    public string remoteCPUri
    {
        get
        {
            return _remoteCPUri;
        }
    }

    /// <summary>
    /// Any value other than App or Cat, including the default Com, returns the common URI.
    /// </summary>
    public string GetRemoteCPConfigUri(RemoteTypeConfig typeConfig = RemoteTypeConfig.Com)
    {
        if (typeConfig == RemoteTypeConfig.App) return _remoteCPAppConfigUri;
        else if (typeConfig == RemoteTypeConfig.Cat) return _remoteCPCatConfigUri;
        return _remoteCPConfigUri;
    }

    /// <summary>
    /// The promoted apps of the language's sequence, in order, for the remote bundle loader.
    /// </summary>
    public List<AppBundleInfo> GetAppList(MageAppUILang lang)
    {
        List<AppBundleInfo> appList = new List<AppBundleInfo>();
        // Keeps the sequence order but drops ids missing from LoadingShortBundleIds, so the list
        // can be shorter than the sequence.
        foreach (string appId in appDataHolder.GetSequenceApp(lang))
        {
            if (appDataHolder.LoadingShortBundleIds.Contains(appId))
                appList.Add(new AppBundleInfo(appId));
        }
        return appList;
    }

    public string localCPConfigUri
    {
        get
        {
            // A slot above 0 gives a file path such as ".../UI/CP/2/cp31a.json". Slot 0 gives the
            // Resources path "UI/CP/cp31a", which has no extension.
            int activeUpdate = this.activeUpdate;
            if (activeUpdate > 0)
            {
                return _localCPAppConfigUri + activeUpdate.ToString() + cpConfigFile;
            }
            return _localCPResConfigUri;
        }
    }

    public string localNewCPUri
    {
        get
        {
            // Folder of the download slot, without a trailing slash. localNewCPConfigUri appends
            // the file name to it.
            return _localCPAppConfigUri + newUpdate.ToString();
        }
    }

    public string localNewCPConfigUri
    {
        get
        {
            return localNewCPUri + cpConfigFile;
        }
    }

    public string GetLocalCPUri(string imageName/*without ext*/)
    {
        // Slot 1 or 2 gives a ".../UI/CP/<slot>/<name>.png" file under persistent data. Slot 0
        // gives "UI/CP/<name>" for Resources.Load.
        int activeUpdate = this.activeUpdate;
        if (activeUpdate > 0)
        {
            return _localCPAppConfigUri + activeUpdate.ToString() + "/" + imageName + ".png";
        }
        return cpResFolderWithSlash + imageName;
    }

    public Texture2D SmartLoadImage(string imageName)
    {
        string localUri = GetLocalCPUri(imageName);
        // Reads the field directly. GetLocalCPUri has already read the property, so the field
        // holds the loaded slot by this point.
        if (_activeUpdate == 0) return Resources.Load<Texture2D>(localUri);

        return DLCUtils.LocalLoadPNGTexture(localUri, true);
    }

    internal bool ResetUpdates()
    {
        // Switches back to slot 0 first, so localCPConfigUri points at the resources config. The
        // result is that parse's success flag.
        activeUpdate = 0;
        if (_appDataHolder == null) _appDataHolder = new CP31AppDataHolder();
        return appDataHolder.ParseJSON(localCPConfigUri, true);
    }

    private IEnumerator BackgroundWorker()
    {
        // Delays the first pass until the end of the starting frame.
        yield return new WaitForEndOfFrame();
        while (isBackgroundWorker == true)
        {
            // While offline, polls every two minutes. It then waits in 15-second steps until no
            // update is in progress; a Stop state keeps it waiting here until something sets
            // Ready.
            while (Application.internetReachability == NetworkReachability.NotReachable)
            {
                yield return new WaitForSeconds(120);//2 min
            }
            while (updateState != DLCLoader.LoadingState.Ready)
            {
                yield return new WaitForSeconds(15);
            }

            _lastTimeUpdated = DateTime.Now;
            if (isAccessToRunUpdate == true)
            {
                // An update runs when denyRunUpdateFromLevel is -1 or the active scene's build
                // index is below it. For example, a value of 3 allows scenes 0 to 2 only.
                if ((_settings.denyRunUpdateFromLevel > -1 && SceneManager.GetActiveScene().buildIndex >= _settings.denyRunUpdateFromLevel) == false)
                {
                    _lastTimeUpdated = DateTime.Now;
                    // Run is set before starting the loader, so the next pass of the loop waits
                    // until a callback sets Ready or Stop.
                    updateState = DLCLoader.LoadingState.Run;
                    CPAppInfoLoader.Run(GetRemoteCPConfigUri(RemoteTypeConfig.App), GetRemoteCPConfigUri(RemoteTypeConfig.Cat), GetRemoteCPConfigUri(RemoteTypeConfig.Com));
                }
            }

            // wait for updates off, at least 180 min
            while ((DateTime.Now - _lastTimeUpdated).TotalSeconds <= _updateTimeInterval)
            {
                // Callbacks keep moving _lastTimeUpdated forward, so a long download pushes the
                // next attempt back.
                yield return new WaitForSeconds(_checkInterval);                
            }
        }
    }

    /// <summary>
    /// Handles CPAppInfoLoader results. A break returns to Ready so the worker retries after the
    /// interval. A finished download is parsed from the new slot into appDataHolderNew; if the
    /// parse fails the state returns to Ready, and if it succeeds the images loader starts and the
    /// state stays Run.
    /// </summary>
    void DoRemoteUpdateConfig(DLCLoader.ActionState actionState)
    {
        _lastTimeUpdated = DateTime.Now;
        switch (actionState)
        {
            case DLCLoader.ActionState.AfterBreak:
                updateState = DLCLoader.LoadingState.Ready;
                break;
            case DLCLoader.ActionState.AfterDone:
                //pre-jsonnew
                if (appDataHolderNew.ParseJSON(localNewCPConfigUri, false) == false)
                {
                    updateState = DLCLoader.LoadingState.Ready; // to safe updates
                    return;
                }
                CPAppImagesLoader.Run();
                break;
            default:
                Debug.LogError(MgUnityExtension.AddTime("DoRemoteUpdateConfig: do not support state ") + actionState);
                break;
        }
    }

    /// <summary>
    /// Handles CPAppImagesLoader results. On success the old holder's data is cleared and the new
    /// holder becomes active. If the new config fails its final parse, the state becomes Stop,
    /// which halts the worker's loop, and the slot returns to 0.
    /// </summary>
    void DoRemoteUpdateImages(DLCLoader.ActionState actionState)
    {
        _lastTimeUpdated = DateTime.Now;
        switch (actionState)
        {
            case DLCLoader.ActionState.AfterBreak:
                updateState = DLCLoader.LoadingState.Ready;
                break;
            case DLCLoader.ActionState.AfterDone:
                if (appDataHolderNew.SafeParseNewJSON())
                {
                    if (_appDataHolder != null)
                    {
                        _appDataHolder.ClearAppData();
                    }

                    _appDataHolder = _appDataHolderNew;
                    // Nulling the field lets the appDataHolderNew getter create a fresh, empty
                    // holder for the next download.
                    _appDataHolderNew = null;
                    updateState = DLCLoader.LoadingState.Ready;
                    // OnStampAction, registered under this key, turns the RemoteUpdateData action
                    // into a "mg_cpStampUpdate" broadcast.
                    if (Messenger.eventTable.ContainsKey("mg_cpStampAction"))
                    {
                        Messenger.Broadcast<CPStampAction, bool>("mg_cpStampAction", CPStampAction.RemoteUpdateData, true);
                    }
                } else
                {
                    updateState = DLCLoader.LoadingState.Stop;
                    activeUpdate = 0;
                }
                break;
            default:
                Debug.LogError(MgUnityExtension.AddTime("DoRemoteUpdateImages: do not support state ") + actionState);
                break;
        }
    }

    private void OnRemoteUpdateData(DLCLoader.ActionState actionState, string actionName)
    {
        // Routes each loader's result by the loader name sent with the event. Unknown names are
        // only logged.
        switch (actionName)
        {
            case "CPAppInfoLoader":
                DoRemoteUpdateConfig(actionState);
                break;
            case "CPAppImagesLoader":
                DoRemoteUpdateImages(actionState);
                break;
            default:
                Debug.LogError(MgUnityExtension.AddTime("OnRemoteUpdateData: do not support action: ") + actionName);
                break;
        }
    }

    private void OnSwitchLangUI(MageAppUILang lang)
    {
        // A language switch asks stamp views to refresh, but only when a listener for
        // "mg_cpStampUpdate" is registered.
        if (Messenger.eventTable.ContainsKey("mg_cpStampUpdate"))
        {
            Messenger.Broadcast("mg_cpStampUpdate");
        }
    }

    private void OnStampAction(CPStampAction action, bool activeState)
    {
        // Enabled and Show only set the matching stampState flag. RemoteUpdateData triggers a
        // refresh only when activeState is true.
        switch (action)
        {
            case CPStampAction.Enabled:
                stampState.enabled = activeState;
                break;
            case CPStampAction.Show:
                stampState.show = activeState;
                break;
            case CPStampAction.RemoteUpdateData:
                if (activeState)
                {
                    // hier soll das Layout neu erstellt werden
                    if (Messenger.eventTable.ContainsKey("mg_cpStampUpdate"))
                    {
                        Messenger.Broadcast("mg_cpStampUpdate");
                    }
                }
                break;
            default:
                break;
        }
    }

    protected override void DoAwake()
    {
        base.DoAwake();
        _settings = AppSettings.instance.cp;

        // The stamp stays disabled until the config parse below succeeds.
        stampState.enabled = false;
        stampState.show = true;

        // Only in test mode with the reset flag set does startup force the resources config.
        if(_settings.testMode && _settings.resetActiveUpdate) activeUpdate = 0;

        AppSettings.DLCSettings settingsDlc = AppSettings.instance.dlc;
        AppSettings.AppInformation appInfo = AppSettings.instance.appInfo;
        _remoteCPUri = settingsDlc.suffixContentUri + cpSubFolder;
        // For example: suffixContentUri + "/" + shortBundleId + "/UI/CP/" + platform +
        // "/cp31a.json". The platform name comes from Application.platform's enum name.
        _remoteCPAppConfigUri = settingsDlc.suffixContentUri + "/" + appInfo.shortBundleId + cpSubFolderWithSlash + Application.platform + cpConfigFile;
        _remoteCPCatConfigUri = settingsDlc.suffixContentUri + "/Cat//UI/CP/" + Application.platform + cpConfigFile;
        _remoteCPConfigUri = _remoteCPUri + "/" + Application.platform + cpConfigFile;

        // Local root for the downloaded slots, ending in a slash so the slot number can be
        // appended directly.
        _localCPAppConfigUri = Application.persistentDataPath + "/" + appInfo.activeAppTypeStr + cpSubFolderWithSlash;
        _localCPResConfigUri = cpResFolderWithSlash + cpConfigName;

        // Forces Ready at startup, so a Run or Stop state saved by an earlier session cannot block
        // the worker.
        updateState = DLCLoader.LoadingState.Ready;

        _appDataHolder = new CP31AppDataHolder();
        // If the active slot fails to parse, startup falls back to slot 0 and parses again. If
        // that also fails, the worker and the stamp stay off.
        bool res = _appDataHolder.ParseJSON(localCPConfigUri, activeUpdate == 0);
        if (!res)
        {
            activeUpdate = 0; // to resources config
            res = _appDataHolder.ParseJSON(localCPConfigUri, true);
        }

        isBackgroundWorker = res && !_settings.disable;
        stampState.enabled = isBackgroundWorker;

        Messenger.AddListener<DLCLoader.ActionState, string>("mg_cpRemoteUpdateData", OnRemoteUpdateData);
        Messenger.AddListener<CPStampAction, bool>("mg_cpStampAction", OnStampAction);

        Messenger.AddListener<GameObject>("mg_cpCreateUIView", OnCreateUIView);
        Messenger.AddListener("mg_cpCloseUIView", OnCloseUIView);

        // The language listener is added only for multi-language UI, and DoDestroy removes it
        // under the same condition.
        if (AppSettings.instance.ui.isMultiLang)
        {
            Messenger.AddListener<MageAppUILang>("MageAppUIViewEvent.LangUI", OnSwitchLangUI);
        }
    }

    void Start()
    {
        StartCoroutine(BackgroundWorker());
    }

    protected override void DoDestroy()
    {
        // Resets the static state, so the next instance reads it again from PlayerPrefs.
        _updateState = DLCLoader.LoadingState.None;

        // Each listener is removed only when its key is still in the event table.
        if (AppSettings.instance.ui.isMultiLang && Messenger.eventTable.ContainsKey("MageAppUIViewEvent.LangUI"))
        {
            Messenger.RemoveListener<MageAppUILang>("MageAppUIViewEvent.LangUI", OnSwitchLangUI);
        }
        if (Messenger.eventTable.ContainsKey("mg_cpStampAction"))
        {
            Messenger.RemoveListener<CPStampAction, bool>("mg_cpStampAction", OnStampAction);
        }
        if (Messenger.eventTable.ContainsKey("mg_cpRemoteUpdateData"))
        {
            Messenger.RemoveListener<DLCLoader.ActionState, string>("mg_cpRemoteUpdateData", OnRemoteUpdateData);
        }
        if (Messenger.eventTable.ContainsKey("mg_cpCreateUIView"))
        {
            Messenger.RemoveListener<GameObject>("mg_cpCreateUIView", OnCreateUIView);
        }

        if (Messenger.eventTable.ContainsKey("mg_cpCloseUIView"))
        {
            Messenger.RemoveListener("mg_cpCloseUIView", OnCloseUIView);
        }
        
        base.DoDestroy();
    }

    public readonly string cpUIViewTypeName = typeof(CPUIViewManager).Name;
    MageAppUIViewMode _cpUIViewMode = MageAppUIViewMode.None;
    public MageAppUIViewMode cpUIViewMode
    {
        get 
        {
            return _cpUIViewMode;
        }
    }    

    GameObject _cpUIViewInstance = null;
    public static bool isLocalization(MageAppUILang lang)
    {
        // The pair of languages returned depends on the brand setting: zh and en for one brand, en
        // and ru otherwise.
        if (PrjSettings.instance.brand == MageAppBrand.PUBLISHER) return lang == MageAppUILang.zh || lang == MageAppUILang.en;
        return lang == MageAppUILang.en || lang == MageAppUILang.ru;
    }
    void OnCreateUIView(GameObject parentUIView)
    {
        // Reports the result on "mg_cpShowUIView". On success it hides other objects through
        // "mg_uiActiveMSObjects", which OnCloseUIView turns back on.
        bool res = CreateUIView(parentUIView);
        if (Messenger.eventTable.ContainsKey("mg_cpShowUIView"))
        {
            Messenger.Broadcast<bool>("mg_cpShowUIView", res);
        }

        if (res && Messenger.eventTable.ContainsKey("mg_uiActiveMSObjects"))
        {
            Messenger.Broadcast<bool>("mg_uiActiveMSObjects", false);
        }
    }

    /// <summary>
    /// result: false - ui view exists or prefab not found
    /// </summary>
    bool CreateUIView(GameObject parentUIView)
    {
        // Only one view at a time is allowed. The check also refuses while the view mode is still
        // set, including during a close that has not yet finished.
        if (_cpUIViewInstance != null || cpUIViewMode != MageAppUIViewMode.None)
        {
            return false;
        }

        Dictionary<MageAppUILang, string> dict = AppSettings.instance.cp.uriPrefabs;
        AppState appState = GlobalSingletonBehaviour<AppState>.instance;        
        // The prefab name is looked up by the current language, with the UI default language
        // passed as the fallback key.
        string cpPrefabName = dict.SafeGetByDefKey(appState.currentLang, AppSettings.instance.ui.defaultLang);

        // Portrait screens load the "_P" variant. For example, a 1080x1920 screen loads the prefab
        // name + "_P".
        if (Screen.width < Screen.height)
            cpPrefabName += "_P";

        GameObject uiPrefab = Resources.Load(cpPrefabName) as GameObject;
        if (uiPrefab == null) return false;

        _cpUIViewInstance = GameObject.Instantiate(uiPrefab);

        _cpUIViewMode = AppSettings.instance.cp.uiViewMode;
        // Adds this view's flags to the app's view mode. OnCloseUIView and ResetUIViewState clear
        // exactly these bits.
        appState.uiViewMode |= _cpUIViewMode;

        _cpUIViewInstance.name = uiPrefab.name;
        if (parentUIView)
        {
            // Assigning transform.parent keeps the world transform, so the prefab's local position
            // and scale are copied back afterward.
            _cpUIViewInstance.transform.parent = parentUIView.transform;
            _cpUIViewInstance.transform.localPosition = uiPrefab.transform.localPosition;
            _cpUIViewInstance.transform.localScale = uiPrefab.transform.localScale;
        }
        return true;
    }

    bool _isClosing = false;
    [Obsolete("use property isClosingUIView")]
    public bool IsClosingUIView
    {
        get { return _isClosing; }
    }

    public bool isClosingUIView
    {
        get { return _isClosing; }
    }

    void OnCloseUIView()
    {
        // Ignores repeated close requests while a fade is running, and does nothing when no view
        // exists.
        if (_isClosing || _cpUIViewInstance == null) return;
        _isClosing = true;

        AppState appState = GlobalSingletonBehaviour<AppState>.instance;
        // Saves the previous lock, so the callback restores it instead of forcing it off.
        bool lockState = appState.lockWidgets;
        appState.lockWidgets = true;//block input 
        const float fadingOutTime = 0.25f;
        const float fadingInTime = 0.5f;
        // NOTE: separated out/in time effects
        MgScreenFaderController.Run(MageAppFadingMode.OutContinued, fadingOutTime);
        // wait for screen closing then destroy UI
        // wait for fading end
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(fadingOutTime + 0.1f, delegate()
        {
            appState.uiViewMode &= ~_cpUIViewMode;
            _cpUIViewMode = MageAppUIViewMode.None;
            // The view may already have been destroyed during the fade, for instance by
            // ResetUIViewState.
            if(_cpUIViewInstance != null)
            {
                GameObject.Destroy(_cpUIViewInstance);
                _cpUIViewInstance = null;
            }

            MgScreenFaderController.Run(MageAppFadingMode.In, fadingInTime);

            _isClosing = false;
            appState.lockWidgets = lockState;

            if (Messenger.eventTable.ContainsKey("mg_uiActiveMSObjects"))
            {
                Messenger.Broadcast<bool>("mg_uiActiveMSObjects", true);
            }

            if (Messenger.eventTable.ContainsKey("mg_cpAfterCloseUIView"))
            {
                Messenger.Broadcast("mg_cpAfterCloseUIView");
            }
            PlayMakerFSM.BroadcastEvent("MG_CP_CLOSE_UIVIEW");
        }));
    }

    /// <summary>
    /// Clears only the flags this controller added to uiViewMode and destroys the view, so a new
    /// CreateUIView can succeed.
    /// </summary>
    public void ResetUIViewState()
    {
        AppState appState = GlobalSingletonBehaviour<AppState>.instance;
        // Resets at once with no fade and does not touch _isClosing or the widget lock.
        appState.uiViewMode &= ~_cpUIViewMode;
        _cpUIViewMode = MageAppUIViewMode.None;
        if (_cpUIViewInstance != null)
        {
            GameObject.Destroy(_cpUIViewInstance);
            _cpUIViewInstance = null;
        }
    }
}
/// <summary>
/// info for h1, h2 from json
/// </summary>
[System.Serializable]
public class CP31TextInfo
{
    public string h1 = string.Empty;
    public Vector3 h1Position = Vector3.zero;
    public string h2 = string.Empty;
    public Vector3 h2Position = Vector3.zero;

    public CP31TextInfo()
    {
    }

    /// <summary>
    /// Writes the keys h1, h1Pos, h2 and h2Pos, the same ones FromJSON reads, so the two
    /// round-trip.
    /// </summary>
    public JSONObject ToJSON()
    {
        JSONObject json = JSONObject.obj;
        json.AddField("h1", h1);        
        json.AddField("h1Pos", JSONTemplates.FromVector3(h1Position));
        json.AddField("h2", h2);
        json.AddField("h2Pos", JSONTemplates.FromVector3(h2Position));
        return json;
    }

    /// <summary>
    /// Missing keys keep the defaults, empty strings and zero vectors. A null json returns an
    /// all-default instance.
    /// </summary>
    public static CP31TextInfo FromJSON(JSONObject json)
    {
        CP31TextInfo textInfo = new CP31TextInfo();

        if (json != null)
        {
            if (json.keys.Contains("h1"))
            {
                textInfo.h1 = json["h1"].str;
            }
            if (json.keys.Contains("h1Pos"))
            {
                textInfo.h1Position = JSONTemplates.ToVector3(json.GetField("h1Pos"));
            }
            if (json.keys.Contains("h2"))
            {
                textInfo.h2 = json["h2"].str;
            }
            if (json.keys.Contains("h2Pos"))
            {
                textInfo.h2Position = JSONTemplates.ToVector3(json.GetField("h2Pos"));
            }
        }
        return textInfo;
    }
}

/// <summary>
/// info for single lang, from json
/// </summary>
[System.Serializable]
public class CP31LangAppInfo
{
    /// <summary>
    /// parsedCode is 0 for null json and 1 for a full entry. It becomes 2 when the "hot" banner
    /// text is missing and 3 when the "app" text is missing; with both missing it ends at 3.
    /// </summary>
    public int parsedCode = 0;
    public CP31TextInfo bannerText;
    public CP31TextInfo appText;
    public string iconLabel = string.Empty;

    public CP31LangAppInfo()
    {
    }

    public JSONObject ToJSON()
    {
        JSONObject json = JSONObject.obj;
        json.AddField("iLabel", iconLabel);

        // Text blocks are written only when present, under the keys "hot" and "app" that FromJSON
        // reads.
        if (bannerText != null) json.AddField("hot", bannerText.ToJSON());
        if (appText != null) json.AddField("app", appText.ToJSON());

        return json;
    }

    public static CP31LangAppInfo FromJSON(JSONObject json)
    {
        CP31LangAppInfo langInfo = new CP31LangAppInfo();
        langInfo.parsedCode = 0;

        if (json != null)
        {
            langInfo.parsedCode = 1;
            if (json.keys.Contains("iLabel"))
            {
                langInfo.iconLabel = json["iLabel"].str;
            }
            else langInfo.iconLabel = string.Empty;

            if (json.keys.Contains("hot"))
            {
                langInfo.bannerText = CP31TextInfo.FromJSON(json.GetField("hot"));
            }
            else
            {
                langInfo.bannerText = new CP31TextInfo();
                langInfo.parsedCode = 2; //not found banner text...
            }

            if (json.keys.Contains("app"))
            {
                langInfo.appText = CP31TextInfo.FromJSON(json.GetField("app"));
            } else
            {
                langInfo.appText = new CP31TextInfo();
                langInfo.parsedCode = 3; //not found app text...
            }
        }
        // With null json, both text fields stay null and parsedCode stays 0.
        return langInfo;
    }

    public static CP31LangAppInfo FromJSON(string shortBundleId, JSONObject parentJson)
    {
        JSONObject json = null;

        // An id that is missing from the parent gives FromJSON(null), which returns parsedCode 0
        // and null texts.
        if (parentJson.keys.Contains(shortBundleId))
        {
            json = parentJson.GetField(shortBundleId);
        }

        return FromJSON(json);
    }
}

/// <summary>
/// info for remote app
/// </summary>
[System.Serializable]
public class CP31AppInfo
{
    public static readonly string stampName = "CPAppStamp";
    public static readonly string appItemName = "CPAppItem";
    public static readonly string bannerName = "AppHot"; //in app
    public static readonly string bannerSuffix = "_hot";
    public static readonly string screenshotSuffix = "_shot";

    public string appId = string.Empty;
    public string shortBundleId = string.Empty;
    public MageAppType appType = MageAppType.free;
    public CP31LangAppInfo langInfo;

    public CP31AppInfo()
    {        
    }
    /*
    "appId":"1234567890",
     * "appTp":"Trial",
     * "bt":{
     *			"h1":"EXCLUSIVE",
     *			"h2":"<i>FREE</i>\nUNLOCK 2048 TILES\n<i>SENSATIONAL GRAPHICS</i>",
     *		},*/
    public JSONObject ToJSON(JSONObject parent = null)
    {
        // Without a usable parent object, it returns a standalone object that includes "sbId".
        // With a parent, the object is added or replaced under the shortBundleId key, and sbId is
        // left out because the key carries it.
        JSONObject json = JSONObject.obj;
        if (parent == null || parent.IsNull == true || parent.IsObject == false)
        {
            json.AddField("appId", appId);            
            json.AddField("appTp", Enum.GetName(typeof(MageAppType), appType));
            json.AddField("sbId", shortBundleId);
        }
        else
        {
            json.AddField("appId", appId);
            json.AddField("appTp", Enum.GetName(typeof(MageAppType), appType));

            if (parent.keys.Contains(shortBundleId)) parent.SetField(shortBundleId, json);
            else parent.AddField(shortBundleId, json);
        }
        return json;
    }

    public string uriInStore
    {
        get
        {
            return MgCommonUtils.GetAppStoreUri(appId);
        }
    }

    public string bannerIcon
    {
        get
        {
            // For example, shortBundleId "abc" gives "abc_hot", and screenshot gives "abc_shot".
            return shortBundleId + bannerSuffix;
        }
    }

    public string screenshot
    {
        get
        {
            return shortBundleId + screenshotSuffix;
        }
    }

    public bool UpdateLangInfo(CP31LangAppInfo obj)
    {
        langInfo = obj;
        return true;
    }

    public static CP31AppInfo FromJSON(string shortBundleId, JSONObject json)
    {
        CP31AppInfo appInfo = new CP31AppInfo();
        string typedef;
        string key;

        appInfo.shortBundleId = shortBundleId;
        // Filled first, so langInfo is never null on the returned object even when json is null.
        appInfo.langInfo = new CP31LangAppInfo();//spike - langinfo must be != null

        if (json != null)
        {
            if (json.keys.Contains("appId"))
            {
                appInfo.appId = json["appId"].str;
            }

            appInfo.appType = MageAppType.free;
            if (json.keys.Contains("appTp"))
            {
                typedef = json["appTp"].str;
                key = typedef.ToLower();
                // The three aliases are matched case-insensitively: single becomes freemium, lite
                // becomes free and full becomes paid. Any other name is passed as written to
                // ConvertToEnum.
                switch (key)
                {
                    case "single":
                        appInfo.appType = MageAppType.freemium;
                        break;
                    case "lite":
                        appInfo.appType = MageAppType.free;
                        break;
                    case "full":
                        appInfo.appType = MageAppType.paid;
                        break;
                    default:
                        appInfo.appType = MgUnityExtension.ConvertToEnum<MageAppType>(typedef);
                        break;
                }
            }
        }
        return appInfo;
    }

    public static CP31AppInfo FromJSON(string shortBundleId, JSONObject json, JSONObject jsonLang)
    {
        CP31AppInfo appInfo = FromJSON(shortBundleId, json);
        // Replaces the placeholder langInfo with one parsed from jsonLang.
        appInfo.langInfo = CP31LangAppInfo.FromJSON(jsonLang);
        return appInfo;
    }
}

/// <summary>
/// cp31a info for setting use only
/// </summary>
[System.Serializable]
public class CP31LangCfgInfo
{
    public List<string> sequence;
    public bool useDefaultLang = true;
    public bool useDefaultSeq = true;
    
    public CP31LangCfgInfo()
    {
    }

    public JSONObject ToJSON()
    {
        JSONObject json = JSONObject.obj;
        // defLang and defSeq are written only when false, because FromJSON treats a missing key as
        // true. sequence must be non-null here.
        if (useDefaultLang == false) json.AddField("defLang", useDefaultLang);
        if (useDefaultSeq == false) json.AddField("defSeq", useDefaultSeq);
        JSONObject res;
        json.AddField("seq", JSONObject.arr);
        res = json.GetField("seq");

        for (int n = 0; n < sequence.Count; n++)
        {
            res.list.Add(JSONObject.StringObject(sequence[n]));
        }
        return json;
    }

    public static CP31LangCfgInfo FromJSON(JSONObject json)
    {
        CP31LangCfgInfo cp31Setting = new CP31LangCfgInfo();
        cp31Setting.sequence = new List<string>();

        if (json != null)
        {

            if (json.keys.Contains("defLang"))
            {
                cp31Setting.useDefaultLang = json["defLang"].b;
            }
            else cp31Setting.useDefaultLang = true;

            if (json.keys.Contains("defSeq"))
            {
                cp31Setting.useDefaultSeq = json["defSeq"].b;
            } else cp31Setting.useDefaultSeq = true;

            // "seq" is read only when defSeq is false. If that yields no entries, useDefaultSeq
            // goes back to true.
            if (cp31Setting.useDefaultSeq == false)
            {
                if (json.keys.Contains("seq"))
                {
                    JSONObject jsonResult = json.GetField("seq");
                    if (jsonResult != null)
                    {
                        for (int i = 0; i < jsonResult.list.Count; i++)
                        {
                            cp31Setting.sequence.Add(jsonResult.list[i].str);
                        }
                    }
                }
                if (cp31Setting.sequence.Count < 1) cp31Setting.useDefaultSeq = true;
            }
        }

        return cp31Setting;
    }
}

/// <summary>
/// cp31a info for main cp31a config
/// </summary>
[System.Serializable]
public class CP31CfgInfo
{
	/*{
     * "seq":["bmW", "bg", "bl","bi","bt","rs","no","jp","kr"]
     * } */
    
    public int parsedCode = 0;
    /// <summary>
    /// Holds the parsed app order and the app entries. Clear empties both in place.
    /// </summary>
    public List<string> sequence;
    public List<CP31AppInfo> apps;
    
    public CP31CfgInfo()
    {
    }

    public JSONObject ToJSON()
    {
        JSONObject json = JSONObject.obj;
        JSONObject jsonResult = JSONObject.arr;
        // Empty or null lists are left out of the output.
        if (sequence != null && sequence.Count > 0)
        {
            json.AddField("seq", jsonResult);
            jsonResult = json.GetField("seq");
            for (int n = 0; n < sequence.Count; n++)
            {
                jsonResult.list.Add(JSONObject.StringObject(sequence[n]));
            }
        }

        if (apps != null && apps.Count > 0)
        {
            jsonResult = JSONObject.arr;
            json.AddField("apps", jsonResult);
            jsonResult = json.GetField("apps");
            for (int n = 0; n < apps.Count; n++)
            {
                // Each app is written under its shortBundleId key, the same key FromJSON passes to
                // CP31AppInfo.FromJSON.
                jsonResult.AddField(apps[n].shortBundleId, apps[n].ToJSON());
            }
        }
        return json;
    }

    public static CP31CfgInfo FromJSON(JSONObject json)
    {
        CP31CfgInfo cfgInfo = new CP31CfgInfo();
        cfgInfo.sequence = new List<string>();
        // parsedCode stays 1 after a normal parse and becomes 2 for null json. When "seq" or
        // "apps" is present but GetField returns null, a fresh instance with parsedCode 0 and null
        // lists is returned.
        cfgInfo.parsedCode = 1; // default from JSON

        if (json != null)
        {
            JSONObject jsonResult;
            if (json.keys.Contains("seq"))
            {
                jsonResult = json.GetField("seq");
                if (jsonResult != null)
                {
                    for (int i = 0; i < jsonResult.list.Count; i++)
                    {
                        cfgInfo.sequence.Add(jsonResult.list[i].str);
                    }
                }
                else
                {
                    cfgInfo.parsedCode = -1;
                    return new CP31CfgInfo();
                }
            }

            if (cfgInfo.apps == null)
            {
                cfgInfo.apps = new List<CP31AppInfo>();
            }
            else
            {
                cfgInfo.apps.Clear();
            }
            
            if (json.keys.Contains("apps"))
            {
                jsonResult = json.GetField("apps");
                if (jsonResult != null)
                {
                    for (int n = 0; n < jsonResult.keys.Count; n++)
                    {
                        JSONObject jsonItem = jsonResult.GetField(jsonResult.keys[n]);
                        // Entries that are not JSON objects are skipped, so apps can hold fewer
                        // items than the "apps" keys.
                        if (jsonItem != null && jsonItem.IsObject)
                        {
                            cfgInfo.apps.Add(CP31AppInfo.FromJSON(jsonResult.keys[n], jsonItem));
                        }
                    }
                }
                else
                {
                    cfgInfo.parsedCode = -2;
                    return new CP31CfgInfo();
                }
            }
        }
        else cfgInfo.parsedCode = 2; // default from JSON, sequence

        return cfgInfo;
    }

    
    /// <summary>
    /// Empties the lists but keeps the list instances; null lists are left as they are.
    /// </summary>
    internal void Clear()
    {
        if(sequence != null) sequence.Clear();
        if(apps != null) apps.Clear();
    }
}
