/*
 * Tracks language switches and reports them through Unity Analytics, and only in multi-language
 * apps. On each language-change message it reports how long the previous language was active. If
 * the new language was left earlier, it also reports how long the user stayed away from it. It
 * then updates a total switch counter and per-language counters in PlayerPrefs. Start reports and
 * zeroes the counters saved by earlier sessions. All times come from Time.realtimeSinceStartup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class UA_LangSwitchesCounter : GlobalSingletonBehaviour<UA_LangSwitchesCounter>
{
    /// <summary>
    /// Starts at 0 each session and overwrites the stored total, so the stored value counts only
    /// this session's switches.
    /// </summary>
    int _switchesCounter;
    /// <summary>
    /// Realtime at which _timerLang became the active language.
    /// </summary>
    float _timer;
    MageAppUILang _timerLang;

    /// <summary>
    /// Realtime at which each language was left; an entry is removed once the user returns to that
    /// language.
    /// </summary>
    Dictionary<MageAppUILang, float> _returnTimers;

    const string _PLAYER_PREFS_KEY = "LangSwitches";

    /// <summary>
    /// Buckets by whole minutes, one minute wide below 5 and wider above. For example, 130 s gives
    /// floor 2, so "2-3 minutes"; 400 s gives 6, so "5-7 minutes"; 1200 s gives 20, so "20+
    /// minutes".
    /// </summary>
    string SecondsToMinutes(float seconds)
    {
        string returnValue = string.Empty;

        int minutes = Mathf.FloorToInt(seconds / 60f);
        if (minutes <= 4)
        {
            returnValue = minutes.ToString() + "-" + (minutes + 1).ToString() + " minutes";
        }
        else if (minutes <= 6)
        {
            returnValue = "5-7 minutes";
        }
        else if (minutes <= 9)
        {
            returnValue = "7-10 minutes";
        }
        else if (minutes <= 14)
        {
            returnValue = "10-15 minutes";
        }
        else if (minutes <= 19)
        {
            returnValue = "15-20 minutes";
        }
        else
        {
            returnValue = "20+ minutes";
        }
        return returnValue;
    }

    void SendEvent(string eventSuffix, MageAppUILang lang, float seconds)
    {
        SendEvent(eventSuffix, lang, SecondsToMinutes(seconds));
    }

    void SendEvent(string eventSuffix, MageAppUILang lang, string eventValue)
    {
        if (string.IsNullOrEmpty(eventValue))
        {
            return;
        }

        // Languages are split into two event groups, from ko on and before it.
        var langPrefix = lang >= MageAppUILang.ko ? "ko+" : "en-zh";
        // For example, suffix "activeLangTimer" with ko gives "rennovia.cp.activeLangTimer.ko+",
        // and the payload maps "ko" to the bucket or count.
        var eventName = "rennovia.cp." + eventSuffix + "." + langPrefix;

        Analytics.CustomEvent(eventName, new Dictionary<string, object> {
            { lang.ToString(), eventValue }
        });
    }

    void SendLangTimerEvent(MageAppUILang lang, float seconds)
    {
        SendEvent("activeLangTimer", lang, seconds);
    }

    void SendLangReturnTimerEvent(MageAppUILang lang, float seconds)
    {
        SendEvent("returnToLangTimer", lang, seconds);
    }

    /// <summary>
    /// The return check runs before the language just left is stored. For example, if ru was left
    /// at 100 s and is reentered at 400 s, "returnToLangTimer" is sent for ru with 300 s, giving
    /// "5-7 minutes", and the ru entry is dropped.
    /// </summary>
    void OnLangChangedMsg()
    {
        if (_returnTimers.ContainsKey(GlobalSingletonBehaviour<AppState>.instance.currentLang))
        {
            // Sending return event
            SendLangReturnTimerEvent(GlobalSingletonBehaviour<AppState>.instance.currentLang, Time.realtimeSinceStartup - _returnTimers[GlobalSingletonBehaviour<AppState>.instance.currentLang]);
            // clearing timer
            _returnTimers.Remove(GlobalSingletonBehaviour<AppState>.instance.currentLang);
        }

        if (!_returnTimers.ContainsKey(_timerLang))
        {
            // Re-leaving a language overwrites its earlier leave time, so the next return is
            // measured from the latest leave.
            _returnTimers.Add(_timerLang, Time.realtimeSinceStartup);
        }
        else
        {
            _returnTimers[_timerLang] = Time.realtimeSinceStartup;
        }

        // Sending timer event for previous lang
        SendLangTimerEvent(_timerLang, Time.realtimeSinceStartup - _timer);

        // Setting timer for the lang we switched to
        _timer = Time.realtimeSinceStartup;
        _timerLang = GlobalSingletonBehaviour<AppState>.instance.currentLang;

        ++_switchesCounter;
        PlayerPrefs.SetInt(_PLAYER_PREFS_KEY, _switchesCounter);

        // Saving number of lang switches, for each lang
        var langKey = "LangSwitches_" + GlobalSingletonBehaviour<AppState>.instance.currentLangStr;
        // Accumulates across sessions until Start reports and zeroes it.
        PlayerPrefs.SetInt(langKey, PlayerPrefs.GetInt(langKey, 0) + 1);

        PlayerPrefs.Save();
    }

    protected override void DoAwake()
    {
        // Returning here leaves _returnTimers null and registers no listener, so OnLangChangedMsg
        // never runs.
        if (!AppSettings.instance.ui.isMultiLang)
        {
            return;
        }

        _returnTimers = new Dictionary<MageAppUILang, float>();
        _timer = Time.realtimeSinceStartup;
        _timerLang = GlobalSingletonBehaviour<AppState>.instance.currentLang;

        Messenger.AddListener(SendLangChangedEvent.langChangedMsg, OnLangChangedMsg);
    }

    void Start()
    {
        // AppState.instance.IsParentalGateActive is toggled in DoAwake before singleton Awake, 
        // that's why it always returns false. We handle it by not relying on AppSTate
        if (!AppSettings.instance.ui.isMultiLang)
        {
            return;
        }

        // -1 means the key was never written; a stored 0 from an earlier reset is still sent as
        // "0".
        var switchesCount = PlayerPrefs.GetInt(_PLAYER_PREFS_KEY, -1);
        if (switchesCount != -1)
        {
            Analytics.CustomEvent("rennovia.cp.langSwitches", new Dictionary<string, object> {
                { "switches", switchesCount.ToString() }
            });

            // Resetting switches counter
            PlayerPrefs.SetInt(_PLAYER_PREFS_KEY, 0);
        }

        // item.Key - language, item.Value, whether it's supported or not
        foreach (var item in AppSettings.instance.ui.supportedLang)
        {
            // Only supported languages are read, and only non-zero counts are sent and then
            // zeroed.
            if (item.Value)
            {
                var langKey = "LangSwitches_" + item.Key.ToString();
                var switchesForLang = PlayerPrefs.GetInt(langKey, 0);

                if (switchesForLang != 0)
                {
                    SendEvent("activeLangCount", item.Key, switchesForLang.ToString());
                    PlayerPrefs.SetInt(langKey, 0);
                }
            }
        }

        PlayerPrefs.Save();
    }

    protected override void DoDestroy()
    {
        // The early return applies only when settings exist and are single-language; if
        // AppSettings.instance is null, removal is still attempted.
        if (AppSettings.instance != null && !AppSettings.instance.ui.isMultiLang)
        {
            return;
        }

        // SendLangChangedEvent can be inited too late (after MageCrossMenu) and not initialized on global lang change quit
        if (Messenger.eventTable.ContainsKey(SendLangChangedEvent.langChangedMsg))
        {
            Messenger.RemoveListener(SendLangChangedEvent.langChangedMsg, OnLangChangedMsg);
        }
    }
}
