/*
 * Caches downloaded asset bundles by name and hands them out by polling GetAssetBundle, through
 * callbacks, or through events. A cache miss in GetAssetBundleAsync creates one AzureBundleLoader
 * GameObject per bundle. That loader's completion, failure and progress events feed back into the
 * single shared instance. On completion the bundle is cached and given to every callback queued
 * under the same name, and the public DownloadCompleted event fires only when no callback was
 * waiting. Failures reset the state and raise DownloadFailed but leave queued callbacks in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENNOVIA.Services.CrossPromotion
{
    using RemoteAssets;
    using UnityEngine;
    using UnityEngine.Assertions;

    public class RuntimeBundleManager
    {
        private enum ERuntimeBundleManagerState
        {
            Idle,
            Downloads
        }

        /// <summary>
        /// Set to Downloads when GetAssetBundle starts a load; while it holds, GetAssetBundle
        /// starts no other load unless allowMultiThread is set. Completion and failure set it back
        /// to Idle.
        /// </summary>
        private ERuntimeBundleManagerState _state;

        /// <summary>
        /// Callbacks waiting for a bundle; one name can have several entries, and a single
        /// completion serves them all.
        /// </summary>
        private List<CompletionJobInfo> _callbacks = new List<CompletionJobInfo>();

        /// <summary>
        /// Keyed by the AssetBundle's name as the loader reports it.
        /// </summary>
        private Dictionary<string, AssetBundle> _cachedBundles = new Dictionary<string, AssetBundle>();

        private static RuntimeBundleManager _instance;

        public static
            RuntimeBundleManager
                GetInstance(
                    )
        {
            // Created lazily on first use; each later call returns the same instance.
            if (_instance == null)
            {
                _instance = new RuntimeBundleManager();
            }
            return _instance;
        }

        public event BundleDownloadEventHandler DownloadProgress;
        public event BundleDownloadEventHandler DownloadCompleted;
        public event BundleDownloadEventHandler DownloadFailed;

        public static
            bool 
                CheckBundleLoaded( 
                        string bundleName
                        )
        {
            // Reads the shared instance, so GetInstance must have run before this is called.
            var keysCollection = _instance._cachedBundles.Keys;

            foreach (var cachedBundle in keysCollection)
            {
                // Substring match: a cached key such as shop counts as loaded for the name
                // shop.unity3d.
                if (bundleName.Contains(cachedBundle))
                {
                    return true;
                }
            }

            return false;

        }

        public  void
            GetAssetBundleWithCallback(
                    string bundleName
                    , BundleDownloadEventHandler completion
                    )
        {
            // Queued before the lookup, so a cache hit or a later download finds and calls it.
            _callbacks.Add(
                new CompletionJobInfo()
                {
                    bundleName = bundleName,
                    completion = completion
                }
            );


            GetAssetBundleAsync(bundleName);
        }

        public AssetBundle
            GetAssetBundle(
                string bundleName,
                bool allowMultiThread = false
                )
        {
            var cachedBundle = default(AssetBundle);

            // Returns null until the bundle is cached; callers poll, and a miss may start a
            // download.
            TryGetCachedBundle(bundleName, out cachedBundle);

            if (cachedBundle == null)
            {
                // With state Downloads and allowMultiThread false, a miss just returns null and
                // starts nothing.
                if  (   _state != ERuntimeBundleManagerState.Downloads
                        ||
                        allowMultiThread
                    )
                {
                    _state = ERuntimeBundleManagerState.Downloads;
                    GetAssetBundleAsync(bundleName);
                }
            }
            return cachedBundle;
        }
        
        public  void
            GetAssetBundleAsync(
                string bundleName
                )
        {
            var cachedBundle = default(AssetBundle);
            TryGetCachedBundle(bundleName, out cachedBundle);

            if (cachedBundle != null)
            {
                // Cache hits report size 0 and progress 1, with the bundle attached.
                BundleDownloadEventArgs memoryBundleDownloadArgs = new BundleDownloadEventArgs(cachedBundle.name, "Downloaded from RAM", 0f, 1f, cachedBundle);

                if (!CallQueuedCallbacks(bundleName, memoryBundleDownloadArgs))
                {
                    if (DownloadCompleted != null)
                    {
                        DownloadCompleted(memoryBundleDownloadArgs);
                    }
                }
            }
            else
            {
                var bundleLoaderName = StringUtility.GetBundleLoaderName(bundleName);

                // A loader object with this name means a download is already running; queued
                // callbacks are served when it completes.
                if  (   GameObject.Find(bundleLoaderName) != null
                    )
                {
                    return;
                }

                GameObject remoteAssetsBundleLoader = new GameObject(bundleLoaderName);

                var loader = remoteAssetsBundleLoader.AddComponent<AzureBundleLoader>();

                // Handlers are attached before Run, since Run starts the download coroutine at
                // once.
                loader.DownloadCompleted += OnDownloadCompleted;
                loader.DownloadFailed    += OnDownloadFailed;
                loader.ProgressOccured   += OnDownloadProgress;

                loader.Run(bundleName);
            }
        }

        private  void
            TryGetCachedBundle( 
                string bundleName, 
                out AssetBundle cachedBundle
                ) 
        {
            // Leaves cachedBundle null on a miss.
            _cachedBundles.TryGetValue(bundleName, out cachedBundle);
        }
        
        private bool
            CallQueuedCallbacks(
                    string bundleName, 
                    BundleDownloadEventArgs args
                    )
        {
            // Calls every callback queued for the name, in the order queued, and removes each.
            var called = false;
            while (_callbacks.Any(call => call.bundleName == bundleName))
            {
                CompletionJobInfo jobInfo = _callbacks.Find(call => call.bundleName == bundleName);
                
                // The callback runs before removal; if it queues a new callback for the same name,
                // this loop calls that one too.
                jobInfo.completion(args);
                _callbacks.Remove(jobInfo);

                called = true;
            }

            return called;
        }

        private  void
            OnDownloadProgress(
                BundleDownloadEventArgs args
                )
        {
            if (DownloadProgress != null)
            {
                DownloadProgress(args);
            }
        }
        
        private  void
            OnDownloadFailed(
                BundleDownloadEventArgs args
                )
        {
            // Reset so GetAssetBundle can start a new load; the loader retries on its own schedule
            // regardless.
            _state = ERuntimeBundleManagerState.Idle;

            if (DownloadFailed != null)
            {
                DownloadFailed(args);
            }
        }

        private  void
            OnDownloadCompleted(
                BundleDownloadEventArgs args
                )
        {

            _state = ERuntimeBundleManagerState.Idle;

            // Dictionary.Add throws if this name is already cached.
            _cachedBundles.Add(args.bundleName, args.bundle);

            // Matching uses the bundle's own name, so a callback queued under a different request
            // string is not called here.
            if (!CallQueuedCallbacks(args.bundleName, args))
            {
                if (DownloadCompleted != null)
                {
                    DownloadCompleted(args);
                }
            }
        }

        private struct CompletionJobInfo
        {
            public string bundleName;
            public BundleDownloadEventHandler completion;
        }
    }
}
