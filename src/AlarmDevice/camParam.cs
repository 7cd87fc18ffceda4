/*
 * Loads one camera's settings from the "Camera" shared preferences into public fields by
 * reflection, reading each key plus the camera number. The same key lists drive save and delete,
 * which write or remove those keys plus a uuid under any index the caller gives. GetNumberOfCamera
 * counts cameras from 0 up to the first missing name key, so the indices used for saving decide
 * which cameras it counts.
 */
using System.Linq;
using Android.Content;
using Java.Util;

namespace AlarmDevice
{
    // A camera's settings, kept in the shared preferences "Camera" under keys ending with its number (name0, localIP0, ...)
    public class camParam
    {
        public const string PREFERENCES = "Camera";
        /// <summary>
        /// Each entry must match the name of a public field below, because the constructor and save
        /// look fields up by this string; with no such field, GetField returns null and the call
        /// throws.
        /// </summary>
        private static readonly string[] textKeys = { "name", "localIP", "worldIP", "ssid", "url", "login", "password", "realm", "camera", "fullclassname" };
        private static readonly string[] flagKeys = { "httpsL", "httpsG", "useConfig", "bFlow" };

        public string name, localIP, worldIP, ssid, url, login, password, realm, camera, fullclassname;
        public bool httpsL, httpsG, useConfig, bFlow;
        public UUID uuid;
        private int camNb;

        public camParam(Context context, int camNb)
        {
            this.camNb = camNb;
            var preferences = context.GetSharedPreferences(PREFERENCES, FileCreationMode.Private);
            foreach (var key in textKeys)
                GetType().GetField(key).SetValue(this, preferences.GetString(key + camNb, ""));
            foreach (var key in flagKeys)
                GetType().GetField(key).SetValue(this, preferences.GetBoolean(key + camNb, false));
            // An empty stored class name falls back to this object's runtime type name, so a
            // subclass records its own type.
            if (fullclassname == "")
                fullclassname = GetType().FullName;

            // made once, when the camera is first read, and kept with it
            var id = preferences.GetString("uuid" + camNb, null);
            uuid = id != null ? UUID.FromString(id) : UUID.RandomUUID();
            // The new id is stored only when a name key already exists for this number, so reading
            // an unused index writes nothing.
            if (id == null && preferences.Contains("name" + camNb))
                preferences.Edit().PutString("uuid" + camNb, uuid.ToString()).Commit();
        }

        public int getNumber()
        {
            return camNb;
        }

        public static int GetNumberOfCamera(Context context)
        {
            var preferences = context.GetSharedPreferences(PREFERENCES, FileCreationMode.Private);
            int nb = 0;
            // Example: with name0 and name1 present and name2 absent, the count is 2, even if
            // name3 exists.
            while (preferences.Contains("name" + nb))
                nb++;
            return nb;
        }

        public void save(Context context, string fullclassname)
        {
            this.fullclassname = fullclassname;
            var editor = context.GetSharedPreferences(PREFERENCES, FileCreationMode.Private).Edit();
            save(editor, camNb);
            editor.Commit();
        }

        public void save(ISharedPreferencesEditor editor, int index)
        {
            foreach (var key in textKeys)
                editor.PutString(key + index, (string)GetType().GetField(key).GetValue(this));
            foreach (var key in flagKeys)
                editor.PutBoolean(key + index, (bool)GetType().GetField(key).GetValue(this));
            editor.PutString("uuid" + index, uuid.ToString());
        }

        public void delete(ISharedPreferencesEditor editor, int index)
        {
            foreach (var key in textKeys.Concat(flagKeys).Append("uuid"))
                editor.Remove(key + index);
        }
    }
}
