/*
 * Registers one file with the Android media scanner and broadcasts progress. Scanfile first
 * broadcasts the path with no media id, then connects. The connection callback scans the path. On
 * completion the stored description is written to the new media row, a second broadcast carries
 * the row id (or an empty id on failure), and the connection is closed. Each instance serves a
 * single file.
 */
using Android.Content;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Util;
using AlarmDevice;
using Java.IO;
using Java.Lang;
using System;

namespace AlarmPTZ
{
    class MediaScannerClient: Java.Lang.Object,  MediaScannerConnection.IMediaScannerConnectionClient
    {
        private Context context;
        private string path;
        private string description;
        private string tag;
        /// <summary>
        /// Only index 1, the Description column, is used, as the key of the update after scanning.
        /// </summary>
        private string[] projection = new string[] { MediaStore.Images.Media.InterfaceConsts.BucketDisplayName,
        MediaStore.Images.Media.InterfaceConsts.Description,
        MediaStore.Images.Media.InterfaceConsts.DisplayName,
        MediaStore.Images.Media.InterfaceConsts.Title };
        MediaScannerConnection mediaScanner;
        int theme;

        public MediaScannerClient(Context context, string path, string tagmake, string desc, int themeValue)
        {
            this.context = context;
            this.path = path;
            this.description = desc;
            this.tag = tagmake;
            this.theme = themeValue;
        }

        internal void Scanfile()
        {

            // This first broadcast goes out before scanning with a null media id, so listeners can
            // tell it apart from the final one.
            sendIntent(context, path, null, description, theme, tag);
            mediaScanner = new MediaScannerConnection(context, this);
            mediaScanner.Connect();
        }

        public void OnMediaScannerConnected()

        {
            // Called by the connection once Connect succeeds. A null MIME type leaves the scanner
            // to infer the type from the file.
            mediaScanner.ScanFile(path, null);
        }

        public void OnScanCompleted(string name, Android.Net.Uri uri)
        {
            if (uri != null)
            {
                ContentResolver contentResolver = context.ContentResolver;
                ContentValues values = new ContentValues();
                // Writes the description into the scanned row so that gallery queries return it.
                values.Put(projection[1], this.description);
                contentResolver.Update(uri, values, null, null);

                Log.Info("ExternalStorage", "Scanned " + name + ":");
                Log.Info("ExternalStorage", "-> uri=" + uri);
                // The media id sent is the Uri's last segment, the row id in the media store.
                sendIntent(context, name, uri.LastPathSegment, description, theme, tag);
            }
            else
            {
                sendIntent(context, name, "", description, theme, tag);
                ActivityVerification.LogDebug("OnScanCompleted", "Failed to scan = " + name);
            }

            if (mediaScanner != null)
                mediaScanner.Disconnect();
        }

        /// <summary>
        /// Broadcasts the scan status with the keys from Constants. mediaId is null for the
        /// pre-scan notice, empty after a failed scan, and the row id after success.
        /// </summary>
        public static void sendIntent(Context context, string path, string mediaId, string description, int theme, string tag)
        {
            var mediaScannerIntent = new Intent(Constants.NOTIFICATION_BROADCAST_SCANCOMPLETED);
            mediaScannerIntent.PutExtra(Constants.BROADCAST_MEDIA_SUCCESS, mediaId);
            mediaScannerIntent.PutExtra(Constants.BROADCAST_MEDIA_PATH, path);
            mediaScannerIntent.PutExtra(Constants.BROADCAST_MEDIA_DESC, description);
            mediaScannerIntent.PutExtra(Constants.BROADCAST_MEDIA_COLOR, theme);
            mediaScannerIntent.PutExtra(Constants.BROADCAST_MEDIA_TAG, tag);
            context.SendBroadcast(mediaScannerIntent);

        }
    }
}
