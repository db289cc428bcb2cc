// Stands in for the Unity engine: WWW, real HTTP through System.Net.Http, run in the background and polled like Unity's.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        volatile bool m_Done;
        string m_Error;
        byte[] m_Bytes = new byte[0];
        Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        AssetBundle m_Bundle;
        int m_CacheVersion = -1;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            HttpRequestMessage request;
            try { request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url); }
            catch (Exception e)
            {
                m_Error = e.Message;
                m_Done = true;
                return;
            }
            if (postData != null) request.Content = new ByteArrayContent(postData);
            string contentType = postData == null ? null : "application/x-www-form-urlencoded";
            if (headers != null)
            {
                foreach (var h in headers)
                {
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                    else if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            if (contentType != null && request.Content != null) request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            Task.Run(() => Send(request));
        }

        WWW(string url, int version) : this(url) { m_CacheVersion = version; }

        // A bundle from the download cache: done at once, with the bytes kept there.
        WWW(byte[] cached, string url)
        {
            this.url = url;
            m_Bytes = cached;
            m_Done = true;
        }

        async Task Send(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await s_Client.SendAsync(request, m_Cancel.Token))
                {
                    m_Bytes = await response.Content.ReadAsByteArrayAsync();
                    var headers = new Dictionary<string, string>();
                    headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (var h in response.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    foreach (var h in response.Content.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    m_Headers = headers;
                    if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e) { m_Error = e is OperationCanceledException ? "Aborted" : e.GetBaseException().Message; }
            finally { m_Done = true; }
        }

        public string url { get; }

        public bool isDone
        {
            get
            {
                if (m_Done && m_Error == null && m_CacheVersion >= 0) Caching.Add(url, m_CacheVersion, m_Bytes);
                if (m_Done) m_CacheVersion = -1;
                return m_Done;
            }
        }

        /// <summary>
        /// Progress is 0 until the download is done and then jumps to 1, unlike Unity, which
        /// reports the fraction downloaded so far.
        /// </summary>
        public float progress { get { return m_Done ? 1f : 0f; } }

        public string error { get { return m_Done ? m_Error : null; } }

        public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }

        public string text { get { return m_Done ? System.Text.Encoding.UTF8.GetString(m_Bytes) : ""; } }

        public Dictionary<string, string> responseHeaders { get { return m_Done ? m_Headers : new Dictionary<string, string>(); } }

        // Image data is not decoded here (nothing is drawn): a small blank texture, as Unity gives for data it cannot read.
        public Texture2D texture { get { return new Texture2D(8, 8); } }

        /// <summary>
        /// This leaves the texture untouched, unlike Unity, which loads the downloaded image into
        /// it.
        /// </summary>
        public void LoadImageIntoTexture(Texture2D tex) { }

        public AssetBundle assetBundle
        {
            get
            {
                if (m_Bundle == null && m_Done && m_Error == null) m_Bundle = AssetBundle.LoadFromMemory(m_Bytes);
                return m_Bundle;
            }
        }

        public override bool keepWaiting { get { return !isDone; } }

        public void Dispose() { if (!m_Done) m_Cancel.Cancel(); }

        // From the download cache when that url and version are there, else fetched and then kept there.
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return Caching.IsVersionCached(url, version) ? new WWW(System.IO.File.ReadAllBytes(Caching.PathOf(url, version)), url) : new WWW(url, version);
        }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }

        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
    }

    public class WWWForm
    {
        readonly List<string> m_Fields = new List<string>();

        public Dictionary<string, string> headers { get; } = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };

        public byte[] data { get { return System.Text.Encoding.UTF8.GetBytes(string.Join("&", m_Fields)); } }

        public void AddField(string fieldName, string value) { m_Fields.Add(WWW.EscapeURL(fieldName) + "=" + WWW.EscapeURL(value)); }
    }

    // Unity's download cache: a file a url and version under persistentDataPath/UnityCache, so it outlasts the run.
    public static class Caching
    {
        /// <summary>
        /// Setting this changes nothing, because no limit is applied when a download is written to
        /// the cache; Unity's cache keeps within its configured size.
        /// </summary>
        public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;

        static string Folder { get { return System.IO.Path.Combine(Application.persistentDataPath, "UnityCache"); } }

        internal static string PathOf(string url, int version)
        {
            byte[] hash = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(url));
            return System.IO.Path.Combine(Folder, Convert.ToHexString(hash) + "_" + version);
        }

        internal static void Add(string url, int version, byte[] bytes)
        {
            System.IO.Directory.CreateDirectory(Folder);
            System.IO.File.WriteAllBytes(PathOf(url, version), bytes);
        }

        public static bool IsVersionCached(string url, int version) { return System.IO.File.Exists(PathOf(url, version)); }

        public static bool CleanCache()
        {
            if (System.IO.Directory.Exists(Folder)) System.IO.Directory.Delete(Folder, true);
            return true;
        }
    }
}
