/*
 * Drives a camera web view's page life cycle: after each load it pushes the screen density into
 * the page, asks for credentials when the camera has no login, and then notifies the view. It
 * answers CORS preflight requests locally and handles HTTP authentication by reusing saved
 * credentials or showing a dialog. It turns load errors into a bundled retry page. Credentials
 * flow between the camera's camParam, the WebView's own credential store and the dialog, and the
 * auth state lives in Count and bRemember.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using AlarmDevice;
using Android.Widget;
using Java.Lang;
using Org.Json;

namespace AlarmPTZ
{
   public class MelsadexWebViewClient : Android.Webkit.WebViewClient
    {

        /// <summary>
        /// Set from the dialog's checkbox. While true, stored credentials are reused however many
        /// requests have come in.
        /// </summary>
        public bool bRemember = false;
        public MelsadexWebView Wview;
        /// <summary>
        /// Counts auth requests since the last OK in the dialog. The first two requests may reuse
        /// stored credentials, and the third one shows the dialog.
        /// </summary>
        int Count;
        int Contheight;
        int Docheight;

        public MelsadexWebViewClient(MainActivity mainActivity, MelsadexWebView view) : base()
        {
            Count = 0;
            Wview = view;

        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            MelsadexWebView cameraView = (MelsadexWebView)view;
            base.OnPageFinished(view, url);

            Contheight = view.Height;
            Docheight = view.ContentHeight;

            ActivityVerification.LogDebug("PageFinished :", url);
            // Calls the page's updateDensity function with the density passed as a quoted string.
            string command = "javascript:updateDensity('" + MainActivity.density + "')";
            view.LoadUrl(command);
            checkPassword(view);
            cameraView.pageFinished();
        }

        private void checkPassword(Android.Webkit.WebView view)
        {
            // The runnable is posted to the view's queue and then runs Authorize on the UI thread,
            // so the prompt opens only after the page has finished.
            if (Wview.cam.login == "")
                view.Post(new MyJavascriptCredentialsInterface((MainActivity)view.Context, Wview));
        }


        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
        {
            // Returning true tells the WebView the app handles the URL, so navigations inside the
            // view never load on their own.
            return true;
        }

        public override Android.Webkit.WebResourceResponse ShouldInterceptRequest(Android.Webkit.WebView WebView, string url)
        {
            return null;
        }

        public override Android.Webkit.WebResourceResponse ShouldInterceptRequest(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request)
        {
            MelsadexWebView cameraView = (MelsadexWebView)view;
            // In graph-to-web mode the preflight is passed on to the network. Otherwise it is
            // answered here, allowing the camera's baseUrl as origin with credentials, and Max-Age
            // 600 lets the preflight be cached for ten minutes.
            if (!cameraView.isGraphToWeb() && request.Method.Equals("OPTIONS", StringComparison.OrdinalIgnoreCase))
            {
                string sAddr = cameraView.baseUrl;
                string date = DateTime.Now.ToString("ddd, dd MMM yyy HH:mm:ss GMT");
                Dictionary<string, string> dictionary = new Dictionary<string, string> {
                        { "Connection", "close" },
                        { "Content-Type", "text/plain"},
                        { "Date", date },
                        { "Access-Control-Allow-Origin", sAddr },
                        { "Access-Control-Allow-Methods", "GET, POST, DELETE, PUT, OPTIONS" },
                        { "Access-Control-Max-Age", "600" },
                        { "Access-Control-Allow-Credentials", "true"},
                        { "Access-Control-Allow-Headers", "accept, authorization, Content-Type" },
                        { "Via", "1.1 vegur" }
                    };

                // A null data stream gives an empty body with status 200.
                return new Android.Webkit.WebResourceResponse("text/plain", "UTF-8", 200, "OK", dictionary, null);

            }


            return base.ShouldInterceptRequest(view, request);
        }


        public override void OnReceivedClientCertRequest(Android.Webkit.WebView view, Android.Webkit.ClientCertRequest request)
        {
            Stream fileStream = view.Context.Assets.Open("AlarmS.cer");
            var cert = (Java.Security.Cert.X509Certificate)Java.Security.Cert.CertificateFactory.GetInstance("X509").GenerateCertificate(fileStream);

            // Decode the cert.
            var certChain = new Java.Security.Cert.X509Certificate[] { cert };

            byte[] certBytes = null;
            
            using (var reader = new StreamReader(view.Context.Assets.Open("AlarmS.cer")))
            using (var memstream = new MemoryStream())
            {
                reader.BaseStream.CopyTo(memstream);
                certBytes = memstream.ToArray();
            }

            var x509Certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(certBytes);
            var privateKey = x509Certificate.PrivateKey;

            request.Cancel();

        }

        public override void OnReceivedHttpAuthRequest(Android.Webkit.WebView Wview, Android.Webkit.HttpAuthHandler handler, string host, string realm)
        {
            MelsadexWebView cameraView = (MelsadexWebView)Wview;
            camParam cam = cameraView.cam;
            // Counted before any branch, so the dialog text shows which attempt this is.
            Count++;

            // A camera with neither login nor password is given fixed defaults. These are saved,
            // stored in the WebView and sent without asking the user.
            if (cam.login == "" && cam.password == "")
            {
                cam.login = "root";
                cam.password = "admin";
                cam.realm = realm;
                cam.save(Wview.Context, cam.fullclassname);
                Wview.SetHttpAuthUsernamePassword(host, cam.realm, cam.login, cam.password);
                handler.Proceed(cam.login, cam.password);

                return;
            }
            string[] credentials = Wview.GetHttpAuthUsernamePassword(host, realm);

            // With Count 1 or 2, or with bRemember set, the stored pair is sent only if it still
            // matches the camera's current login and password. A mismatch falls through to the
            // dialog.
            if (bRemember || Count < 3)
            {
                if (credentials != null && credentials[0] == cam.login && credentials[1] == cam.password)
                {
                    ActivityVerification.LogDebug("OnReceivedHttpAuthRequest", "essai " + Count);
                    handler.Proceed(credentials[0], credentials[1]);
                    return;
                }
            }

            LayoutInflater inflater = LayoutInflater.From(Wview.Context);
            View view = inflater.Inflate(Resource.Layout.mydialog, null);

            // Create the builder with the custom view
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(Wview.Context);

            TextView logo = view.FindViewById<TextView>(Resource.Id.logo);
            TextView tvHost = view.FindViewById<TextView>(Resource.Id.host);
            tvHost.Text = "The server " + host + " is asking for your user name and password(" + Count + "). The server reports that it is from " + realm;
            EditText login = view.FindViewById<EditText>(Resource.Id.login);
            login.Text = cam.login;
            EditText password = view.FindViewById<EditText>(Resource.Id.password);
            password.Text = cam.password;
            CheckBox chkBox = view.FindViewById<CheckBox>(Resource.Id.remember_chkbox);
            chkBox.Checked = bRemember;

            // A long press on the logo flips the password-variation bit, so the password field
            // switches between hidden and shown text.
            logo.LongClick += delegate
            {
                if ((password.InputType & Android.Text.InputTypes.TextVariationPassword) == Android.Text.InputTypes.TextVariationPassword)
                {
                    password.InputType = password.InputType ^ Android.Text.InputTypes.TextVariationPassword;
                    password.InputType = password.InputType | Android.Text.InputTypes.Null;
                }
                else
                {
                    password.InputType = password.InputType ^ Android.Text.InputTypes.Null;
                    password.InputType = password.InputType | Android.Text.InputTypes.TextVariationPassword;
                }
            };

            builder.SetView(view);
            // The dialog cannot be dismissed, so the handler always gets either Proceed or the
            // base handling.
            builder.SetCancelable(false).SetPositiveButton("OK", delegate {
                cam.login = login.Text;
                cam.password = password.Text;
                cam.realm = realm;


                // The camera's fields are updated either way. The WebView store and the saved
                // settings change only when the box is checked.
                bRemember = chkBox.Checked;
                if (bRemember)
                {
                    Wview.SetHttpAuthUsernamePassword(host, cam.realm, cam.login, cam.password);

                    cam.save(Wview.Context, cam.fullclassname);
                }
                handler.Proceed(cam.login, cam.password);
                // Resetting the counter gives the next auth request two automatic retries again.
                Count = 0;
            }).SetNegativeButton("Cancel", delegate {
                // The base implementation cancels the request, so the page load fails
                // authentication.
                base.OnReceivedHttpAuthRequest(Wview, handler, host, realm);
            });
            Android.App.AlertDialog dialog = builder.Create();
            dialog.Show();


        }
        public override void OnReceivedSslError(Android.Webkit.WebView view, Android.Webkit.SslErrorHandler handler, Android.Net.Http.SslError error)
        {
            // Any certificate error waits on the user: Continue proceeds with the load and Cancel
            // stops it.
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(view.Context);
            builder.SetMessage("The certificate of " + error.Url + " is not trusted. Continue anyway?");
            builder.SetCancelable(false).SetPositiveButton("Continue", (senderAlert, args) => {
                handler.Proceed();
            }).SetNegativeButton("Cancel", (senderAlert, args) => {
                handler.Cancel();
            });
            builder.Create().Show();
        }

        public override void OnLoadResource(Android.Webkit.WebView webview, string url)
        {

            ActivityVerification.LogDebug("LoadResource :", url);
        }

        public override void OnReceivedError(Android.Webkit.WebView view, Android.Webkit.ClientError errorCode, string description, string failingUrl)
        {
            MelsadexWebView cameraView = (MelsadexWebView)view;
            // The failed load is stopped, and the view goes back one step when there is history,
            // before the retry page replaces the content.
            view.StopLoading();
            if (view.CanGoBack())
            {
                view.GoBack();
            }
            string html;
            using (var sr = new StreamReader(global::Android.App.Application.Context.Assets.Open("html/retry.html")))
            {
                html = sr.ReadToEnd();
            }

            // The camera's baseUrl is used as the base, so relative links in retry.html resolve
            // against the camera. A null MIME type loads it as HTML.
            view.LoadDataWithBaseURL(cameraView.baseUrl, html, null, null, null);
            base.OnReceivedError(view, errorCode, description, failingUrl);
        }

        public override void OnScaleChanged(Android.Webkit.WebView view, float oldScale, float newScale)
        {
            base.OnScaleChanged(view, oldScale, newScale);

        }
    }
}
