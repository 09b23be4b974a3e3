// Stand-in for the engine's WWW and WWWForm: real HTTP GET and POST. The setting STANDIN_HOSTS
// ("host=127.0.0.1:port,...") maps a URL's host (a name or an IP) to an address on this machine;
// a host it does not map, other than this machine's own, is refused without a connection.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }

    public class WWW : IDisposable
    {
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly Task task;
        private byte[] bytes = new byte[0];
        private string failure;
        private Texture2D tex;

        public string url { get; private set; }

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            task = Fetch(url, form);
        }

        internal bool isDone
        {
            get { return task.IsCompleted; }
        }

        public string error
        {
            get { return isDone ? failure : null; }
        }

        public string text
        {
            get { return isDone ? Encoding.UTF8.GetString(bytes) : string.Empty; }
        }

        /// <summary>The image's size read from its PNG or JPEG header; the pixels are blank.</summary>
        public Texture2D texture
        {
            get
            {
                if (tex != null) return tex;
                int w, h;
                ImageSize(bytes, out w, out h);
                return tex = new Texture2D(w, h) { name = url };
            }
        }

        /// <summary>
        /// Both arguments are ignored, and the clip holds no decoded audio, only a name and a load
        /// state. Unity decodes the downloaded bytes into a playable clip.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            return new AudioClip { name = url, loadState = failure == null ? AudioDataLoadState.Loaded : AudioDataLoadState.Failed };
        }

        /// <summary>
        /// The body is empty, so an unfinished request keeps running, whereas Unity's Dispose
        /// aborts the download and frees its resources.
        /// </summary>
        public void Dispose()
        {
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        /// <summary>Where a URL goes on this machine, or null when the host is not mapped.</summary>
        internal static Uri Map(string url)
        {
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                return null;
            string hosts = Environment.GetEnvironmentVariable("STANDIN_HOSTS") ?? "";
            foreach (string pair in hosts.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=');
                if (kv.Length == 2 && kv[0].Trim().Equals(uri.Host, StringComparison.OrdinalIgnoreCase))
                    return new Uri("http://" + kv[1].Trim() + uri.PathAndQuery);
            }
            return uri.IsLoopback ? uri : null;
        }

        private async Task Fetch(string address, WWWForm form)
        {
            await Task.Yield();
            Uri target = Map(address);
            if (target == null)
            {
                failure = string.IsNullOrEmpty(address) ? "empty URL" : "cannot reach " + address + " (host not mapped by STANDIN_HOSTS)";
                return;
            }
            try
            {
                HttpResponseMessage response = form == null
                    ? await http.GetAsync(target)
                    : await http.PostAsync(target, new FormUrlEncodedContent(form.fields));
                bytes = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
        }

        private static void ImageSize(byte[] b, out int w, out int h)
        {
            w = h = 8;
            if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                w = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
                h = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
                return;
            }
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8) return;
            int i = 2;
            while (i + 9 < b.Length && b[i] == 0xFF)
            {
                byte marker = b[i + 1];
                int len = b[i + 2] << 8 | b[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = b[i + 5] << 8 | b[i + 6];
                    w = b[i + 7] << 8 | b[i + 8];
                    return;
                }
                i += 2 + len;
            }
        }
    }
}
