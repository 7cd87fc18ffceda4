// The Android host's part of starting the app (stand-in): makes the host on a data folder, starts MainActivity
// through an Intent as Android does, reports the connectivity (with the Wi-Fi SSID, if given), prints the camera
// views, then what arrives for them, and destroys the activity on an empty line. No page script runs here:
// typing on or off presses the Alarm on / off button of every camera's page.
// Usage: dotnet run --project stubs/Launcher -- DATA_FOLDER [WIFI_SSID]
using System;
using Android.App;
using Android.Content;
using Android.Net;
using AlarmPTZ;

var app = new Application(args[0]);
app.StartActivity(new Intent(app, typeof(MainActivity)));
var main = (MainActivity)Application.Activities[0];
var connectivity = new Intent(ConnectivityManager.ConnectivityAction);
if (args.Length > 1)
    connectivity.PutExtra(ConnectivityManager.ExtraExtraInfo, $"\"{args[1]}\"");
app.SendBroadcast(connectivity);
for (int i = 0; i < main.layout.ChildCount; i++)
{
    var view = (MelsadexWebView)main.layout.GetChildAt(i);
    Console.WriteLine($"Camera {view.name}: at {view.Left},{view.Top} size {view.Width}x{view.Height}, loaded {string.Join(" | ", view.Loaded)}");
}
Console.WriteLine("Type on or off to press the pages' Alarm on / off buttons, an empty line to stop");
for (string line; !string.IsNullOrEmpty(line = Console.ReadLine()?.Trim());)
    for (int i = 0; i < main.layout.ChildCount; i++)
    {
        var page = (MyJavascriptRefreshInterface)((MelsadexWebView)main.layout.GetChildAt(i)).Interfaces["AndroidRefresh"];
        if (line == "on")
            page.ToggleAlarmOn();
        else if (line == "off")
            page.ToggleAlarmOff();
    }
main.Finish();
