/*
 * Downloads one asset bundle from blob storage, running as a component on its own GameObject. Run
 * builds the blob path and calls PerformDownload, which stops a second coroutine from starting
 * while one runs. LoadAssetBundleURL signs the GET through Auth, streams it into an asset bundle
 * handler and raises ProgressOccured each frame. On success it raises DownloadCompleted and
 * destroys its GameObject. Each failure goes through OnBundleDownloadFailed, which raises
 * DownloadFailed and schedules another attempt after 600 seconds, so a failed loader stays alive
 * until a later attempt succeeds.
 */
using System;
using System.Collections;
namespace RENNOVIA.Services.CrossPromotion
{
    using RemoteAssets;
    using Unity3dAzure.StorageServices;
    using UnityEngine;
    using UnityEngine.Networking;

    public class AzureBundleLoader : MonoBehaviour
    {
        public event BundleDownloadEventHandler ProgressOccured;
        public event BundleDownloadEventHandler DownloadCompleted;
        public event BundleDownloadEventHandler DownloadFailed;

        /// <summary>
        /// Set once by Run; once it is non-empty, later Run calls return at once, so one loader
        /// fetches one bundle.
        /// </summary>
        private string _fullBundleName;
        private string _url;
        /// <summary>
        /// True while a download coroutine runs; cleared on completion and on each failure so the
        /// retry can start.
        /// </summary>
        private bool _isDownloading;
        /// <summary>
        /// Keeps at most one retry wait pending; a failure reported during the wait neither raises
        /// DownloadFailed nor starts another wait.
        /// </summary>
        private bool _waitingToRepeatRequest;

        public void
            Run(
                string bundleName
                )
        {
            if  (  string.IsNullOrEmpty(bundleName)
                   ||
                   !string.IsNullOrEmpty(_fullBundleName)
                )
            {
                return;
            }

            // Keeps the loader alive across scene loads, since the download and its 600-second
            // retry can outlast the current scene.
            DontDestroyOnLoad(gameObject);

            _fullBundleName = bundleName + ".unity3d";
            // The path is app-communication/release/<short name>/<name>.unity3d, and Auth appends
            // it to its base URL when the request is built.
            _url = string.Format("{0}/{1}/{2}/{3}", "app-communication", "release", StringUtility.GetShortBundle(bundleName), _fullBundleName);

            PerformDownload();
        }

        private void
            PerformDownload(
                )
        {
            if  (   _isDownloading)
            {
                return;
            }
            _isDownloading = true;

            StartCoroutine(LoadAssetBundleURL());
        }

        private IEnumerator
            LoadAssetBundleURL(
                )
        {
            StorageServiceClient client = new StorageServiceClient("exampleaccount", "AccessKeyPlaceholder");

            var headers = new System.Collections.Generic.Dictionary<string, string>();
            var file = System.IO.Path.GetFileName(_fullBundleName);
            // The disposition names only the file part of the bundle name, e.g. shop.unity3d for
            // the bundle shop.
            headers.Add("x-ms-blob-content-disposition", string.Format("attachment; filename=\"{0}\"", file));

            headers.Add("x-ms-blob-type", "BlockBlob");

            StorageRequest request = Auth.CreateAuthorizedStorageRequest(client, Method.GET,_url, null, headers);

            var handler = new DownloadHandlerAssetBundle(request.request.url, new Hash128(1u, 1u, 1u, 1u), 0u);

            request.request.downloadHandler = handler;


            request.request.SendWebRequest();

            if (request.request == null)
            {
                OnBundleDownloadFailed(new BundleDownloadEventArgs(_fullBundleName, "Request is empty for some reason!", 0, 0));
                yield break;
            }

            // Polls once per frame until progress reaches 1; an error at any point ends the
            // coroutine through the failure path, which leaves this object alive for the retry.
            while(request.request.downloadProgress < 1)
            {
                if (!string.IsNullOrEmpty(request.request.error))
                {
                    OnBundleDownloadFailed(new BundleDownloadEventArgs(_fullBundleName, request.request.error, 0, request.request.downloadedBytes));
                    yield break;
                }

                if  (  ProgressOccured != null
                     )
                {
                    if(request.request.GetResponseHeaders() != null)
                    {
                        // Fraction of the response's Content-Length, e.g. 250000 of 1000000 bytes
                        // gives 0.25.
                        var streamableBundleLen = (request.request.downloadedBytes / Convert.ToDouble(request.request.GetResponseHeaders()["Content-Length"]));

                            ProgressOccured(new BundleDownloadEventArgs(_fullBundleName, request.request.error, request.request.downloadedBytes, (float)streamableBundleLen));
                    }
                }

                yield return null;
            }

            // The bundle is read only if someone subscribes to the event and no cached bundle name
            // is contained in this file name; otherwise the loader just ends.
            if  (   DownloadCompleted != null
                    &&
                    !RuntimeBundleManager.CheckBundleLoaded(_fullBundleName)
                )
            {
                
                AssetBundle bundle = handler.assetBundle;

                // A finished request that yields no bundle is treated as a failure and retried.
                if (bundle == null)
                {
                    OnBundleDownloadFailed(new BundleDownloadEventArgs(_fullBundleName, request.request.error, 0, request.request.downloadedBytes));
                    yield break;
                }

                // The event carries the bundle's own name, not the requested file name;
                // RuntimeBundleManager caches the bundle and matches callbacks by that name.
                DownloadCompleted(new BundleDownloadEventArgs(bundle.name, string.Empty, request.request.downloadedBytes, 1f,  bundle));
            }

            _isDownloading = false;
            // Reached only after success or a skipped read; failure paths break out earlier and
            // keep the object for the retry.
            Destroy(gameObject);
        }
        
        private void OnBundleDownloadFailed(BundleDownloadEventArgs args)
        {
            // Cleared first so that PerformDownload, when the retry calls it, passes the guard.
            _isDownloading = false;

            if (_waitingToRepeatRequest)
            {
                return;
            }
            _waitingToRepeatRequest = true;

            if (DownloadFailed != null)
            {
                DownloadFailed(args);
            }
            StartCoroutine(WaitAndRestartBundleLoader());
        }

        private IEnumerator WaitAndRestartBundleLoader()
        {
            // Waits ten minutes, then tries the same path again with a newly signed request.
            yield return new WaitForSeconds(600f);

            _waitingToRepeatRequest = false;
            PerformDownload();
        }
    }
}
