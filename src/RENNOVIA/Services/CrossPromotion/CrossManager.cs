namespace RENNOVIA.Services.CrossPromotion
{
/// <summary>
/// Starts the CrossBundlesLoader beside it for the current language, and again for a new one.
/// </summary>
public class CrossManager : GlobalSingletonBehaviour<CrossManager>
{
public int numberOfPlaces = 3;

CrossBundlesLoader _loader;
MageAppUILang _lang;

public bool initialized { get; private set; }

protected override void DoAwake()
{
    _loader = GetComponent<CrossBundlesLoader>();
    if (_loader == null)
    {
        _loader = gameObject.AddComponent<CrossBundlesLoader>();
    }
    Messenger.AddListener<MageAppUILang>("MageAppUIViewEvent.LangUI", OnSwitchLangUI);
}

void Start()
{
    // The app list comes from the config that CPStateController reads when it is made.
    initialized = CPStateController.instance != null;
    _lang = AppState.instance.currentLang;
    _loader.RunDownloader(_lang, numberOfPlaces);
}

void OnSwitchLangUI(MageAppUILang lang)
{
    _loader.ClearLangData(_lang);
    _lang = lang;
    _loader.RunDownloader(lang, numberOfPlaces);
}

protected override void DoDestroy()
{
    if (Messenger.eventTable.ContainsKey("MageAppUIViewEvent.LangUI"))
    {
        Messenger.RemoveListener<MageAppUILang>("MageAppUIViewEvent.LangUI", OnSwitchLangUI);
    }
}
}
}
