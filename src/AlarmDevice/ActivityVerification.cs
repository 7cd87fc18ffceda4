/*
 * Passes a tag and message through to the Android debug log.
 */
using Android.Util;

namespace AlarmDevice
{
    public class ActivityVerification
    {
        public static void LogDebug(string tag, string text)
        {
            Log.Debug(tag, text);
        }
    }
}
