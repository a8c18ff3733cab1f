using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class CPAppInfoLoader : DLCLoader
{
	public const string actionName = "CPAppInfoLoader";

	private const string sectionCommonConfig = "config";			// constants config
	private const string sectionCatConfig    = "catconfig";			// current Category branding
	private const string sectionAppConfig    = "appconfig";			// specific Category + language branding 
	
	private bool _skippedContent = true;

	internal static void Run(string uriAppConfig, string uriCatConfig, string uriCommonConfig){

		// The category config is not requested; only the app and common configs are.
		var serverBundleUris = new Dictionary<string, string>(3);

		serverBundleUris.Add(sectionAppConfig,     uriAppConfig);
		serverBundleUris.Add(sectionCommonConfig,  uriCommonConfig);

		RunLoader<CPAppInfoLoader>(serverBundleUris, 0.2f, 5, 5f, 0f, 0f);
	}


	protected override void DoAfterLoadingItem(string key, WWW www)
	{
		// Once a config has been read, stored or unchanged, later items are ignored.
		if(_isBreakPackRequest || !_skippedContent)
			return;

		// Only a failure of the common config triggers a retry; the app config may fail silently.
		bool requiredItem = (key == sectionCommonConfig);

		try{
			if(www == null || !string.IsNullOrEmpty(www.error))
			{
				if(requiredItem)
					_isRetryLoad = true;
				
				return;
			}

			var ctrl = GlobalSingletonBehaviour<CPStateController>.instance;
			// flush local tmp data
			string updateFolder = ctrl.localNewCPUri;
			// The temp update folder is wiped before every parse, so stale images never mix with a
			// new config.
			if(Directory.Exists(updateFolder))
				Directory.Delete(updateFolder, true);
			
			Directory.CreateDirectory(updateFolder);
			
			// get bytes loaded data
			byte[] bytes = www.bytes;
			
			String data = System.Text.Encoding.UTF8.GetString(bytes);
			CP31AppDataHolder newConfig = CP31AppDataHolder.CreateInstance(data);
			if(newConfig == null)
			{
				if(requiredItem)
					_isRetryLoad = true;
				
				return;
			}
			
			// Saved only when its BundleId differs from the active config; an equal id means
			// unchanged data and the update is skipped. Either way the package ends here.
			if(newConfig.BundleId != ctrl.appDataHolder.BundleId)
			{
				string cpFileName = ctrl.localNewCPConfigUri;
				File.WriteAllBytes(cpFileName,bytes);
				_skippedContent = false;
				// Stops loading the remaining items once a changed config is saved.
				_isBreakPackRequest = true;
				_isRetryLoad = false;
			}
			else
			{
				_skippedContent = true;
				_isBreakPackRequest = true;
			}
		}catch{
			if(requiredItem)
				_isRetryLoad = true;
		}
	}

	protected override void DoAfterLoadingPackage ()
	{
		bool noBrand = _skippedContent || _isRetryLoad;
		if(!noBrand)
		{
			// Under 32 MiB free (33554432 bytes) aborts even a new config, since its images still
			// have to be downloaded.
			noBrand = SysUtilsProxy.freeDiskSpace < 33554432L; // 32M
			if(noBrand)
			{
				Debug.LogError("CPAppInfoLoader:DoAfterLoadingPackage: NOT ENOUGH DISK SPACE!");
			}
		}
		
		ActionState state = !noBrand ? ActionState.Complete : ActionState.Abort;
		Messenger.Broadcast<ActionState, string>("mg_cpRemoteUpdateData", state, actionName);
	}

}
