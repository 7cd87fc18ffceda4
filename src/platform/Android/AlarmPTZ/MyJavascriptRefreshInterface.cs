/*
 * Bridges a camera page's JavaScript to the app. The exported methods let the page read the
 * camera's name, the alarm menu labels and the view mode. They also let it start or stop the
 * alarm, maximize or restore the view, refresh, download and set its height. The same object also
 * serves as a runnable that refreshes the view. Calls that touch views or the activity are sent to
 * the UI thread, and plain getters answer directly.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Net;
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
    public class MyJavascriptRefreshInterface : Java.Lang.Object, IRunnable

    {
        /// <summary>
        /// Cookie name and toggle labels shared with the page. MenuString sends them in this order.
        /// </summary>
        public static string cookieAlarmState = "bAlarmState";
        public static string toggleAlarmOn = "On";
        public static string toggleAlarmOff = "Off";
        public static string cookieRotate = "rotate";
        
        MainActivity UIactivity;
        MelsadexWebView CameraView;
        
        public MyJavascriptRefreshInterface(MainActivity activity, MelsadexWebView cameraView)
        {
            CameraView = cameraView;
            UIactivity = activity;
        }

        /// <summary>
        /// Splits the cookie header on ";" and returns the text after the first "=" of the first
        /// part that contains name anywhere. For "a=1; bAlarmState=On" and name "bAlarmState" this
        /// gives "On". It returns "" when no cookie is set or no part matches.
        /// </summary>
        public static string  getcookievalue(string url, string name)
        {
            string cookie = CookieManager.Instance.GetCookie(url);
            if (cookie != null)
            {
                var cookies = cookie.Split(";");
                foreach (var c in cookies)
                {
                    if (c.Contains( name))
                    {
                        return c.Split("=")[1];
                    }

                }
            }
            return "";
            
        }

        /// <summary>
        /// Used when this object is posted as a runnable: the refresh is moved onto the UI thread.
        /// </summary>
        public void Run()
        {
            UIactivity.RunOnUiThread(() =>
            {
                CameraView.Refresh(UIactivity);
            });
        }


        /// <summary>
        /// JavaScript calls these methods on a WebView thread, not the UI thread, which is why
        /// every method that acts on a view goes through RunOnUiThread.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("MenuString")]
        public string MenuString()
        {
            JSONArray menu = new JSONArray();
            menu.Put(cookieAlarmState);
            menu.Put(toggleAlarmOn);
            menu.Put(toggleAlarmOff);
            // For example, with the current fields this gives a JSON array of three strings:
            // cookie name, on label, off label.
            return menu.ToString();
        }

        [Android.Webkit.JavascriptInterface]
        [Export("GetCamName")]
        public string GetCamName()
        {
            return   CameraView.cam.name ;
        }

        [Android.Webkit.JavascriptInterface]
        [Export("ToggleAlarmOn")]
        public void ToggleAlarmOn()
        {
            UIactivity.RunOnUiThread(() =>
            {
                CameraView.startAlarmRequest(false);
            });
        }

        [Android.Webkit.JavascriptInterface]
        [Export("ToggleAlarmOff")]
        public void ToggleAlarmOff()
        {
            UIactivity.RunOnUiThread(() =>
            {
                CameraView.stopAlarmRequest();
            });
        }

        [Android.Webkit.JavascriptInterface]
        [Export("Maximize")]
        public void Maximize()
        {
            UIactivity.RunOnUiThread(() =>
            {
                UIactivity.Maximize(CameraView);
            });
        }

        [Android.Webkit.JavascriptInterface]
        [Export("getFullScreen")]
        public bool getFullScreen()
        {
            // The page is always told it runs full screen.
            return true;
        }

        [Android.Webkit.JavascriptInterface]
        [Export("isGraphwebApp")]
        public bool isGraphwebApp()
        {
            return CameraView.isGraphToWeb();
        }

        [Android.Webkit.JavascriptInterface]
        [Export("Restore")]
        public void Restore()
        {
            UIactivity.RunOnUiThread(() =>
            {
                UIactivity.Restore(CameraView);
            });
        }

        [Android.Webkit.JavascriptInterface]
        [Export("Refresh")]
        public void Refresh()
        {
            UIactivity.RunOnUiThread(() =>
            {
                CameraView.Refresh(UIactivity);
            });
        }

        [Android.Webkit.JavascriptInterface]
        [Export("Download")]
        public void Download(string url, int rotation)
        {
            UIactivity.RunOnUiThread(() =>
            {
                CameraView.DownloadStart(url, rotation);
            });
        }

        [Android.Webkit.JavascriptInterface]
        [Export("setHeight")]
        public void SetHeight(int height)
        {
            UIactivity.RunOnUiThread(() =>
            {
                CameraView.setHeight(height);
            });
        }
    }
}
