/*
 * A runnable posted to a camera web view's queue that makes the activity's UI thread call
 * Authorize on that view with the activity.
 */
using System;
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
    public class MyJavascriptCredentialsInterface : Java.Lang.Object, IRunnable
    {

        MainActivity UIactivity;
        MelsadexWebView CameraView;
        public MyJavascriptCredentialsInterface(MainActivity activity, MelsadexWebView cameraView)
        {
            UIactivity = activity;
            CameraView = cameraView;
        }

        public void Run()
        {
            UIactivity.RunOnUiThread(() =>
            {
                CameraView.Authorize(UIactivity);
            });
        }
    }


}
