/*
 * Polls a camera over HTTP with its login and turns each reply into Android broadcasts that carry
 * the camera's uuid. GetNewInstance only builds the object. Start creates the client and the
 * cancellation source and launches poll as an async loop that runs on its own, so Start must run
 * before stopAlarm, which cancels that source. bStarted, bAlarm and count persist across
 * iterations: "Init Ok" goes out once, and ALARM fires on a change of state rather than while the
 * alarm stays on.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;

namespace AlarmPTZ
{
    // Watches a camera's alarm input: polls <camera page>/alarm ("1" active, "0" idle) and broadcasts
    // "ALARM" on each rise to 1 and "MESSAGE" for its state, both with the camera's uuid as "ALARM".
    class Request
    {
        public const string STATUSCODE = "STATUSCODE";
        /// <summary>
        /// Pause in milliseconds after each poll, shared by every instance, so one cycle lasts the
        /// request time plus 2000 ms.
        /// </summary>
        internal static int period = 2000;
        private Context context;
        private IOSignal cam;
        private bool bLocal;
        private HttpClient client;
        private CancellationTokenSource cancel;
        private bool bStarted;
        private bool bAlarm;
        private int count;

        // with bCheck, only where the page left the alarm on (its cookie)
        public static Request GetNewInstance(Context context, bool bService, IOSignal cam, bool bLocal, bool bCheck)
        {
            var state = MyJavascriptRefreshInterface.getcookievalue(cam.getUrl(bLocal, false), MyJavascriptRefreshInterface.cookieAlarmState);
            // With bCheck false the cookie is read but ignored, and an instance is always
            // returned.
            if (bCheck && state != MyJavascriptRefreshInterface.toggleAlarmOn)
                return null;
            return new Request { context = context, cam = cam, bLocal = bLocal };
        }

        public void Start()
        {
            client = new HttpClient(new HttpClientHandler { Credentials = new NetworkCredential(cam.login, cam.password), PreAuthenticate = true });
            cancel = new CancellationTokenSource();
            poll(cancel.Token);
        }

        public void stopAlarm()
        {
            // Cancelling makes the pending GetAsync or Delay throw, which ends the loop in the
            // outer catch. The -200 message then tells receivers that polling stopped.
            cancel.Cancel();
            send("MESSAGE", "Init Ok", -200);
        }

        private async void poll(CancellationToken token)
        {
            try
            {
                while (true)
                {
                    try
                    {
                        using var response = await client.GetAsync(cam.getUrl(bLocal, false) + "/alarm", token);
                        if (!response.IsSuccessStatusCode)
                            send("MESSAGE", response.ReasonPhrase, (int)response.StatusCode);
                        else
                        {
                            // Only a body of "1" after trimming counts as active; "0", an empty
                            // body or anything else reads as idle.
                            var bActive = (await response.Content.ReadAsStringAsync(token)).Trim() == "1";
                            if (!bStarted)
                                send("MESSAGE", "Init Ok", 200);
                            bStarted = true;
                            // Fires on the change from idle to active, so the replies 0,1,1,0,1
                            // send ALARM twice, with counts 1 and 2.
                            if (bActive && !bAlarm)
                                send("ALARM", "1", ++count);
                            bAlarm = bActive;
                        }
                    }
                    catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException && !token.IsCancellationRequested)
                    {
                        // Reached for network errors and for a TaskCanceledException while the
                        // token is still live, as on an HttpClient timeout. Code 0 means no HTTP
                        // status. A cancel skips this filter.
                        send("MESSAGE", ex.Message, 0);
                    }
                    await Task.Delay(period, token);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void send(string action, string message, int code)
        {
            var intent = new Intent(action);
            intent.PutExtra("ALARM", cam.uuid);
            intent.PutExtra("MESSAGE", message);
            // ALARM intents carry the running count under "ALARM_COUNT" and MESSAGE intents carry
            // the status under STATUSCODE.
            intent.PutExtra(action == "ALARM" ? "ALARM_COUNT" : STATUSCODE, code);
            context.SendBroadcast(intent);
        }
    }
}
