using UnityEngine;

namespace RENNOVIA.Services.CrossPromotion
{
public static class StringUtility
{
private static string _prefabBundlePrefix { get { return CrossConstants.defaultPrefabBundleName + "-"; } }

public static string GetShortBundle(string fullBundleName)
{
	if (string.IsNullOrEmpty (fullBundleName)) 
	{
	    return string.Empty;
	}

	// The start index is just past the prefix, or 0 if the prefix is absent.
	var indexAfterPrefix = IndexAfterWord(fullBundleName, _prefabBundlePrefix);
	var firstLetter = (indexAfterPrefix != -1) ? indexAfterPrefix : 0;

	// replacing icon from the end of name, if found
	var iconIndex = fullBundleName.IndexOf(CrossConstants.defaultIcoBundleName, System.StringComparison.OrdinalIgnoreCase) - 1;
	if (iconIndex <= -1) // if icon if not found, replace banner
	    iconIndex = fullBundleName.IndexOf(CrossConstants.defaultBannerBundleName, System.StringComparison.OrdinalIgnoreCase) - 1;
	var lastLetter = (iconIndex > -1) ? iconIndex : fullBundleName.Length;

	// Unlike ShortBundleName, this stops before the icon or banner word instead of keeping it.
	return fullBundleName.Substring(firstLetter, lastLetter - firstLetter);
}

public static string GetBundleLoaderName(string bundleName)
{
	// The language ends the name, so an app's bundles of two languages get a loader each.
	return "azure_bundle_downloader_" + ShortBundleName(bundleName) + "-" + GetLangFromBundleName(bundleName + ".unity3d");
}

public static string GetIconObjName(string appTag, MageAppUILang lang) 
{
	return GetPrefabObjName(appTag, lang, CrossConstants.defaultIcoBundleName);
}

public static string GetBannerObjName(string appTag, MageAppUILang lang)
{
	return GetPrefabObjName(appTag, lang, CrossConstants.defaultBannerBundleName);

}

public static MageAppUILang GetLangFromBundleName(string bundleName)
{
	if (string.IsNullOrEmpty(bundleName))
	{
		return MageAppUILang.none;
	}

	// Token example: rennovia-cross-banner-ru.unity3d
	// at first, we remove .unity3d, cause in absolute bundle url (with build version) there is bundle
	// version in it - .unity3d.10
	int dotIndex = bundleName.IndexOf(".unity3d", System.StringComparison.OrdinalIgnoreCase);
	if (dotIndex == -1)
	{
		return MageAppUILang.none;
	}

	// Uses the last dash before ".unity3d", so a dash in the version or query after it is passed over.
	int dashIndex = bundleName.LastIndexOf("-", dotIndex, System.StringComparison.OrdinalIgnoreCase);
	if (dashIndex == -1)
	{
		return MageAppUILang.none;
	}

	string langToken = bundleName.Substring(dashIndex + 1, dotIndex - dashIndex - 1);

	try
	{
		return langToken.ConvertToEnum<MageAppUILang>();
	}
	catch
	{
		return MageAppUILang.none;
	}
}

private static int IndexAfterWord(string sentence, string word)
{
	if (string.IsNullOrEmpty(sentence) || string.IsNullOrEmpty(word)) 
	{
	    return -1;
	}

	var firstLetterPos = sentence.IndexOf(word, System.StringComparison.OrdinalIgnoreCase);
	
	if (firstLetterPos == -1)
	{
	    return -1;
	}

	return firstLetterPos + word.Length;
}

private static string ShortBundleName(string fullBundleName) 
{
	if (string.IsNullOrEmpty(fullBundleName)) 
	{
	    return string.Empty;
	}

	var indexAfterPrefix = IndexAfterWord(fullBundleName, _prefabBundlePrefix);
	var firstLetter = (indexAfterPrefix != -1) ? indexAfterPrefix : 0;

	var indexAfterType = IndexAfterWord(fullBundleName, CrossConstants.defaultIcoBundleName);
	if (indexAfterType == -1)
	    indexAfterType = IndexAfterWord(fullBundleName, CrossConstants.defaultBannerBundleName);
	// The end index is just past the icon or banner word, so that word stays in the result.
	var lastLetter = (indexAfterType != -1) ? indexAfterType : fullBundleName.Length;
	
	return fullBundleName.Substring(firstLetter, lastLetter - firstLetter);
}

static string GetPrefabObjName(string appTag, MageAppUILang lang, string bundleType)
{
	// Gives names like tag-type-lang.
	return string.Format("{0}-{1}-{2}", appTag, bundleType, lang.ToString());
}
}
}
