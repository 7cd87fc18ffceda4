/*
 * Names the broadcast action and the extra keys that MediaScannerClient.sendIntent uses to
 * announce a scanned snapshot's path, media id, description, color and tag.
 */
using Android.Content;
using Android.Database;
using Android.Media;
using Android.Views;

namespace AlarmPTZ
{
	class Constants
	{
		public const string NOTIFICATION_BROADCAST_SCANCOMPLETED = "AlarmMessaging1.Notification.ScanCompleted";
        public const string BROADCAST_MEDIA_PATH = "media_path";
        public const string BROADCAST_MEDIA_DESC = "media_desc";
        public const string BROADCAST_MEDIA_COLOR = "media_color";
        public const string BROADCAST_MEDIA_TAG = "media_tag";
        public const string BROADCAST_MEDIA_SUCCESS = "media_success";
    }
}
