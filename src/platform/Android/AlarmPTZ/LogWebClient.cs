using System.IO;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AlarmDevice;
using Java.Interop;
using Java.Lang;
using Org.Json;

namespace AlarmPTZ
{
    // Le code JavaScript utilise window.console.log pour afficher des message de log
    // Pour capturer ces message côté JAVA, on crée un WebChromeClient qui transfère ces messages dans l'outil de debuggage de Xamarin
    // C'est un peu comme la sortie debug dans Visual Studio
    public class LogWebClient : WebChromeClient
    {
        public override bool OnConsoleMessage(ConsoleMessage cm)
        {
            ActivityVerification.LogDebug("MyApplication", cm.Message() + " -- From line " + cm.LineNumber() + " of " + cm.SourceId());

            // Returning true marks the message as handled, so WebView does not log it a second
            // time.
            return true;
        }

        /// <summary>
        /// Returning true means this dialog settles result. OK, CANCEL and dismissal each call
        /// Confirm or Cancel, so the page's confirm() always gets an answer.
        /// </summary>
        public override bool OnJsConfirm(WebView view, string url, string message, JsResult result)
        {
            // Assumes this client is attached only to MelsadexWebView instances.
            MelsadexWebView cameraView = (MelsadexWebView)view;
            Android.App.AlertDialog alert = new Android.App.AlertDialog.Builder(view.Context).Create();
            alert.SetTitle(cameraView.name);
            alert.SetMessage(message);
            alert.SetButton("OK", (s, ev) => {
                result.Confirm();
            });
            alert.SetButton2("CANCEL", (s, ev) => {
                result.Cancel();
            });
            alert.CancelEvent += (s, ev) => {
                result.Cancel();
            };
            alert.Show();
            return true;
        }
    }
}
