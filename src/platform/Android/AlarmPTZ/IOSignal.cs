/*
 * Adds URL building and slot upkeep to camParam for cameras stored as numbered entries in the
 * private "Camera" preferences. Move and Delete read entries with Create and rewrite them under
 * new indexes through save. Delete then removes the freed last slot. Each save or delete opens one
 * editor and commits it at once, and every slot is read before it is overwritten.
 */
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AlarmDevice;

namespace AlarmPTZ
{
    public class IOSignal : camParam
    {


        public IOSignal(Android.Content.Context applicationContext, int camNb) : base(applicationContext, camNb)
        {

        }


        /// <summary>
        /// Picks the scheme and host of either the local or the remote address. With bBase false,
        /// "/" and name are appended, so the base form is only scheme plus host.
        /// </summary>
        public string getUrl(bool bLocal, bool bBase)
        {
            if (bLocal)
            {
                return (httpsL ? "https://" : "http://") + localIP + (bBase ? "" : "/" + name);
            }
            else
            {
                return (httpsG ? "https://" : "http://") + worldIP + (bBase ? "" : "/" + name);
            }
        }

        internal void delete(ISharedPreferences sharedPreference, int savedCameraNumber)
        {
            var sharedPreferenceEditor = sharedPreference.Edit();
            base.delete(sharedPreferenceEditor, savedCameraNumber);
            sharedPreferenceEditor.Commit();
        }

        internal void save(ISharedPreferences sharedPreference, int index)
        {
            var sharedPreferenceEditor = sharedPreference.Edit();
            base.save(sharedPreferenceEditor, index);
            sharedPreferenceEditor.Commit();
        }

        internal static IOSignal Create(Context applicationContext, int camNb)
        {
            return new IOSignal(applicationContext, camNb);
        }

        public static void Move(Context applicationContext, int itemSelected, int target)
        {
            var sharedPreference = applicationContext.GetSharedPreferences("Camera", FileCreationMode.Private);

            IOSignal currentIoSignal = IOSignal.Create(applicationContext, itemSelected);
            // Moving up (target below itemSelected) walks downward. For itemSelected 3 and target
            // 1, slot 2 is copied to 3, then 1 to 2, and the entry first read from slot 3 goes to
            // 1.
            for (int i = target; i < itemSelected; i++)
            {
                int j = itemSelected - i + target;
                IOSignal.Create(applicationContext, j - 1).save(sharedPreference, j);
            }
            // Moving down walks upward. For itemSelected 1 and target 3, slot 2 is copied to 1,
            // then 3 to 2, before the selected entry lands in 3.
            for (int i = itemSelected; i < target; i++)
            {
                IOSignal.Create(applicationContext, i + 1).save(sharedPreference, i);
            }


            currentIoSignal.save(sharedPreference, target);

        }

        public static void Delete(Context applicationContext, int itemSelected)
        {
            var sharedPreference = applicationContext.GetSharedPreferences("Camera", FileCreationMode.Private);

            int nb = GetNumberOfCamera(applicationContext);
            IOSignal previousIoSignal = null;
            // With four slots and itemSelected 1, slot 2 goes to 1 and slot 3 goes to 2, then slot
            // 3 is deleted. Deleting the last slot skips the loop and only deletes that slot.
            for (int i = itemSelected + 1; i < nb; i++)
            {
                previousIoSignal = IOSignal.Create(applicationContext, i);
                previousIoSignal.save(sharedPreference, i - 1);
            }
            if (previousIoSignal == null)
            {
                previousIoSignal = IOSignal.Create(applicationContext, nb - 1);
            }


            previousIoSignal.delete(sharedPreference, nb - 1);
        }

        public static void initStatic()
        {
        }
    }
}
