// Stand-in for Unity's web requests (WWW, WWWForm, UnityWebRequest). Nothing reaches the network:
// the game's own servers are not rebuilt. A request to one of the game's own hosts (*.example) is
// answered from a file under stubs/web/<host>/ named after the last part of its path, and the time
// servers answer from the clock; any other request fails as an unreachable host does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly Dictionary<string, string> m_fields = new Dictionary<string, string>();
        /// <summary>
        /// A second field with the same name replaces the first here; Unity's WWWForm keeps both
        /// and sends each.
        /// </summary>
        public void AddField(string fieldName, string value) => m_fields[fieldName] = value;
        public void AddField(string fieldName, int i) => m_fields[fieldName] = i.ToString(CultureInfo.InvariantCulture);
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly WebAnswer m_answer;
        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form) { this.url = url; m_answer = WebServers.Request(url, form); }
        public string url { get; }
        public bool isDone => m_answer.done;
        public string error => m_answer.done ? m_answer.error : null;
        public string text => m_answer.done ? m_answer.text ?? "" : "";
        public Dictionary<string, string> responseHeaders => m_answer.done ? m_answer.headers : new Dictionary<string, string>();
        public override bool keepWaiting => !m_answer.done;
        public void Dispose() { }
    }

    /// <summary>The answer of a stand-in server, which arrives a frame after the request.</summary>
    internal class WebAnswer
    {
        public bool done;
        public string error, text;
        public Dictionary<string, string> headers = new Dictionary<string, string>();
        public long code;
    }

    internal static class WebServers
    {
        static string Folder => Path.Combine(Path.GetDirectoryName(Resources.RootFolder), "stubs", "web");

        internal static WebAnswer Request(string url, WWWForm form)
        {
            var answer = new WebAnswer();
            Engine.After(Engine.FrameTime, () => Answer(url, form, answer));
            return answer;
        }

        static void Answer(string url, WWWForm form, WebAnswer a)
        {
            a.done = true;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.Host.EndsWith(".example"))
            {
                a.error = "Cannot resolve destination host";
                return;
            }
            a.headers["Date"] = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
            string name = uri.Segments.Last();
            if (uri.Host.StartsWith("time") && name == "gettime.php")
            {
                a.code = 200;
                a.text = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                return;
            }
            string file = Path.Combine(Folder, uri.Host, name);
            if (!File.Exists(file))
            {
                a.code = 404;
                a.error = "404 Not Found";
                return;
            }
            a.code = 200;
            a.text = File.ReadAllText(file);
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal WebAnswer m_answer;
        public string text => m_answer != null && m_answer.done ? m_answer.text ?? "" : "";
    }

    public class UnityWebRequest : IDisposable
    {
        readonly string m_url;
        readonly WWWForm m_form;
        WebAnswer m_answer;
        UnityWebRequest(string url, WWWForm form) { m_url = url; m_form = form; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, null);
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, formData ?? new WWWForm());
        /// <summary>
        /// The timeout is stored but never read: every request here is answered on the next frame
        /// whatever its timeout, while Unity aborts a request once its timeout passes.
        /// </summary>
        public int timeout { get; set; }
        public string url => m_url;
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public AsyncOperation Send() => SendWebRequest();
        public AsyncOperation SendWebRequest()
        {
            m_answer = WebServers.Request(m_url, m_form);
            downloadHandler.m_answer = m_answer;
            var op = new WaitAnswer(m_answer);
            return op;
        }
        public bool isDone => m_answer != null && m_answer.done;
        public bool isError => isNetworkError;
        public bool isNetworkError => m_answer != null && m_answer.done && m_answer.code == 0;
        public string error => m_answer != null && m_answer.done ? m_answer.error : null;
        public void Dispose() { }

        /// <summary>An operation that is done when the answer has come.</summary>
        class WaitAnswer : AsyncOperation
        {
            readonly WebAnswer m_a;
            /// <summary>
            /// The progress stays 0 even after the answer has come; Unity's request operation
            /// reaches 1 when it is done.
            /// </summary>
            public WaitAnswer(WebAnswer a) { m_a = a; m_progress = 0; }
            internal override bool Done => m_a.done;
        }
    }
}
