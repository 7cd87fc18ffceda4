// Stand-in for the Android host (Mono.Android): the web view. It renders nothing and runs no JavaScript:
// every URL given is kept in Loaded and logged; a page load fetches http pages (answering a login challenge
// through the client's OnReceivedHttpAuthRequest) and reports OnPageFinished, or OnReceivedError.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Android.Content;
using Android.Net.Http;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Webkit
{
    public enum MixedContentHandling { AlwaysAllow = 0 }
    public enum ClientError { Connect = -6 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public string UserAgentString { get; set; }
        public MixedContentHandling MixedContentMode { get; set; }
    }

    public class WebView : AbsoluteLayout
    {
        static readonly HttpClient http = new();
        static readonly Dictionary<string, string[]> logins = new();
        readonly List<string> history = new();

        public readonly List<string> Loaded = new();
        public readonly Dictionary<string, Java.Lang.Object> Interfaces = new();
        public WebView(Context context) : base(context) { }
        public WebSettings Settings { get; } = new WebSettings();
        public WebViewClient WebViewClient { get; private set; }
        public string Html { get; private set; }
        /// <summary>
        /// The view's own height, where Android gives the page content's height.
        /// </summary>
        public int ContentHeight => Height;
        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;
        public WebChromeClient WebChromeClient { get; private set; }
        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;
        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => Interfaces[interfaceName] = obj;
        public void SetDownloadListener(IDownloadListener listener) { }
        public void SetInitialScale(int scaleInPercent) { }
        public void ResumeTimers() { }
        public void FreeMemory() { }
        public void ClearCache(bool includeDiskFiles) { }
        public void StopLoading() { }
        public override bool OnTouchEvent(Android.Views.MotionEvent e) => true;
        public bool CanGoBack() => history.Count > 1;
        /// <summary>
        /// Only drops the last history entry; no page is loaded and no OnPageFinished follows,
        /// unlike Android.
        /// </summary>
        public void GoBack() => history.RemoveAt(history.Count - 1);

        public void SetHttpAuthUsernamePassword(string host, string realm, string username, string password)
        {
            lock (logins) logins[host + "/" + realm] = new[] { username, password };
        }

        public string[] GetHttpAuthUsernamePassword(string host, string realm)
        {
            lock (logins) return logins.GetValueOrDefault(host + "/" + realm);
        }

        /// <summary>
        /// Fetching and the client callbacks happen on the calling thread before LoadUrl returns;
        /// Android loads asynchronously and calls the client later on the UI thread.
        /// </summary>
        public void LoadUrl(string url)
        {
            Keep(url);
            if (url.StartsWith("javascript:"))
                return;
            history.Add(url);
            if (url.StartsWith("http"))
                Fetch(url, null, null);
            else
                WebViewClient?.OnPageFinished(this, url);
        }

        /// <summary>
        /// The base URL goes into history, where Android would use historyUrl.
        /// </summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Keep(baseUrl);
            Html = data;
            history.Add(baseUrl);
            WebViewClient?.OnPageFinished(this, baseUrl);
        }

        void Keep(string url)
        {
            Log.Info("WebView", $"{Settings.UserAgentString}: {url}");
            lock (Loaded) Loaded.Add(url);
        }

        internal void Fetch(string url, string username, string password)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (username != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
            try
            {
                using var response = http.Send(request);
                var realm = response.Headers.WwwAuthenticate.FirstOrDefault()?.Parameter?.Split('"')[1];
                if (response.StatusCode == HttpStatusCode.Unauthorized && WebViewClient != null)
                    WebViewClient.OnReceivedHttpAuthRequest(this, new HttpAuthHandler(this, url), request.RequestUri.Host, realm);
                else
                    WebViewClient?.OnPageFinished(this, url);
            }
            catch (HttpRequestException e)
            {
                WebViewClient?.OnReceivedError(this, ClientError.Connect, e.Message, url);
            }
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) => null;
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;
        public virtual void OnReceivedClientCertRequest(WebView view, ClientCertRequest request) => request.Cancel();
        public virtual void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm) => handler.Cancel();
        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error) => handler.Cancel();
        public virtual void OnLoadResource(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
        public virtual void OnScaleChanged(WebView view, float oldScale, float newScale) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnConsoleMessage(ConsoleMessage consoleMessage) => false;
        public virtual bool OnJsConfirm(WebView view, string url, string message, JsResult result) => false;
    }

    public class ConsoleMessage : Java.Lang.Object
    {
        readonly string message, sourceId;
        readonly int lineNumber;

        public ConsoleMessage(string message, string sourceId, int lineNumber)
        {
            this.message = message;
            this.sourceId = sourceId;
            this.lineNumber = lineNumber;
        }

        public string Message() => message;
        public string SourceId() => sourceId;
        public int LineNumber() => lineNumber;
    }

    public class HttpAuthHandler : Java.Lang.Object
    {
        readonly WebView view;
        readonly string url;

        internal HttpAuthHandler(WebView view, string url)
        {
            this.view = view;
            this.url = url;
        }

        public void Proceed(string username, string password) => view.Fetch(url, username, password);
        public void Cancel() => Log.Info("WebView", "login refused for " + url);
    }

    // Handed in by the web view's engine, which this stand-in does not have: a test plays it.
    public class SslErrorHandler : Java.Lang.Object
    {
        protected SslErrorHandler(IntPtr javaReference, JniHandleOwnership transfer) { }
        public virtual void Proceed() { }
        public virtual void Cancel() { }
    }

    public class JsResult : Java.Lang.Object
    {
        protected JsResult(IntPtr javaReference, JniHandleOwnership transfer) { }
        public virtual void Confirm() { }
        public virtual void Cancel() { }
    }

    public abstract class ClientCertRequest : Java.Lang.Object
    {
        public abstract void Cancel();
    }

    public interface IDownloadListener
    {
        void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength);
    }

    public interface IWebResourceRequest
    {
        string Method { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, int statusCode, string reasonPhrase, IDictionary<string, string> responseHeaders, Stream data)
        {
            StatusCode = statusCode;
            ResponseHeaders = responseHeaders;
        }

        public int StatusCode { get; }
        public IDictionary<string, string> ResponseHeaders { get; }
    }

    // Cookies by host, as the page's script sets them.
    public class CookieManager : Java.Lang.Object
    {
        readonly Dictionary<string, Dictionary<string, string>> cookies = new();
        public static CookieManager Instance { get; } = new CookieManager();

        /// <summary>
        /// Only the first name=value pair is kept, keyed by host alone: path, expiry and the other
        /// attributes are dropped. GetCookie therefore returns every cookie of the host, whatever
        /// the URL's path.
        /// </summary>
        public void SetCookie(string url, string value)
        {
            var pair = value.Split(';')[0].Split('=', 2);
            lock (cookies)
            {
                var host = new Uri(url).Host;
                if (!cookies.ContainsKey(host))
                    cookies[host] = new();
                cookies[host][pair[0].Trim()] = pair[1];
            }
        }

        public string GetCookie(string url)
        {
            lock (cookies)
                return cookies.TryGetValue(new Uri(url).Host, out var values) ? string.Join("; ", values.Select(p => p.Key + "=" + p.Value)) : null;
        }
    }
}
