/*
 * Downloads a PNG for each id in the active holder's LoadingShortBundleIds from the remote
 * Textures folder and writes it into the local new-config folder. Run builds the key-to-URL map
 * for the DLCLoader base, which calls DoAfterLoadingItem per item and DoAfterLoadingPackage at the
 * end, broadcasting Complete or Abort.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CPAppImagesLoader : DLCLoader
{
	public const string actionName = "CPAppImagesLoader";
	private string _localUri = string.Empty;

	internal static void Run()
	{
		string serverAppUri = GlobalSingletonBehaviour<CPStateController>.instance.remoteCPUri;
		CP31AppDataHolder activeData = GlobalSingletonBehaviour<CPStateController>.instance.appDataHolderNew;
		
		// Keys must be unique, since Dictionary.Add throws on a duplicate id.
		var serverBundleUris = new Dictionary<string, string>(CP31AppDataHolder.capacityAppItem);
		
		foreach(var appBundleId in activeData.LoadingShortBundleIds)
		{ 
			serverBundleUris.Add(appBundleId, serverAppUri + "/Textures/" + appBundleId + ".png");
		}
		RunLoader<CPAppImagesLoader>(serverBundleUris, 0.2f, 5, 5f, AppSettings.instance.cp.waitBeforeCompleteImagesLoading, 0f);
	}
	
	protected override void DoBeforeRetryLoadingPackage()
	{
		base.DoBeforeRetryLoadingPackage();
	}
	
	protected override void DoAfterLoadingItem (string key, WWW www)
	{
		try{
			if(string.IsNullOrEmpty(_localUri))
				_localUri = GlobalSingletonBehaviour<CPStateController>.instance.localNewCPUri;
			if(string.IsNullOrEmpty(www.error)){
				string fileName = _localUri + "/" + key + ".png";
				// A key such as "../x" resolves outside the folder and is skipped without flagging
				// a retry.
				if(IsInsideFolder(_localUri, fileName))
					System.IO.File.WriteAllBytes(fileName,www.bytes);
			}else{
				_isRetryLoad = true;
			}
		}catch{
			// An exception flags both a retry and a break of the package request.
			_isRetryLoad = true;
			_isBreakPackRequest = true;
		}
	}
	
	private static bool IsInsideFolder(string folder, string filePath)
	{
		string root = Path.GetFullPath(folder + "/");
		// The trailing separator stops "/a/b" from matching files under "/a/bc".
		if(!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			root += Path.DirectorySeparatorChar;
		string full = Path.GetFullPath(filePath);
		// The length check rejects a path equal to the folder itself.
		return full.StartsWith(root, System.StringComparison.Ordinal) && full.Length > root.Length;
	}
	
	protected override void DoAfterLoadingPackage()
	{
		// Clears the cached folder so the next package reads it again.
		_localUri = string.Empty;

		ActionState state = (!_isRetryLoad && !_isBreakPackRequest) ? ActionState.Complete : ActionState.Abort;
		Messenger.Broadcast<ActionState, string>("mg_cpRemoteUpdateData", state, actionName);
	}
}
