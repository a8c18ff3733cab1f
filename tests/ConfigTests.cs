/*
 * Tests for the CP31 config classes. Some send an object through ToJSON, to text and back with
 * FromJSON, and compare the fields. Others parse hand-written JSON to check edge cases: legacy app
 * type names, an empty language sequence, app entries that are not objects, and writing two apps
 * with the same id into one parent.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ConfigTests : TestHost
{
    [Fact]
    public void ConfigRoundTripsThroughJson()
    {
        CP31TextInfo hot = new CP31TextInfo { h1 = "PLAY", h1Position = new Vector3(0f, 1.5f, 0f), h2 = "Free game", h2Position = new Vector3(2f, -1.5f, 3f) };
        // Reparse turns the JSON into text and parses it again, so the round trip covers string
        // output and parsing, not just the in-memory tree. A parsedCode of 1 marks a successful
        // parse.
        CP31LangAppInfo lang = CP31LangAppInfo.FromJSON(Reparse(new CP31LangAppInfo { iconLabel = "App A", bannerText = hot, appText = new CP31TextInfo { h1 = "App A", h2 = "Free" } }.ToJSON()));
        Assert.Equal(1, lang.parsedCode);
        Assert.Equal("App A", lang.iconLabel);
        Assert.Equal(("PLAY", new Vector3(0f, 1.5f, 0f), "Free game", new Vector3(2f, -1.5f, 3f)), (lang.bannerText.h1, lang.bannerText.h1Position, lang.bannerText.h2, lang.bannerText.h2Position));
        Assert.Equal(("App A", "Free"), (lang.appText.h1, lang.appText.h2));

        CP31CfgInfo cfg = CP31CfgInfo.FromJSON(Reparse(new CP31CfgInfo
        {
            sequence = new List<string> { "appB", "appA" },
            apps = new List<CP31AppInfo>
            {
                new CP31AppInfo { shortBundleId = "appA", appId = "com.a", appType = MageAppType.paid },
                new CP31AppInfo { shortBundleId = "appB", appId = "com.b", appType = MageAppType.none }
            }
        }.ToJSON()));
        Assert.Equal(1, cfg.parsedCode);
        Assert.Equal(new[] { "appB", "appA" }, cfg.sequence);
        Assert.Equal(new[] { ("appA", "com.a", MageAppType.paid), ("appB", "com.b", MageAppType.none) }, cfg.apps.Select(a => (a.shortBundleId, a.appId, a.appType)));

        CP31LangCfgInfo seq = CP31LangCfgInfo.FromJSON(Reparse(new CP31LangCfgInfo { useDefaultLang = false, useDefaultSeq = false, sequence = new List<string> { "appC", "appA" } }.ToJSON()));
        Assert.Equal((false, false), (seq.useDefaultLang, seq.useDefaultSeq));
        Assert.Equal(new[] { "appC", "appA" }, seq.sequence);
    }

    [Fact]
    public void AppInfoToJsonIntoParentReplacesEntryOfSameId()
    {
        JSONObject parent = JSONObject.obj;
        new CP31AppInfo { shortBundleId = "appA", appId = "com.old" }.ToJSON(parent);
        // A second ToJSON with the same shortBundleId writes over the first entry, so the parent
        // keeps one key holding the newer values.
        new CP31AppInfo { shortBundleId = "appA", appId = "com.new", appType = MageAppType.freemium }.ToJSON(parent);

        parent = Reparse(parent);
        Assert.Equal(new[] { "appA" }, parent.keys);
        CP31AppInfo app = CP31AppInfo.FromJSON("appA", parent["appA"]);
        Assert.Equal(("com.new", MageAppType.freemium), (app.appId, app.appType));
    }

    [Fact]
    public void AppTypeLegacyNamesMapIgnoringCase()
    {
        // Legacy names are matched regardless of case: "Single" gives freemium, "LITE" gives free
        // and "full" gives paid.
        Assert.Equal(MageAppType.freemium, Type("Single"));
        Assert.Equal(MageAppType.free, Type("LITE"));
        Assert.Equal(MageAppType.paid, Type("full"));
    }

    [Fact]
    public void EmptyLanguageSequenceFallsBackToDefaultOne()
    {
        // defSeq is false but the sequence is empty, so parsing switches useDefaultSeq back to
        // true.
        CP31LangCfgInfo info = CP31LangCfgInfo.FromJSON(new JSONObject("{\"defSeq\": false, \"seq\": []}"));

        Assert.True(info.useDefaultSeq);
        Assert.Empty(info.sequence);
    }

    [Fact]
    public void CfgInfoSkipsAppEntriesThatAreNotObjects()
    {
        // The "bad" entry is a string, not an object, so it is skipped and only appA is kept.
        CP31CfgInfo cfg = CP31CfgInfo.FromJSON(new JSONObject("{\"seq\": [\"appA\"], \"apps\": {\"appA\": {\"appId\": \"com.a\"}, \"bad\": \"x\"}}"));

        Assert.Equal(new[] { "appA" }, cfg.apps.Select(a => a.shortBundleId));
    }

    /// <summary>
    /// Builds an app entry holding nothing but "appTp" and returns the type parsed from it.
    /// </summary>
    static MageAppType Type(string appTp)
    {
        return CP31AppInfo.FromJSON("appA", new JSONObject("{\"appTp\": \"" + appTp + "\"}")).appType;
    }

    static JSONObject Reparse(JSONObject json)
    {
        return new JSONObject(json.ToString());
    }
}
