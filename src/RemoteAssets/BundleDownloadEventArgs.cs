/*
 * Immutable payload shared by all download events: a bundle name, a message, a size, a progress
 * value and, on success, the loaded bundle. During progress events the loader passes the bytes
 * downloaded as the size and a fraction from 0 to 1 as the progress. Cache hits use 0 and 1.
 */
namespace RemoteAssets
{
    using System;
    using UnityEngine;

    public class BundleDownloadEventArgs
        : EventArgs
    {
        private readonly string _bundleName;
        private readonly float _downloadSize;
        private readonly float _downloadProgress;
        private readonly string _message;
        private readonly AssetBundle _bundle;

        public BundleDownloadEventArgs(string name, string message, float downloadSize, float downloadProgress, AssetBundle bundle = null)
        {
            _bundleName = name;
            _downloadSize = downloadSize;
            _downloadProgress = downloadProgress;
            _message = message;
            // Null unless the event reports a finished download or a cache hit.
            _bundle = bundle;
        }

        public string bundleName
        {
            get
            {
                return _bundleName;
            }
        }

        public float downloadSize
        {
            get
            {
                return _downloadSize;
            }
        }

        public float downloadProgress
        {
            get
            {
                return _downloadProgress;
            }
        }

        public string message
        {
            get
            {
                return _message;
            }
        }

        public AssetBundle bundle
        {
            get
            {
                return _bundle;
            }
        }
    }
}
