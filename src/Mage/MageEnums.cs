/*
 * Enums and a small state struct shared by the app's UI, store, aspect and cross-promotion code.
 */
using System;

public enum MageAppUILang
{
    /// <summary>
    /// none is the unset value that AppState.currentLang replaces with the default language.
    /// </summary>
    none = 0,
    en = 1,
    ru = 2,
    de = 3,
    zh = 9,
    ko = 10,
}

public enum MageAppType
{
    none,
    free,
    freemium,
    paid
}

public enum MageAppStore
{
    std,
    apple,
    google
}

/// <summary>
/// Marked Flags, so isShowUIView treats any nonzero combination as a shown view.
/// </summary>
[Flags]
public enum MageAppUIViewMode
{
    None = 0,
    CPView = 1
}

public enum MageAppAspectRatio
{
    AspectOthers,
    Aspect4by3,
    Aspect3by2,
    Aspect16by10,
    Aspect16by9
}

public enum CPStampAction
{
    Enabled,
    Show,
    RemoteUpdateData
}

[Serializable]
public struct CPStampState
{
    public bool enabled;
    public bool show;
}

namespace Mage.Effects
{
    public enum MageAppFadingMode
    {
        In,
        OutContinued
    }
}
