// Stand-in for the Unity engine (UnityEngine, UnityEngine.Networking): web requests, WWW, asset bundles, caching. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    // Real HTTP on a background task; the main thread only reads the volatile results.
    public class UnityWebRequest
    {
        private static readonly HttpClient _client = new HttpClient();
        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>();
        private volatile bool _isDone;
        private volatile string _error;
        private volatile float _progress;
        private volatile int _responseCode;
        private volatile Dictionary<string, string> _responseHeaders;
        private long _downloadedBytes;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; }

        public string method { get; }

        public DownloadHandler downloadHandler { get; set; }

        public float downloadProgress => _progress;

        public ulong downloadedBytes => (ulong)Interlocked.Read(ref _downloadedBytes);

        public string error => _error;

        public bool isDone => _isDone;

        public long responseCode => _responseCode;

        public void SetRequestHeader(string name, string value)
        {
            _requestHeaders[name] = value;
        }

        public Dictionary<string, string> GetResponseHeaders() => _responseHeaders;

        public void SendWebRequest()
        {
            Interlocked.Increment(ref EngineLoop._requestsInFlight);
            Task.Run(Download);
        }

        private async Task Download()
        {
            DownloadHandler handler = downloadHandler;
            try
            {
                var uri = new Uri(url);
                byte[] body;
                using (var request = new HttpRequestMessage(new HttpMethod(method), uri))
                {
                    foreach (KeyValuePair<string, string> header in _requestHeaders)
                    {
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    using (HttpResponseMessage response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                    {
                        _responseCode = (int)response.StatusCode;
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers.Concat(response.Content.Headers))
                        {
                            headers[header.Key] = string.Join(", ", header.Value);
                        }
                        if (headers.ContainsKey("Content-Length"))
                        {
                            _responseHeaders = headers;
                        }
                        var buffer = new MemoryStream();
                        using (Stream stream = await response.Content.ReadAsStreamAsync())
                        {
                            var chunk = new byte[16384];
                            int read;
                            while ((read = await stream.ReadAsync(chunk, 0, chunk.Length)) > 0)
                            {
                                buffer.Write(chunk, 0, read);
                                Interlocked.Add(ref _downloadedBytes, read);
                            }
                        }
                        body = buffer.ToArray();
                        if (_responseHeaders == null)
                        {
                            headers["Content-Length"] = body.Length.ToString();
                            _responseHeaders = headers;
                        }
                        // On an HTTP error status this stub returns before the handler receives
                        // the body, so data stays null and text gives an empty string; in Unity
                        // the download handler still holds the error response body.
                        if (_responseCode >= 400)
                        {
                            _error = "HTTP/1.1 " + _responseCode + " " + response.ReasonPhrase;
                            return;
                        }
                    }
                }
                if (handler != null)
                {
                    handler.Receive(body);
                }
                // Progress stays 0 for the whole download and then jumps to 1, and it never
                // reaches 1 after an error; Unity raises downloadProgress as bytes arrive.
                _progress = 1f;
            }
            catch (Exception e)
            {
                _error = e.Message;
            }
            finally
            {
                _isDone = true;
                Interlocked.Decrement(ref EngineLoop._requestsInFlight);
            }
        }
    }

    public class DownloadHandler
    {
        private volatile byte[] _data;

        protected DownloadHandler()
        {
        }

        public byte[] data => _data;

        public string text => _data == null ? "" : Encoding.UTF8.GetString(_data);

        internal void Receive(byte[] body)
        {
            _data = body;
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    // The stand-in's bundle is UTF-8 prefab text: each root object is an asset of the bundle.
    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        private readonly string _url;
        private AssetBundle _bundle;
        private bool _made;

        /// <summary>
        /// The hash and crc are ignored, so nothing is cached and no checksum is checked, whereas
        /// Unity uses them for its cache and to reject a mismatched bundle.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc)
        {
            _url = url;
        }

        public AssetBundle assetBundle
        {
            get
            {
                byte[] body = data;
                if (!_made && body != null)
                {
                    _made = true;
                    List<GameObject> roots = PrefabText.ParseRoots(Encoding.UTF8.GetString(body));
                    if (roots.Count > 0)
                    {
                        string path = _url.Split('?')[0];
                        string name = path.Substring(path.LastIndexOf('/') + 1);
                        if (name.EndsWith(".unity3d"))
                        {
                            name = name.Substring(0, name.Length - ".unity3d".Length);
                        }
                        _bundle = new AssetBundle(roots) { name = name };
                    }
                }
                return _bundle;
            }
        }
    }
}

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly List<GameObject> _assets;

        internal AssetBundle(List<GameObject> assets)
        {
            _assets = assets;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            foreach (GameObject asset in _assets)
            {
                if (asset.name == name && asset is T found)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The asset is looked up at once, before the request is returned, unlike Unity, which
        /// loads it in the background.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => new AssetBundleRequest(LoadAsset<T>(name));
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset)
        {
            this.asset = asset;
        }

        public Object asset { get; }
    }

    public class WWW : CustomYieldInstruction
    {
        private readonly UnityWebRequest _request;

        public WWW(string url)
        {
            _request = new UnityWebRequest(url, "GET") { downloadHandler = new DownloadHandlerBuffer() };
            _request.SendWebRequest();
        }

        public string error => _request.error;

        public byte[] bytes => _request.downloadHandler.data ?? new byte[0];

        public override bool keepWaiting => !_request.isDone;
    }

    public struct Hash128
    {
        /// <summary>
        /// The four values are discarded here, unlike Unity's Hash128, which keeps them.
        /// </summary>
        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
        {
        }
    }

    public static class Caching
    {
        public static int cacheCount => 1;

        /// <summary>
        /// The index is ignored and a new handle is returned for any value.
        /// </summary>
        public static Cache GetCacheAt(int cacheIndex) => new Cache();
    }

    // A handle on the single cache.
    public struct Cache
    {
        public bool valid => true;

        public int expirationDelay
        {
            // A set value is dropped and there is no getter; Unity stores the delay on the cache.
            set { }
        }
    }
}
