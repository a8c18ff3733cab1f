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
    /// Return codes: 0 is OK, 1 is no iconHot, 2 is no textHot, -10 is no active banner, -1 is the
    /// icon failed, -2 is the title is empty, and -4 is the screenshot failed. Later failures
    /// overwrite earlier codes, so only the last one is reported.
    /// </summary>
    public int UpdateAppInfo() {

        this._cpState = CPStateController.instance;

        GameObject hotIconApp = this.gameObject.FindChild("iconHot");
        if (hotIconApp == null) return 1;
        GameObject hotTextApp = this.gameObject.FindChild("textHot");
        if (hotTextApp == null) return 2;
        GameObject descTextApp = this.gameObject.FindChild("textDescript");

        hotIconApp.SetActive(true);
        if (hotIconApp.transform.parent)
            hotIconApp.transform.parent.gameObject.SetActive(true);

        
        CP31AppDataHolder _holder = this._cpState.appDataHolder;

        CP31AppInfo _item = _holder.ActiveBanner;
        if (_item == null) return -10;

        int _return = 0;
            this.uriInStore = _item.uriInStore;
            this.shortBundleId = _item.shortBundleId;

            // Загружаем иконку в ресурсы SmartLoadImage
            Texture2D _texture = this._cpState.SmartLoadImage(_item.bannerIcon);
            hotIconApp.GetComponent<Renderer>().material.mainTexture = _texture;
            // A failed icon hides its parent container, or the icon itself when there is no
            // parent, so no black square is shown.
            if (_texture == Texture2D.blackTexture)
            {
                Transform _trf = hotIconApp.transform.parent;
                if (_trf)
                    _trf.gameObject.SetActive(false);
                else
                    hotIconApp.SetActive(false);
                _return = -1; 
            }

            // Если есть текст для выбранного языка
            if (_item.langInfo != null && _item.langInfo.bannerText != null)
            {
                // -- Update Text:
                TextMesh _mtext = hotTextApp.GetComponent<TextMesh>();
                if (_mtext)
                {
                    _mtext.text = _item.langInfo.bannerText.h1;
                    hotTextApp.transform.localPosition = _item.langInfo.bannerText.h1Position;
                    if (String.IsNullOrEmpty(_mtext.text)) _return = -2;
                }
                if (descTextApp)
                {
                    _mtext = descTextApp.GetComponent<TextMesh>();
                    if (_mtext)
                    {
                        _mtext.text = _item.langInfo.bannerText.h2;
                        descTextApp.transform.localPosition = _item.langInfo.bannerText.h2Position;
                    }
                }

                // -- Update Screenshot:
                GameObject gos = this.gameObject.FindChild("screenshot");
                if (gos)
                {
                    _texture = this._cpState.SmartLoadImage(_item.screenshot);

                    if (_texture != Texture2D.blackTexture)
                    {
                        gos.SetActive(true);
                        gos.GetComponent<Renderer>().material.mainTexture = _texture;
                    }
                    else
                    {
                        gos.SetActive(false);
                        _return = -4;
                    }
                }
            }

        return _return;
    }
    
    protected override void DoAwake()
    {
        if (this._cpState == null)
            this._cpState = CPStateController.instance;

        // The parent check applies only to paid apps. Other app types always open the store
        // directly.
        if (AppSettings.instance.appInfo.activeAppType != MageAppType.paid)
            this.widgetSettings.parentalGate = false;
    }

    protected override bool DoBreakTouch()
    {
        // Отменить операцию если в данный момент уже закрывается окно CP. 
        bool _result = base.DoBreakTouch();
        // Taps are ignored while the promotion view is closing, so the store does not open during
        // the close.
        if (!_result)
            _result = this._cpState.isClosingUIView;

        return _result;
    }

    protected override void DoTouch() 
    {
        // touchHot is logged on every tap. openHot is logged only when the store actually opens,
        // after the parent check if one applies.
        Analytics.CustomEvent(this._cpState.cpUIViewTypeName, new Dictionary<string, object>
        {
            { "action", "touchHot" },
            { "bundleId", this.shortBundleId }
        });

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
