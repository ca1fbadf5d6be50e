// Stand-in for Unity's WWW and WWWForm: real HTTP requests (GET, or a form POST).
// The request completes before the constructor returns, so a frame sees it done; a coroutine that
// yields it resumes on the next frame, as it would once Unity's download ended.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
    }

    public class WWW : IDisposable
    {
        static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        byte[] _bytes = new byte[0];

        public string url { get; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public byte[] bytes { get { return _bytes; } }
        public string text { get { return Encoding.UTF8.GetString(_bytes); } }

        public WWW(string url) : this(url, null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            try
            {
                HttpRequestMessage req = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (form != null) req.Content = new FormUrlEncodedContent(form._fields);
                using (HttpResponseMessage res = _client.Send(req))
                {
                    _bytes = res.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (!res.IsSuccessStatusCode) error = (int)res.StatusCode + " " + res.ReasonPhrase;
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException || e is TaskCanceledException || e is UriFormatException)
            {
                error = e.Message;
            }
            isDone = true;
        }

        /// <summary>Puts the downloaded picture into the texture, which takes the picture's size.</summary>
        public void LoadImageIntoTexture(Texture2D tex)
        {
            if (tex != null && !tex.LoadImage(_bytes))
            {
                // Unity shows a failed picture as an 8x8 question-mark texture.
                tex.width = tex.height = 8;
            }
        }

        /// <summary>The bundle that the start registered under the downloaded file's name.</summary>
        public AssetBundle assetBundle { get { return error == null ? AssetBundle.Load(System.IO.Path.GetFileName(new Uri(url).AbsolutePath)) : null; } }

        public void Dispose() { }
    }
}
