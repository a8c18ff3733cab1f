/*
 * Drives the animated cross-promotion stamp, a corner button that cycles through promoted app
 * icons and opens the cross-promotion view when touched. DoAwake collects references, parks the
 * stamp off screen and subscribes to Messenger events. After waitFramesInInit it positions the
 * stamp from the camera corner and the per-aspect offset, loads the first icon and starts a
 * coroutine that loops through show, bounce, hide and advancing to the next icon.
 * _stampNotInitialized keeps the event handlers inactive until InitStamp runs. _stampEnabled is
 * cleared while the view is open, and _stampShow mirrors external show and hide requests. A touch
 * may pass through the parental gate, then fades the screen out, broadcasts the view creation and
 * fades back in.
 */
using Mage.Effects;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using FullInspector;

/// <summary>
/// MG CP Stamp behaviour.
/// </summary>

[DisallowMultipleComponent]
public class CPStampController : ButtonWidget
{
    private string _eventName = string.Empty;
    /// <summary>
    /// False while the cross-promotion view is opening or open. The updater coroutine then idles in
    /// half-second steps, and DoUpdateIcon is skipped by OnStampUpdate.
    /// </summary>
    private bool _stampEnabled = true;
    private bool _stampShow = true;
    /// <summary>
    /// Maps a stamp bundle name to its loaded texture. It holds only successful loads and is
    /// cleared whenever an mg_cpStampUpdate event arrives.
    /// </summary>
    private Dictionary<string, Texture2D> _iconCache = new Dictionary <string, Texture2D>();
    /// <summary>
    /// Allows only one delayed icon update to be pending after the stamp is hidden. It is reset
    /// when that update runs.
    /// </summary>
    private bool _canAsyncUpdateIcon = true;
    /// <summary>
    /// True until InitStamp runs. Until then the message handlers return early, because the
    /// position and animator state are not set up yet.
    /// </summary>
    private bool _stampNotInitialized = true;

    /* Animator Constants */
    private const string animIsShowing = "isShowing";
    private const string animIsBouncing = "isBouncing";
    private const string animIsDisable = "isDisable";

    [InspectorHeader("Параметры поведения Марки:")]
    [InspectorMargin(16)]
    [InspectorCategory("Stamp")]
    [InspectorOrder(10f)]
    public GameObject stamp;

    [InspectorCategory("Stamp")]
    [InspectorOrder(10.1f)]
    [InspectorComment(CommentType.None, "Родительский объект для UIView Cross-promotion (UIContainer)")]
    public GameObject parentUIView;

   [InspectorCategory("Stamp")]
    [InspectorOrder(10.2f)]
    [InspectorComment(CommentType.Info, "если parentUIView == null, инициализировать UIContainer, как родительский объект для Cross-promotion")]
    public bool forceUIContainer = true;

    [InspectorCategory("Stamp")]
    [InspectorOrder(10.3f)]
    [InspectorComment(CommentType.Info, "Список объектов которые отключаются при показе UIView Cross-promotion (для повышения fps)")]
    public GameObject[] deactivateObjects = new GameObject[0];

    [InspectorCategory("Stamp")]
    [InspectorOrder(10.4f)]
    public Camera workCamera;

    [InspectorCategory("Stamp")]
    [InspectorOrder(10.6f)]
    [InspectorComment(CommentType.None, "Смещении позиции префаба относительно угла отображения и уровень по Z")]
    [InspectorMargin(16)]
    [ShowInInspector]
    public Dictionary<MageAppAspectRatio, Vector3> offset {
        // Creates the dictionary lazily and always adds an AspectOthers entry of (-12, 74, 20).
        // DoAwake can therefore fall back to that key and then index _offset directly without a
        // missing-key error.
        get
        {
            if (this._offset == null) this._offset = new Dictionary<MageAppAspectRatio, Vector3>();
            if (!this._offset.ContainsKey(MageAppAspectRatio.AspectOthers)) this._offset.Add(MageAppAspectRatio.AspectOthers, new Vector3(-12f, 74f, 20f));
            return this._offset;
        }
        set { this._offset = value; }
    }
    [NonSerialized]
    private Vector3 _currentOffset;
    [SerializeField]
    [HideInInspector]
    private Dictionary<MageAppAspectRatio, Vector3> _offset;


    [InspectorCategory("Stamp")]
    [InspectorOrder(10.5f)]
    public bool leftAnchor = true;

    [InspectorOrder(11f)]
    [InspectorCategory("Stamp")]
    [InspectorComment(CommentType.None, "Задержка при старте (в фреймах) перед инициализацией и запуском банера CPAppBanner")]
    public int waitFramesInInit = 30;

    [InspectorCategory("Stamp")]
    [InspectorOrder(11.1f)]
    public float fadingOutTime = 0.5f;

    [InspectorCategory("Stamp")]
    [InspectorOrder(11.2f)]
    public float fadingInTime = 0.5f;

    [InspectorCategory("Stamp")]
    [InspectorOrder(11.3f)]
    public float timeInShown = 15.0f;

    [InspectorCategory("Stamp")]
    [InspectorOrder(11.4f)]
    public float timeInHidden = 0.5f;

    [InspectorCategory("Stamp")]
    [InspectorOrder(12f)]
    public bool resetIconInStampEvent = true;

    [InspectorCategory("Stamp")]
    [InspectorOrder(12.6f)]
    [InspectorComment(CommentType.None, "Всегда переходить на страницу разработчика")]
    public bool allwaysOpenDeveloperPage = false;

    [InspectorCategory("Stamp")]
    [InspectorOrder(12.5f)]
    [InspectorComment(CommentType.None, "Parental Gate на банере для других языков")]
    public bool useParentalGateForNoneSupportLang = true;

    [InspectorCategory("Stamp")]
    [InspectorOrder(14f)]
    [InspectorTooltip("Отпралять сообщение в PM: MG_CP_OPEN_UIVIEW")]
    [InspectorShowIf("usingPlayMaker")]
    public bool broadcastDoTouchPMEvent = false;

    private GameObject _goIcon;
    private Transform _trfMove;
    private Renderer _goIconRenderer;
    private Vector3 _visiblePosition = new Vector3();
    private AppState _appState;
    private CPStateController _stateController;
    private Animator _animator;

#region External Methods
    
    /// <summary>
    /// Runs for the component's lifetime once initialization finishes. Each cycle shows the stamp,
    /// triggers one bounce at a random point, hides it, and then advances to the next icon while it
    /// is hidden. The null, enabled and show checks are repeated after every wait, because the
    /// animator, the open view or external events can change state during a yield.
    /// </summary>
    private IEnumerator BackgroundStampUpdater()
    {
        float timeBounce = 1.0f;

        yield return new WaitForSeconds(0.2f);

        // Seeds the local show flag from the shared stamp state. After this, OnStampAction keeps
        // it current.
        this._stampShow = this._stateController.stampState.show;

        while (true)
        {
            if (!this._animator || !this._animator.enabled || !this._stampShow)
            {
                yield return null;
                continue;
            }

            if (this._stampEnabled)
            {
                bool isShow = this._stateController.stampState.show && this._stateController.stampState.enabled;

                this._animator.SetBool(animIsShowing, isShow);
                if (isShow)
                {
                    // Sets the bounce moment at 30–71% of the shown time. With timeInShown = 15
                    // that is 4.5–10.65 s. The wait after the bounce uses timeInShown −
                    // timeBounce, so the shown phase lasts about timeInShown plus one frame.
                    timeBounce = UnityEngine.Random.Range(0.3f * this.timeInShown,0.71f * this.timeInShown);
                    yield return new WaitForSeconds(timeBounce);
                    if (!this._animator) continue;

                    if (!this._animator.enabled || !this._stampShow)
                    {
                        yield return null;
                        continue;
                    }

                    if (this._animator && this._stampEnabled)
                    {
                        this._animator.SetTrigger(animIsBouncing);
                        // The extra frame lets the animator consume the bounce trigger before the
                        // long wait.
                        yield return null;
                        yield return new WaitForSeconds(this.timeInShown - timeBounce);
                    }
                }
                else
                    yield return new WaitForSeconds(this.timeInHidden);

                if (!this._animator) continue;
                if (!this._animator.enabled) continue;

                // The hide and icon advance happen only while both the local and shared enabled
                // flags are set. After hiding, the flags are checked again so that the icon is not
                // advanced if the view opened or the stamp was disabled during timeInHidden.
                if (this._stampEnabled && this._stateController.stampState.enabled)
                {
                    this._animator.SetBool(animIsShowing, false);
                    yield return new WaitForSeconds(this.timeInHidden);
                    if (this._stampEnabled && this._stateController.stampState.enabled && this._animator.enabled && this._stampShow)
                    {
                        // Advances the shared stamp index before DoUpdateIcon reads
                        // ActiveStampBundle, so the next show uses the next app's icon.
                        this._stateController.appDataHolder.SetNextStampIdx(false);
                        this.DoUpdateIcon();
                    }
                }
            }
            else
                yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Loads the texture for the holder's active stamp bundle, from the cache or from
    /// SmartLoadImage, and puts it on the icon renderer.
    /// </summary>
    private void DoUpdateIcon()
    {
        if (this._goIcon == null) return;

        // Once an icon is showing, it is swapped only while the animator is in the hidden or
        // disabled state, so the visible image never changes mid-display. If the animator is off,
        // or there is no texture yet, the swap goes ahead immediately.
        if (this._animator != null && this._animator.enabled && this._goIconRenderer != null && this._goIconRenderer.material.mainTexture != null)
        {
            AnimatorStateInfo animState = this._animator.GetCurrentAnimatorStateInfo(0);
            
            if (!animState.IsName("Base Layer.hiddenStamp") && !animState.IsName("Base Layer.disabledStamp")) return;
        }

        CP31AppDataHolder holder = this._stateController.appDataHolder;
        if (holder == null)
            return;

        string bundle = holder.ActiveStampBundle;
        if (String.IsNullOrEmpty(bundle))
            return;

        Texture2D texture = null;

        if (this._iconCache.ContainsKey(bundle))
            texture = this._iconCache[bundle];

        if (texture == null)
        {
            texture = this._stateController.SmartLoadImage(bundle);
            // A failed load, blackTexture or null, is not cached. If updates are active, the
            // controller resets them and reloads from the refreshed holder. If the reset fails,
            // the whole stamp object is destroyed.
            if (texture == Texture2D.blackTexture || texture == null)
            {
                if (this._stateController.activeUpdate > 0)
                {
                    if (this._stateController.ResetUpdates())
                    {
                        holder = this._stateController.appDataHolder;
                        // The texture loaded after a reset is assigned without being added to the
                        // cache.
                        texture = this._stateController.SmartLoadImage(holder.ActiveStampBundle);
                    }
                    else
                    {
                        Destroy(this.gameObject);
                        return;
                    }
                }
            }
            else
                this._iconCache[bundle] = texture;
        }

        if (this._goIconRenderer != null && texture != null)
            this._goIconRenderer.material.mainTexture = texture;
    }

#endregion

#region Mage.Message Events

    private void OnStampUpdate()
    {
        if (this._stampNotInitialized) return;

        // The cached textures may belong to outdated bundle data, so the cache is emptied before
        // the reload.
        this._iconCache.Clear();

        if (this._stampEnabled && this._animator != null)
            this.DoUpdateIcon();
    }

    /// <summary>
    /// Show requests are applied only when they change _stampShow. The flag is still recorded
    /// before initialization, so the updater picks it up later. Enabled requests map directly to
    /// the animator's disable flag.
    /// </summary>
    private void OnStampAction(CPStampAction action, bool activeState)
    {
        if (action == CPStampAction.Show)
        {
            if (this._stampShow != activeState)
            {
                this._stampShow = activeState;

                if (this._stampNotInitialized) return;

                this._animator.SetBool(animIsShowing, this._stampShow);
                // The index is reset only when showing and when resetIconInStampEvent is set.
                // Otherwise it simply advances.
                this._stateController.appDataHolder.SetNextStampIdx(activeState && resetIconInStampEvent);
                if (this._stampShow)
                    this.DoUpdateIcon();
                else
                if (this._canAsyncUpdateIcon)
                {
                    this._canAsyncUpdateIcon = false;
                    // When the stamp is hidden, the icon update is delayed through the same wait
                    // helper that DoAwake uses for its frame delay, giving the animator time to
                    // reach its hidden state, where DoUpdateIcon is allowed to swap.
                    this.StartCoroutine(MgCoroutineHelper.WaitThenCallback(20, () => 
                    {
                        this.DoUpdateIcon();
                        this._canAsyncUpdateIcon = true;
                    }));
                }
            }
        }
        else
        if (action == CPStampAction.Enabled)
        {
            if (this._stampNotInitialized) return;

            this._animator.SetBool(animIsDisable, !activeState);
        }
    }

    /// <summary>
    /// Opening the view hides the stamp only when the shared stamp state is enabled. Closing the
    /// view makes touches possible again and shows the stamp if it had been hidden for the view.
    /// </summary>
    private void OnShowUIView(bool isShow)
    {
        if (this._stampNotInitialized) return;

        if (isShow)
        {
            if (this._stateController.stampState.enabled)
            {
                this._stampEnabled = false;
                if (this._animator != null)
                    this._animator.SetBool(animIsShowing, false);
            }
        }
        else
        {
            this.widgetSettings.canExecute = true;
            if (!this._stampEnabled)
            {
                this._stampEnabled = true;
                if (this._animator != null)
                    this._animator.SetBool(animIsShowing, true);
            }
        }
    }

    protected void OnActiveMainObjects(bool isActive)
    {
        if (_stampNotInitialized) return;
        
        // Order matters: the main scenario is told to turn off before the listed objects are
        // deactivated, and told to turn on only after they are reactivated. The ContainsKey check
        // avoids broadcasting when nothing listens.
        if (!isActive && Messenger.eventTable.ContainsKey("mg_uiEnableMainScenario"))
            Messenger.Broadcast<bool>("mg_uiEnableMainScenario", false);

        if (deactivateObjects != null)
            for (int i = 0; i < deactivateObjects.Length; i++)
            {
                if (deactivateObjects[i] != null)
                    deactivateObjects[i].SetActive(isActive);
            }

        if (isActive && Messenger.eventTable.ContainsKey("mg_uiEnableMainScenario"))
            Messenger.Broadcast<bool>("mg_uiEnableMainScenario", true);
    }

    /// <summary>
    /// Does the same restore as OnShowUIView(false), but also before initialization, because it has
    /// no _stampNotInitialized guard.
    /// </summary>
    private void OnAfterCloseUIView()
    {
        this.widgetSettings.canExecute = true;
        if (!this._stampEnabled)
        {
            this._stampEnabled = true;
            if (this._animator != null)
                this._animator.SetBool(animIsShowing, true);
        }
    }

#endregion

#region Overrides

    /// <summary>
    /// Returning true cancels the touch. A touch is accepted only when no view is open, widgets are
    /// unlocked, the stamp is not bouncing and sits in the shownStamp state, and the current
    /// language has apps to promote.
    /// </summary>
    protected override bool DoBreakTouch()
    {
        // Отменить операцию если в данный момент уже открыто окно CP, или если в данный момент все виджеты заблокированы. 
        bool result = this._appState.isShowUIView || this._appState.lockWidgets;

        // Обработка обратной связи через AnimatorController (если сейчас марка анимируется, то результат отрицательный, только в состояниях "пуста" или "вид")
        if (!result && this._animator != null)
            result = this._animator.GetBool(animIsBouncing) || !this._animator.GetCurrentAnimatorStateInfo(0).IsName("shownStamp");

        // Проверка по списику АПП, возможно более не требуется (осталась по старинке)
        if (!result && this._stateController.isEmptyAppListForCurrentLang) result = true;

        return result;
    }

    /// <summary>
    /// Chooses among three paths. When allwaysOpenDeveloperPage is set, the developer store page
    /// always opens behind the parental gate. For an unsupported language, the developer page opens
    /// with or without the gate. Otherwise the cross-promotion view opens, through the gate only
    /// when widgetSettings.parentalGate is set.
    /// </summary>
    protected override void DoTouch() 
    {
        // Checks again the conditions DoBreakTouch tests, plus canExecute, which stays false from
        // DoCreateCPView until the view reports that it has closed.
        if (!this.widgetSettings.canExecute || this._appState.isShowUIView || this._appState.lockWidgets)
            return;

        Analytics.CustomEvent(this._eventName, new Dictionary<string, object>
        {
            { "action", "touch" }
        });

        if (this.allwaysOpenDeveloperPage)
        {
            this._appState.parentalGateSvc.CreateUIView( (p) => 
            {
                Analytics.CustomEvent(this._eventName, new Dictionary<string, object>
                {
                    { "action", "openStore" }
                });
                Application.OpenURL(MgCommonUtils.GetAppsDevUri());
            });

            return;
        }

        MageAppUILang lang = this._appState.currentLang;

        if (!CPStateController.isLocalization(lang))
        {
            if (this.useParentalGateForNoneSupportLang)
            {
                this._appState.parentalGateSvc.CreateUIView( (p) =>
                {
                    Analytics.CustomEvent(this._eventName, new Dictionary<string, object>
                    {
                        { "action", "openStore" }
                    });
                    Application.OpenURL(MgCommonUtils.GetAppsDevUri());
                });
            }
            else
            {
                Analytics.CustomEvent(this._eventName, new Dictionary<string, object>
                {
                    { "action", "openStore" }
                });
                Application.OpenURL(MgCommonUtils.GetAppsDevUri());
            }

            return;
        }

        Messenger.Broadcast("mg_cpBeforeCreateUIView");
        if (this.broadcastDoTouchPMEvent)
            PlayMakerFSM.BroadcastEvent("MG_CP_OPEN_UIVIEW");

        if (this.widgetSettings.parentalGate)
        {
            // Pausing the animator freezes the stamp while the gate is up. Both gate callbacks
            // re-enable it. On cancel, mg_cpCancelCreateUIView pairs with the
            // mg_cpBeforeCreateUIView already sent.
            if (this._animator != null)
                this._animator.enabled = false;

            this._appState.parentalGateSvc.CreateUIView( (p) => 
            {
                // The view is created only if the animator still exists when the gate succeeds.
                if (this._animator != null)
                {
                    this._animator.enabled = true;
                    this.DoCreateCPView();
                }
            }, 
            (r) => 
            {
                if (this._animator != null)
                    this._animator.enabled = true;
                Messenger.Broadcast("mg_cpCancelCreateUIView");
            });
        }
        else
            this.DoCreateCPView();
    }

    /// <summary>
    /// Blocks further touches, hides the stamp if the stamp state is enabled, logs the open event,
    /// then starts the fade-out and the timed creation in RoutineAction.
    /// </summary>
    private void DoCreateCPView()
    {
        this.widgetSettings.canExecute = false;

        if (this._stateController.stampState.enabled)
        {
            this._stampEnabled = false;

            if (this._animator != null)
                this._animator.SetBool(animIsShowing, false);
        }

        Analytics.CustomEvent(this._eventName, new Dictionary<string, object>
        {
            { "action", "open" }
        });

        MgScreenFaderController.Run(MageAppFadingMode.OutContinued, this.fadingOutTime);

        this.StartCoroutine(RoutineAction());
    }

    private IEnumerator RoutineAction()
    {
        // The view is created only after the fade-out has finished. With fadingOutTime = 0.5 it is
        // broadcast at 0.6 s, and the fade-in starts at 0.7 s.
        yield return new WaitForSeconds(this.fadingOutTime + 0.1f);
        
        Messenger.Broadcast<GameObject>("mg_cpCreateUIView", this.parentUIView);

        yield return new WaitForSeconds(0.1f);

        MgScreenFaderController.Run(MageAppFadingMode.In, this.fadingInTime);
    }

    /// <summary>
    /// Places the movable parent at the chosen top corner of workCamera's view. Then it copies the
    /// shared enabled state into the animator and enables the animator.
    /// </summary>
    private void InitStamp()
    {
        this._stampNotInitialized = false;

        if (this.leftAnchor)
        {
            // Left anchor: x = cornerX + offset.x + half the stamp width. y = 2·cameraY − cornerY
            // − offset.y + half the stamp height. For example, with cameraY 0, cornerY 384,
            // offset.y 74 and height 100, y = −384 − 74 + 50 = −408. z = cameraZ + offset.z.
            this._visiblePosition = this.workCamera.ScreenToWorldPoint(new Vector3(0, Screen.height, 0));

            this._visiblePosition.x += this._currentOffset.x;
            this._visiblePosition.y += this._currentOffset.y - 2 * this.workCamera.transform.position.y;

            this._visiblePosition.z = this.workCamera.transform.position.z + this._currentOffset.z;

            // Учитываем размер Marka из префаба:
            this._visiblePosition.Set(this._visiblePosition.x + 0.5f * this.stamp.GetComponent<Renderer>().bounds.size.x, -this._visiblePosition.y + 0.5f * this.stamp.GetComponent<Renderer>().bounds.size.y, this._visiblePosition.z);
        }
        else
        {
            // Right anchor: the same as the left, but x subtracts offset.x and half the stamp
            // width from the right corner, so a positive offset.x moves the stamp inward from
            // either edge.
            this._visiblePosition = this.workCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));

            this._visiblePosition.x -= this._currentOffset.x;
            this._visiblePosition.y += this._currentOffset.y - 2 * this.workCamera.transform.position.y;

            this._visiblePosition.z = this.workCamera.transform.position.z + this._currentOffset.z;

            // Учитываем размер Marka из префаба:
            this._visiblePosition.Set(this._visiblePosition.x - 0.5f * this.stamp.GetComponent<Renderer>().bounds.size.x, -this._visiblePosition.y + 0.5f * this.stamp.GetComponent<Renderer>().bounds.size.y, this._visiblePosition.z);
        }
        
        this._trfMove.position = this._visiblePosition;

        this._stampEnabled = this._stateController.stampState.enabled;

        if (this._animator != null)
        {
            this._animator.SetBool(animIsDisable, !this._stampEnabled);
            this._animator.enabled = true;
        }
    }

    protected override void DoAwake()
    {
        base.DoAwake();

        // Event name for Analytics
        this._eventName = this.GetType().FullName;
        this._appState = AppState.instance;
        this._stateController = CPStateController.instance;
        this._stateController.ResetUIViewState();

        this._trfMove = this.transform.parent;
        // Parks the stamp far off screen until InitStamp, after waitFramesInInit, moves it to its
        // real position.
        this._trfMove.position = new Vector3(8192, -8192, 0);

        this._goIcon = this.gameObject.FindChild("icon");
        if (this._goIcon != null)
            this._goIconRenderer = this._goIcon.GetComponent<Renderer>();

        if (workCamera == null) this.workCamera = Camera.main;

        // The view parent falls back to the app's UI container only when forceUIContainer is set.
        // Otherwise it may stay null, and null is then broadcast with mg_cpCreateUIView.
        if (this.parentUIView == null && this.forceUIContainer) this.parentUIView = this._appState.uiContainer;

        if (this.stamp == null) this.stamp = this.gameObject.FindChild("stamp");

        // These listeners are registered before the disable check below, so DoDestroy can remove
        // them when cross-promotion is disabled.
        Messenger.AddListener("mg_cpStampUpdate", OnStampUpdate);
        Messenger.AddListener<bool>("mg_cpShowUIView", OnShowUIView);
        Messenger.AddListener("mg_cpAfterCloseUIView", OnAfterCloseUIView);
        Messenger.AddListener<CPStampAction, bool>("mg_cpStampAction", OnStampAction);
        Messenger.AddListener<bool>("mg_uiActiveMSObjects", OnActiveMainObjects);

        this._animator = this.gameObject.GetComponent<Animator>();
        if (AppSettings.instance.cp.disable)
        {
            Destroy(this.gameObject);
            return;
        }

        // Использовать работает AspectOthers, если Aspect не зарегистрирован: 
        MageAppAspectRatio ratio = MgCommonUtils.GetAspectRatio(this.workCamera);
        // Reading offset makes sure the AspectOthers fallback exists. Aspect ratios without their
        // own entry use it.
        if (!this.offset.ContainsKey(ratio)) ratio = MageAppAspectRatio.AspectOthers;
        this._currentOffset = this._offset[ratio];

        // InitStamp must run first, because it clears _stampNotInitialized and sets the animator
        // flags that DoUpdateIcon and the updater coroutine depend on.
        this.StartCoroutine(MgCoroutineHelper.WaitThenCallback(this.waitFramesInInit, () => { 
            this.InitStamp();
            this.DoUpdateIcon();
            this.StartCoroutine(BackgroundStampUpdater());
        }));
    }

    /// <summary>
    /// Each listener is removed only when its event name is still in the Messenger table.
    /// </summary>
    protected override void DoDestroy()
    {
        if (Messenger.eventTable.ContainsKey("mg_cpStampUpdate"))
            Messenger.RemoveListener("mg_cpStampUpdate", OnStampUpdate);
        if (Messenger.eventTable.ContainsKey("mg_cpShowUIView"))
            Messenger.RemoveListener<bool>("mg_cpShowUIView", OnShowUIView);
        if (Messenger.eventTable.ContainsKey("mg_cpAfterCloseUIView"))
            Messenger.RemoveListener("mg_cpAfterCloseUIView", OnAfterCloseUIView);
        if (Messenger.eventTable.ContainsKey("mg_cpStampAction"))
            Messenger.RemoveListener<CPStampAction, bool>("mg_cpStampAction", OnStampAction);
        if (Messenger.eventTable.ContainsKey("mg_uiActiveMSObjects"))
            Messenger.RemoveListener<bool>("mg_uiActiveMSObjects", OnActiveMainObjects);
    }

#endregion
}
