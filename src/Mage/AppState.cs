/*
 * A scene-wide singleton that holds the UI language, the open view mode, the widget lock and the
 * parental gate service. currentLang resolves lazily to the configured default, and its setter
 * tells listeners through Messenger when the value really changes. The UI root is looked up by
 * name and cached.
 */
using UnityEngine;

/// <summary>
/// The app's live state: UI language, open views, widget lock, the UI root and the parental gate.
/// </summary>
public class AppState : GlobalSingletonBehaviour<AppState>
{
    public MageAppUIViewMode uiViewMode = MageAppUIViewMode.None;
    public bool lockWidgets = false;
    public readonly MgParentalGateService parentalGateSvc = new MgParentalGateService();

    /// <summary>
    /// none marks that no language has been chosen yet; the getter replaces it with the default on
    /// first read.
    /// </summary>
    MageAppUILang _currentLang = MageAppUILang.none;
    GameObject _uiContainer;

    public MageAppUILang currentLang
    {
        get
        {
            if (_currentLang == MageAppUILang.none) _currentLang = AppSettings.instance.ui.defaultLang;
            return _currentLang;
        }
        set
        {
            // This compares against the getter, not the field, so a first write of the default is
            // a no-op: with default en and the field still none, setting en resolves to en,
            // matches, and broadcasts nothing.
            if (value == currentLang) return;
            _currentLang = value;
            // Messenger is only called for events that already have an entry in its table.
            if (Messenger.eventTable.ContainsKey("MageAppUIViewEvent.LangUI"))
            {
                // LangUI goes out before the generic language-changed message, so its listeners,
                // such as CrossManager, react first.
                Messenger.Broadcast<MageAppUILang>("MageAppUIViewEvent.LangUI", value);
            }
            if (Messenger.eventTable.ContainsKey(SendLangChangedEvent.langChangedMsg))
            {
                Messenger.Broadcast(SendLangChangedEvent.langChangedMsg);
            }
        }
    }

    public string currentLangStr
    {
        get { return currentLang.ToString(); }
    }

    public bool isShowUIView
    {
        // Any nonzero mode counts as a view being shown.
        get { return uiViewMode != MageAppUIViewMode.None; }
    }

    /// <summary>
    /// The scene's UI root, the object named UIContainer.
    /// </summary>
    public GameObject uiContainer
    {
        get
        {
            // Unity's null check also treats a destroyed object as null, so Find runs again after
            // the container is destroyed.
            if (_uiContainer == null) _uiContainer = GameObject.Find("UIContainer");
            return _uiContainer;
        }
    }
}

public static class SendLangChangedEvent
{
    public const string langChangedMsg = "mg_langChanged";
}
