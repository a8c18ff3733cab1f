/*
 * Serializable groups of settings for cross-promotion, content download, app identity and UI
 * language, held by one asset. Every read of instance calls Resources.Load again, and
 * Resources.Load returns null when no AppSettings asset exists under Resources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The app's settings, loaded from the AppSettings asset in Resources.
/// </summary>
public class AppSettings : ScriptableObject
{
    [Serializable]
    public class CPSettings
    {
        public bool disable = false;
        public bool testMode = false;
        public bool resetActiveUpdate = false;
        public int denyRunUpdateFromLevel = -1;
        public float waitBeforeCompleteImagesLoading = 0f;
        /// <summary>
        /// Unity's serializer does not store Dictionary fields, so uriPrefabs and supportedLang
        /// start empty unless code fills them.
        /// </summary>
        public Dictionary<MageAppUILang, string> uriPrefabs = new Dictionary<MageAppUILang, string>();
        public MageAppUIViewMode uiViewMode = MageAppUIViewMode.CPView;
    }

    [Serializable]
    public class DLCSettings
    {
        public string suffixContentUri = string.Empty;
    }

    [Serializable]
    public class AppInformation
    {
        public string shortBundleId = string.Empty;
        public MageAppType activeAppType = MageAppType.free;

        public string activeAppTypeStr
        {
            get { return activeAppType.ToString(); }
        }

        /// <summary>
        /// The parameter hides the field of the same name, so this. is what selects the field; the
        /// comparison is exact and case-sensitive.
        /// </summary>
        public bool IsCurrentAppProduct(string shortBundleId)
        {
            return this.shortBundleId == shortBundleId;
        }
    }

    [Serializable]
    public class UISettings
    {
        public bool isMultiLang = false;
        public Dictionary<MageAppUILang, bool> supportedLang = new Dictionary<MageAppUILang, bool>();
        public MageAppUILang defaultLang = MageAppUILang.en;
    }

    public CPSettings cp = new CPSettings();
    public DLCSettings dlc = new DLCSettings();
    public AppInformation appInfo = new AppInformation();
    public UISettings ui = new UISettings();

    public static AppSettings instance
    {
        // Nothing is cached, so callers that read several settings call Resources.Load once per
        // access.
        get { return Resources.Load<AppSettings>("AppSettings"); }
    }
}
