namespace AlarmDevice
{
    public class Settings
    {
        // Android gives the Wi-Fi SSID between double quotes
        public static bool CheckLocalSsi(string camSsid, string wifiSsid)
        {
            return !string.IsNullOrEmpty(camSsid) && wifiSsid != null && wifiSsid.Trim('"') == camSsid;
        }
    }
}
