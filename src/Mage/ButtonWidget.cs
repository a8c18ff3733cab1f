/*
 * Turns the engine's tap on this object's collider into a click sound and DoTouch, unless
 * DoBreakTouch refuses it; subclasses change behaviour only through the Do hooks, because Awake
 * and OnDestroy just forward to DoAwake and DoDestroy.
 */
using System;
using UnityEngine;

/// <summary>
/// Base of the tappable widgets: the engine's tap message runs DoTouch unless DoBreakTouch refuses it.
/// </summary>
public class ButtonWidget : MonoBehaviour
{
    [Serializable]
    public class WidgetSettings
    {
        public bool parentalGate = true;
        public bool canExecute = true;
    }

    public WidgetSettings widgetSettings = new WidgetSettings();

    void Awake()
    {
        DoAwake();
    }

    void OnDestroy()
    {
        DoDestroy();
    }

    void OnMouseUpAsButton()
    {
        if (!DoBreakTouch())
        {
            // The sound plays only for an accepted tap, and before DoTouch runs.
            MgAudioHelper.Click();
            DoTouch();
        }
    }

    protected virtual void DoAwake()
    {
    }

    protected virtual void DoDestroy()
    {
    }

    /// <summary>
    /// Subclasses that override this replace both checks unless they call the base.
    /// </summary>
    protected virtual bool DoBreakTouch()
    {
        return AppState.instance.lockWidgets || !widgetSettings.canExecute;
    }

    protected virtual void DoTouch()
    {
    }
}
