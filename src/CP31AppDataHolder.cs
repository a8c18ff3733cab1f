/*
 * Parses a JSON config of apps and per-language sections into an ordered app list for the current
 * UI language, a short list of stamp bundle ids, and the ids and image names to download.
 * ParseJSON resets state, reads BundleId and runs ParseRawJson, which caches cfgInfo and fills
 * _apps and _stampBundles; on success PrepareAppInfoToLoadList fills LoadingShortBundleIds. The
 * Apps and StampBundles getters rerun ParseRawJson whenever AppState's language differs from the
 * one last parsed, and both pad an empty list with a placeholder so index 0 is always readable.
 * SafeParseNewJSON tries up to three update sources in turn.
 */
using System.Text;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class CP31AppDataHolder
{
	/// <summary>
	/// ParseRawJson uses a language's own sequence only when it has at least this many entries; a
	/// shorter one falls back to the cfgInfo sequence.
	/// </summary>
	private const int MIN_SEQ    = 2;
	/// <summary>
	/// Caps the stamp list: at most the first four entries of _apps become stamps.
	/// </summary>
	private const int MAX_APP_TO_STAMP = 4;
	private const string SEC_APPS        = "apps";
	private const string SEC_CFG_INFO    = "cfgInfo";
	private const string SEC_LANG_CFG_INFO = "langCfgInfo";
	
	/// <summary>
	/// Assigned when the JSON has no BundleId field; CPAppInfoLoader compares BundleIds to decide
	/// whether a downloaded config is new.
	/// </summary>
	public const string unknownBundleId = "1.31.0.0";
	/// <summary>
	/// Used only as the initial dictionary capacity in CPAppImagesLoader.Run, not as a limit.
	/// </summary>
	public const int capacityAppItem = 42;

	private string _bundleId = string.Empty;
	private JSONObject _jsonData;
	/// <summary>
	/// Language the lists were last built for; ClearAppData sets it to none so the next getter
	/// access forces a reparse.
	/// </summary>
	private MageAppUILang  _currentLang;
	private CP31CfgInfo _cfgInfo;
	private List<string> _seqBundleId;


	private List<string> _stampBundles;
	private int _countRandomStamp = 1;
	/// <summary>
	/// Index into _stampBundles; 0 is the first stamp and the value SetNextStampIdx returns to.
	/// </summary>
	private int _currentStampIdx;


	private List<CP31AppInfo> _apps;

	public CP31AppDataHolder() {}
	/// <summary>
	/// The parse result is not reported; on failure the holder keeps whatever ParseJSON left
	/// behind.
	/// </summary>
	public CP31AppDataHolder(string uri, bool fromResources)
	{
		ParseJSON(uri, fromResources);
	}
	
	public static CP31AppDataHolder CreateInstance(string jsonData)
	{
		CP31AppDataHolder newItem = new CP31AppDataHolder();
		if(newItem.ParseJSON(jsonData))
			return newItem;
		
		// Callers get null instead of a half-filled holder when parsing fails.
		return null;			
	}
	
	public string BundleId
	{
		get { return _bundleId; }
	}
	// stamp
	public List<string> StampBundles
	{
		get 
		{
			// The reparse result is ignored here; the padding below still applies.
			if(_currentLang != AppState.instance.currentLang)
				ParseRawJson();

			if(_stampBundles == null)
				_stampBundles = new List<string>();
			
			// An empty string keeps ActiveStampBundle's index 0 valid, and the stamp feature is
			// switched off through the broadcast.
			if(_stampBundles.Count < 1)
			{
				_stampBundles.Add(string.Empty);
				DisableStamp();
			}
			
			return _stampBundles; 
		}
	}
	/// <summary>
	/// Alternates between stamp 0 and a random other stamp: from 0 with, say, 4 stamps it picks
	/// Random.Range(1,4), so 1 to 3 (the upper bound is exclusive for ints); the next call goes
	/// back to 0. With one stamp or none it stays at 0; reset forces 0. It reads _stampBundles
	/// directly, so no reparse happens here.
	/// </summary>
	public void SetNextStampIdx(bool reset = false){
		if(reset){
			_currentStampIdx = 0;
			return;
		}
		if(_currentStampIdx == 0 && _stampBundles != null)// random - вывод случайного стампа за запуск. каждый раз следующий случайный по списку активных приложений
		{
			_countRandomStamp = _stampBundles.Count;
			if(_countRandomStamp > 1)
				_currentStampIdx = Random.Range(1,_countRandomStamp);
		}else{
			_currentStampIdx = 0;
		}
	}
	public string ActiveStampBundle
	{
		get 
		{
			List<string> stamps = StampBundles;
			
			// Clamps an index left over from a longer list, e.g. index 3 after a reparse that
			// produced 1 stamp becomes 0.
			if(_currentStampIdx >= stamps.Count)
				_currentStampIdx = 0;	
			
			return stamps[_currentStampIdx]; 
		}
	}

	// list apps
	public CP31AppInfo ActiveBanner
	{
		// Safe to index because Apps always holds at least one entry, a blank CP31AppInfo when
		// nothing was parsed.
		get { return Apps[0]; }
	}

	public List<CP31AppInfo> Apps
	{
		get 
		{
			if(_currentLang != AppState.instance.currentLang)
			{
				// On a failed reparse the stamp is disabled and whatever _apps already held is
				// returned.
				if(!ParseRawJson())
					DisableStamp();
			}
			
			if(_apps == null)
				_apps = new List<CP31AppInfo>();
			
			if(_apps.Count < 1)
				_apps.Add(new CP31AppInfo());
			
			return _apps;
		}
	}

	/// <summary>
	/// Resolves the language in steps: none becomes the current language, an unsupported one
	/// becomes the default, and a missing section or missing langCfgInfo falls back to the default
	/// once; if that also fails the result is an empty list. The returned list is always a new
	/// copy.
	/// </summary>
	public List<string> GetSequenceApp(MageAppUILang lang)
	{
		if(lang == MageAppUILang.none)
			lang = AppState.instance.currentLang;

		MageAppUILang defLang = AppSettings.instance.ui.defaultLang;
		var supportedLang = AppSettings.instance.ui.supportedLang;
		bool isSupported = supportedLang.SafeGet(lang, false);
		if(!isSupported)
			lang = AppSettings.instance.ui.defaultLang;


		JSONObject secLang = _jsonData.GetField(System.Enum.GetName(lang.GetType(), lang));
		if(secLang == null)
		{
			if(lang != defLang)
			{
				lang = defLang;
				secLang = _jsonData.GetField(System.Enum.GetName(lang.GetType(), lang));
			}
			if(secLang == null)
				return new List<string>();
		}

		if(!secLang.keys.Contains(SEC_LANG_CFG_INFO))
		{
			if(lang != AppSettings.instance.ui.defaultLang)
			{
				lang = AppSettings.instance.ui.defaultLang;
				secLang = _jsonData.GetField(System.Enum.GetName(lang.GetType(), lang));
				if(secLang == null)
					return new List<string>();
				
				if(!secLang.keys.Contains(SEC_LANG_CFG_INFO))
					return new List<string>();
			}else
				return new List<string>();
		}
		
		secLang = secLang.GetField(SEC_LANG_CFG_INFO);
		if(secLang == null || secLang.IsNull)
			return new List<string>();
		
		CP31LangCfgInfo branding = CP31LangCfgInfo.FromJSON(secLang);
		

		List<string> seqBundleId = null;
		// The language's own sequence is used only when it doesn't opt into the default one;
		// unlike ParseRawJson, no minimum length applies here.
		if(!branding.useDefaultSeq && branding.sequence != null)
			seqBundleId = new List<string>(branding.sequence);

		// Reads _cfgInfo, so a prior successful ParseRawJson is required here.
		if(seqBundleId == null)
			seqBundleId = new List<string>(_cfgInfo.sequence);

		return seqBundleId;
	}

	private List<string> _loadingShortBundleIds;
	public List<string> LoadingShortBundleIds 
	{ 
		get
		{
			if(_loadingShortBundleIds == null)
				_loadingShortBundleIds = new List<string>();
			
			return _loadingShortBundleIds;
		}
	}
	/// <summary>
	/// Broadcasts only when a handler for the event is registered.
	/// </summary>
	void DisableStamp(){
		if(Messenger.eventTable.ContainsKey("mg_cpStampAction"))
			Messenger.Broadcast<CPStampAction,bool>("mg_cpStampAction", CPStampAction.Enabled, false);
	}

	/// <summary>
	/// Walks the sequence in order and adds banner and screenshot names for the first app that
	/// exists in cfgInfo, is not the running product and matches the type rule, then stops. The
	/// type rule accepts the same type, apps typed none, or free apps when the running app is typed
	/// none.
	/// </summary>
	void AddHotItemToLoadList(string shortBundleId, MageAppType appType,List<string> sequenceApp,List<string> hots)
	{
		if(sequenceApp == null) 
			return;
		
		if(sequenceApp.Count < 1)
			return;
		
		var appInfo = AppSettings.instance.appInfo;
		List<CP31AppInfo> apps = _cfgInfo.apps;
		
		int len = sequenceApp.Count;
		for(int i = 0; i < len; ++i){
			
			CP31AppInfo appData = apps.Find(x => x.shortBundleId == sequenceApp[i]);
			if(appData == null)
				continue;
			
			
			if(appInfo.IsCurrentAppProduct(appData.shortBundleId))
				continue;
			
			if(appData.appType == appType || appData.appType == MageAppType.none 
			   || (appType == MageAppType.none && appData.appType == MageAppType.free)) {

				// Several languages may pick the same first app; checking the banner name keeps
				// its pair from being added twice.
				if(!hots.Contains(sequenceApp[i] + CP31AppInfo.bannerSuffix))
				{
					hots.Add(sequenceApp[i] + CP31AppInfo.bannerSuffix);
					hots.Add(sequenceApp[i] + CP31AppInfo.screenshotSuffix);
				}
				break;
			}
		}
	}
	/// <summary>
	/// Fills the download list: first every eligible app id, then banner and screenshot names for
	/// the default sequence and for each enabled language with its own sequence. CPAppImagesLoader
	/// turns each entry into a .png download key.
	/// </summary>
	void PrepareAppInfoToLoadList()
	{
		var appInfo = AppSettings.instance.appInfo;
		MageAppType appType = appInfo.activeAppType;
		string shortBundle = appInfo.shortBundleId;
		List<CP31AppInfo> apps = _cfgInfo.apps;

		if(_loadingShortBundleIds == null)
			_loadingShortBundleIds = new List<string>();
		else
			_loadingShortBundleIds.Clear();
		
		foreach(CP31AppInfo appData in apps)
		{
			if(appInfo.IsCurrentAppProduct(appData.shortBundleId))
				continue;
			
			if(appData.appType == appType || appData.appType == MageAppType.none
			   || (appType == MageAppType.none && appData.appType == MageAppType.free)) {
				_loadingShortBundleIds.Add(appData.shortBundleId);
			}
		}
		
		// banners
		List<string> listHots = new List<string>();
		AddHotItemToLoadList(shortBundle, appType, _cfgInfo.sequence, listHots);
		
		// A failure while reading language sections is logged, and the names collected so far are
		// still appended below.
		try
		{
			JSONObject langInfo = null;
			List<string> subsetSeq = null;
			var supportedLang = AppSettings.instance.ui.supportedLang;
			foreach(var pair in supportedLang)
			{ 
				if(!pair.Value || pair.Key == MageAppUILang.none)
					continue;
				
				string langKey = System.Enum.GetName(pair.Key.GetType(), pair.Key);
				
				langInfo = _jsonData.GetField(langKey);
				if(langInfo == null)
					continue;
				
				if(!langInfo.keys.Contains(SEC_LANG_CFG_INFO))
					continue;
				
				langInfo = langInfo.GetField(SEC_LANG_CFG_INFO);
				if(langInfo == null || langInfo.IsNull)
					continue;
				
				subsetSeq = null;

				CP31LangCfgInfo branding = CP31LangCfgInfo.FromJSON(langInfo);
				// Unlike ParseRawJson, no MIN_SEQ check applies here.
				if(!branding.useDefaultSeq && branding.sequence != null)
				{
					subsetSeq = branding.sequence;
					AddHotItemToLoadList(shortBundle,appType,subsetSeq,listHots);
				}
			}
		}catch{ Debug.LogError("PrepareAppInfoToLoadList: parsing hots is failed!");}
		
		int count = listHots.Count;
		for(int i = 0; i < count; i++)
		{
			_loadingShortBundleIds.Add(listHots[i]);
		}
	}

	/// <summary>
	/// Returns false on any missing section; _apps and _stampBundles are only cleared once the apps
	/// section is found, so an early failure leaves the previous lists in place.
	/// </summary>
	bool ParseRawJson()
	{
		if(_jsonData == null)
			return false;
		
		JSONObject info = null;
		// cfgInfo is cached across language reparses and dropped only by ClearAppData.
		if(_cfgInfo == null)
		{
			if(!_jsonData.keys.Contains(SEC_CFG_INFO))
				return false;
			
			info = _jsonData.GetField(SEC_CFG_INFO);
			if(info == null)
				return false;
			
			_cfgInfo = CP31CfgInfo.FromJSON(info);
			// Only a positive parsedCode counts as a valid cfgInfo; an invalid one is not kept, so a
			// reparse checks it again.
			if(_cfgInfo.parsedCode <= 0)
			{
				_cfgInfo = null;
				return false;
			}
		}
		
		info = null;
		_currentLang = AppState.instance.currentLang;
		string strLang = System.Enum.GetName(typeof(MageAppUILang), _currentLang);
		
		// Keeps the current language's section only if it has langCfgInfo; otherwise the default
		// language is used.
		if(_jsonData.keys.Contains(strLang))
		{
			info = _jsonData.GetField(strLang);
			if(info == null || !info.keys.Contains(SEC_LANG_CFG_INFO))
				_currentLang = AppSettings.instance.ui.defaultLang;
		}else 
			_currentLang = AppSettings.instance.ui.defaultLang;
		
		strLang = System.Enum.GetName(typeof(MageAppUILang), _currentLang);
		if(info == null || _currentLang == AppSettings.instance.ui.defaultLang)
			info = _jsonData.GetField(strLang);

		// выбор ветки с локализацией
		if(info == null || !info.keys.Contains(SEC_LANG_CFG_INFO))
			return false;
		
		info = info.GetField(SEC_LANG_CFG_INFO);
		
		if(info == null)
			return false;
		

		var branding = CP31LangCfgInfo.FromJSON(info);
		// Example: a language sequence of one entry is below MIN_SEQ, so the cfgInfo sequence is
		// kept.
		_seqBundleId = _cfgInfo.sequence;
		if(!branding.useDefaultSeq && branding.sequence != null && branding.sequence.Count >= MIN_SEQ)
			_seqBundleId = branding.sequence;

		// App texts may come from the default language when useDefaultLang is set. _currentLang is
		// then set back to AppState's language, so the getters do not reparse on every access
		// after a fallback.
		MageAppUILang langToApps = branding.useDefaultLang ? AppSettings.instance.ui.defaultLang : _currentLang;
		_currentLang = AppState.instance.currentLang;
		strLang = System.Enum.GetName(langToApps.GetType(), langToApps);
		
		info = null;
		if(_jsonData.keys.Contains(strLang))
			info = _jsonData.GetField(strLang);
		
		if(info == null)
			return false;
		
		// If langCfgInfo is absent, the apps section is looked up directly in the language
		// section.
		if(info.keys.Contains(SEC_LANG_CFG_INFO))
			info = info.GetField(SEC_LANG_CFG_INFO);
		if(info == null)
			return false;
		
		if(info.keys.Contains(SEC_APPS))
			info = info.GetField(SEC_APPS);
		else
			return false;
		
		if(info == null || !info.IsObject)
			return false;


		// parse banners
		AppSettings.AppInformation appInfo = AppSettings.instance.appInfo;
		MageAppType appType = appInfo.activeAppType;
		
		if(_apps == null)
			_apps = new List<CP31AppInfo>();
		else
			_apps.Clear();
		
		// The first eligible app is always added; later ones only if IsAppInstalled returns false.
		// Example: sequence A,B,C all eligible with A and C installed gives A,B.
		bool stopEmptyBanner = true;
		for(int i = 0; i < _seqBundleId.Count; i++)
		{
			var bundle = _cfgInfo.apps.Find(x=> x.shortBundleId == _seqBundleId[i]);
			if(bundle != null){
				
				if(appInfo.IsCurrentAppProduct(bundle.shortBundleId))
					continue;
				
				if(bundle.appType == appType || bundle.appType == MageAppType.none
				   || (appType == MageAppType.none && bundle.appType == MageAppType.free)) {
					
					if(stopEmptyBanner || !MgCommonUtils.IsAppInstalled(bundle.appId)) 
					{
						// The entries are the objects from _cfgInfo.apps, updated in place with
						// this language's text.
						bundle.UpdateLangInfo(CP31LangAppInfo.FromJSON(_seqBundleId[i],info));
						_apps.Add(bundle);
						stopEmptyBanner = false;
					}
				}
			}
		}
		
		// stamp
		if(_stampBundles == null)
			_stampBundles = new List<string>();
		else
			_stampBundles.Clear();
		
		// Example: 6 apps give 4 stamps, 2 apps give 2, and 0 apps give none, which StampBundles
		// then pads.
		_countRandomStamp = _apps.Count >= MAX_APP_TO_STAMP ? MAX_APP_TO_STAMP : _apps.Count;
		for(int i = 0; i < _countRandomStamp; i++)
		{
			_stampBundles.Add(_apps[i].shortBundleId);
		}
		
		return true;	
	}
	public bool ParseJSON(string data)
	{
		// Also resets _currentLang to none, so the next Apps or StampBundles access parses again.
		ClearAppData();
		
		_jsonData = new JSONObject(data);
		
		if(_jsonData == null || _jsonData.IsNull)
			return false;
		
		string lastBundleId = _bundleId;
		
		if(_jsonData.HasField("BundleId"))
			_bundleId = _jsonData["BundleId"].str;
		else
			_bundleId = unknownBundleId;
		
		bool result;
		try{
			result = ParseRawJson();
		}catch{
			// Failure or exception restores the previous BundleId; exceptions still propagate.
			_bundleId = lastBundleId;
			throw;
		}
		
		if(result)
			PrepareAppInfoToLoadList();
		else
			_bundleId = lastBundleId;
		
		return result;
	}
	
	/// <summary>
	/// A missing Resources asset, empty text or any read exception yields false.
	/// </summary>
	public bool ParseJSON(string uri, bool fromResources)
	{
		string data = string.Empty;
		try{
			if(fromResources)
			{
				TextAsset txt = Resources.Load<TextAsset>(uri);
				if(txt != null)
				{
					data = System.Text.Encoding.UTF8.GetString(txt.bytes);
				}
			}else{
				byte[] bytes = System.IO.File.ReadAllBytes(uri);
				data = System.Text.Encoding.UTF8.GetString(bytes);
			}
			
			if(string.IsNullOrEmpty(data))
				return false;
			
			return ParseJSON(data);
			
		}catch{}
		
		return false;
	}
	
	public bool SafeParseNewJSON()
	{
		var stateController = GlobalSingletonBehaviour<CPStateController>.instance;
		// Tries the new update source, then the previous one, then source 0; activeUpdate 0 means
		// loading from Resources. All attempts use the same localCPConfigUri.
		CPStateController.updateState = DLCLoader.LoadingState.Finalize;
		
		try{
			int lastUpdateType = stateController.activeUpdate;
			stateController.activeUpdate = stateController.newUpdate;
			if(!ParseJSON(stateController.localCPConfigUri,stateController.activeUpdate == 0)){
				stateController.activeUpdate = lastUpdateType;
				if(!ParseJSON(stateController.localCPConfigUri,stateController.activeUpdate == 0)){
					stateController.activeUpdate = 0;
					if(!ParseJSON(stateController.localCPConfigUri,true)){
						DisableStamp();
						return false;
					}
				}
			}
		}catch{
			// After an exception activeUpdate falls back to 0 and the stamp is disabled.
			if(stateController != null)
				stateController.activeUpdate = 0;
			
			Debug.LogError("SafeParseNewJSON exception: ".AddTime());
			DisableStamp();
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Leaves _apps, _stampBundles, BundleId and the load list as they were.
	/// </summary>
	public void ClearAppData()
	{
		if(_cfgInfo != null)
		{
			_cfgInfo.Clear();
			_cfgInfo = null;
		}
		
		if(_jsonData != null)
		{
			_jsonData.Clear();
			_jsonData = null;
		}
		
		_currentLang = MageAppUILang.none;
	}
}
