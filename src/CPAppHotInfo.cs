/*
 * Fills a cross-promotion "hot app" panel from the active banner of the shared CPStateController
 * and opens that app's store link when the panel is touched. UpdateAppInfo must run before a
 * touch, because it copies the banner's uriInStore and shortBundleId into the fields that DoTouch
 * reports to analytics and opens. It finds the child objects by name and loads the icon and
 * screenshot through SmartLoadImage, which reports failure as Texture2D.blackTexture. Its integer
 * result encodes which part failed. DoAwake turns off the parental gate for every app type except
 * paid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using FullInspector;

/// <summary>
/// CPApp controller used to control Hot app information (with big Icon and description).
/// </summary>

[DisallowMultipleComponent]
public class CPAppHotInfo : ButtonWidget
{
    [InspectorHeader("Параметры Cross Promo:")]
    [InspectorMargin(16)]
    [InspectorCategory("Action")]
    public string shortBundleId;

    [InspectorCategory("Action")]
    public string uriInStore;

    private CPStateController _cpState;

    public string GetUri()
    {
        return this.uriInStore;
    }
    
    /// <summary>
    /// Returns 0 when everything loaded. It returns 1 or 2 if the icon or title child is missing,
    /// and -10 if there is no active banner. Load failures set -1 (icon), -2 (empty title) or -4
    /// (screenshot). These three are checked in that order and each one overwrites the last, so an
    /// icon failure followed by a screenshot failure returns -4.
    /// </summary>
    public int UpdateAppInfo() {

        // Taken again on every call instead of relying on DoAwake, so this method also works
        // before Awake has run.
        this._cpState = CPStateController.instance;

        GameObject hotIconApp = this.gameObject.FindChild("iconHot");
        if (hotIconApp == null) return 1;
        GameObject hotTextApp = this.gameObject.FindChild("textHot");
        if (hotTextApp == null) return 2;
        // The description child is optional: a missing one is skipped below instead of causing a
        // return code.
        GameObject descTextApp = this.gameObject.FindChild("textDescript");

        hotIconApp.SetActive(true);
        // The parent is activated together with the icon, because an icon that failed to load on
        // an earlier call had its parent hidden.
        if (hotIconApp.transform.parent)
            hotIconApp.transform.parent.gameObject.SetActive(true);

        
        CP31AppDataHolder holder = this._cpState.appDataHolder;

        CP31AppInfo item = holder.ActiveBanner;
        if (item == null) return -10;

        int returnCode = 0;
            // Copied before any texture is loaded, so GetUri and the analytics in DoTouch point at
            // this banner even when its images fail.
            this.uriInStore = item.uriInStore;
            this.shortBundleId = item.shortBundleId;

            // Загружаем иконку в ресурсы SmartLoadImage
            Texture2D texture = this._cpState.SmartLoadImage(item.bannerIcon);
            hotIconApp.GetComponent<Renderer>().material.mainTexture = texture;
            // When the icon fails, the parent container is hidden if there is one, otherwise only
            // the icon object is hidden.
            if (texture == Texture2D.blackTexture)
            {
                Transform trf = hotIconApp.transform.parent;
                if (trf)
                    trf.gameObject.SetActive(false);
                else
                    hotIconApp.SetActive(false);
                returnCode = -1; 
            }

            // Если есть текст для выбранного языка
            if (item.langInfo != null && item.langInfo.bannerText != null)
            {
                // -- Update Text:
                TextMesh textMesh = hotTextApp.GetComponent<TextMesh>();
                if (textMesh)
                {
                    textMesh.text = item.langInfo.bannerText.h1;
                    hotTextApp.transform.localPosition = item.langInfo.bannerText.h1Position;
                    if (String.IsNullOrEmpty(textMesh.text)) returnCode = -2;
                }
                if (descTextApp)
                {
                    textMesh = descTextApp.GetComponent<TextMesh>();
                    if (textMesh)
                    {
                        textMesh.text = item.langInfo.bannerText.h2;
                        descTextApp.transform.localPosition = item.langInfo.bannerText.h2Position;
                    }
                }

                // -- Update Screenshot:
                GameObject screenshot = this.gameObject.FindChild("screenshot");
                if (screenshot)
                {
                    texture = this._cpState.SmartLoadImage(item.screenshot);

                    // The screenshot is shown only when it loaded. A failure hides it so a stale
                    // image from an earlier banner cannot stay visible.
                    if (texture != Texture2D.blackTexture)
                    {
                        screenshot.SetActive(true);
                        screenshot.GetComponent<Renderer>().material.mainTexture = texture;
                    }
                    else
                    {
                        screenshot.SetActive(false);
                        returnCode = -4;
                    }
                }
            }

        return returnCode;
    }
    
    protected override void DoAwake()
    {
        if (this._cpState == null)
            this._cpState = CPStateController.instance;

        // Only paid apps keep the inspector's parental gate setting. For any other app type the
        // gate is always turned off.
        if (AppSettings.instance.appInfo.activeAppType != MageAppType.paid)
            this.widgetSettings.parentalGate = false;
    }

    protected override bool DoBreakTouch()
    {
        // Отменить операцию если в данный момент уже закрывается окно CP. 
        bool result = base.DoBreakTouch();
        // Also cancels the touch while the cross-promotion view is closing, which prevents opening
        // the store during that transition.
        if (!result)
            result = this._cpState.isClosingUIView;

        return result;
    }

    protected override void DoTouch() 
    {
        Analytics.CustomEvent(this._cpState.cpUIViewTypeName, new Dictionary<string, object>
        {
            { "action", "touchHot" },
            { "bundleId", this.shortBundleId }
        });

        // With the gate on, the "openHot" event and the URL open happen only in the gate's success
        // callback. Without the gate they happen immediately. "touchHot" is logged either way.
        if (this.widgetSettings.parentalGate)
            AppState.instance.parentalGateSvc.CreateUIView(
                (e) =>
                {
                    Analytics.CustomEvent(this._cpState.cpUIViewTypeName, new Dictionary<string, object>
                    {
                        { "action", "openHot" },
                        { "bundleId", this.shortBundleId }
                    });
                    Application.OpenURL(GetUri());
                }
            );
        else
        {
            Analytics.CustomEvent(this._cpState.cpUIViewTypeName, new Dictionary<string, object>
            {
                { "action", "openHot" },
                { "bundleId", this.shortBundleId }
            });
            Application.OpenURL(GetUri());
        }
    }
}
