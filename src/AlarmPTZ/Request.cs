using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using Android.Content;

namespace AlarmPTZ
{
    // Watches a camera's alarm input: polls <camera page>/alarm ("1" active, "0" idle) and broadcasts
    // "ALARM" on each rise to 1 and "MESSAGE" for its state, both with the camera's uuid as "ALARM".
    class Request
    {
        public const string STATUSCODE = "STATUSCODE";
        internal static int period = 2000;
        private Context context;
        private IOSignal cam;
        private bool bLocal;
        private HttpClient client;
        private Timer timer;
        private bool bStarted;
        private bool bAlarm;
        private int count;

        // with bCheck, only where the page left the alarm on (its cookie)
        public static Request GetNewInstance(Context context, bool bService, IOSignal cam, bool bLocal, bool bCheck)
        {
            var state = MyJavascriptRefreshInterface.getcookievalue(cam.getUrl(bLocal, false), MyJavascriptRefreshInterface.cookieAlarmState);
            if (bCheck && state != MyJavascriptRefreshInterface.toogleAlarmOn)
                return null;
            return new Request { context = context, cam = cam, bLocal = bLocal };
        }

        public void Start()
        {
            client = new HttpClient(new HttpClientHandler { Credentials = new NetworkCredential(cam.login, cam.password), PreAuthenticate = true });
            timer = new Timer(poll, null, 0, period);
        }

        public void stopAlarm()
        {
            lock (this)
            {
                timer.Dispose();
                timer = null;
            }
            send("MESSAGE", "Init Ok", -200);
        }

        private void poll(object state)
        {
            lock (this)
            {
                if (timer == null)
                    return;
                try
                {
                    using var response = client.GetAsync(cam.getUrl(bLocal, false) + "/alarm").Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        send("MESSAGE", response.ReasonPhrase, (int)response.StatusCode);
                        return;
                    }
                    var bActive = response.Content.ReadAsStringAsync().Result.Trim() == "1";
                    if (!bStarted)
                        send("MESSAGE", "Init Ok", 200);
                    bStarted = true;
                    if (bActive && !bAlarm)
                        send("ALARM", "1", ++count);
                    bAlarm = bActive;
                }
                catch (Exception ex)
                {
                    send("MESSAGE", ex.InnerException?.Message ?? ex.Message, 0);
                }
            }
        }

        private void send(string action, string message, int code)
        {
            var intent = new Intent(action);
            intent.PutExtra("ALARM", cam.uuid);
            intent.PutExtra("MESSAGE", message);
            intent.PutExtra(action == "ALARM" ? "ALARM_COUNT" : STATUSCODE, code);
            context.SendBroadcast(intent);
        }
    }
}
