/*
 * Reports whether the machine appears to be set to Russia, using three separate checks: the
 * registry geo ID, the local time zone ID and the current region. IsInRussia requires all three to
 * be true. Each check returns false on any exception, so a failed check counts as not Russian.
 */
using System;
using System.Linq;
using System.Globalization;

public static class FuckRKN
{
    public static bool IsRussianGeoID()
    {
        try
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Control Panel\International\Geo"))
            {
                if (key == null) return false;
                var val = key.GetValue("Nation");
                if (val == null) return false;
                int geoId;
                // The stored value is parsed from its string form, so a non-numeric value gives
                // false.
                return int.TryParse(val.ToString(), out geoId) && geoId == 203; // 203 = Russia
            }
        }
        catch
        {
            return false;
        }
    }

    public static bool IsRussianTimeZone()
    {
        try
        {
            string tzId = TimeZoneInfo.Local.Id;
            string[] russianTZs = {
                "Kaliningrad Standard Time", "Russian Standard Time",
                "Russia Time Zone 3", "Ekaterinburg Standard Time",
                "N. Central Asia Standard Time", "North Asia Standard Time",
                "North Asia East Standard Time", "Yakutsk Standard Time",
                "Transbaikal Standard Time", "Vladivostok Standard Time",
                "Russia Time Zone 10", "Russia Time Zone 11",
                "Magadan Standard Time", "Kamchatka Standard Time"
            };
            // Compares against Windows time zone IDs, ignoring case.
            return russianTZs.Any(id => tzId.Equals(id, StringComparison.OrdinalIgnoreCase));
        }
        catch
        {
            return false;
        }
    }

    public static bool IsRussianRegion()
    {
        try
        {
            // CurrentRegion is taken from the current regional settings.
            return RegionInfo.CurrentRegion.TwoLetterISORegionName == "RU";
        }
        catch
        {
            return false;
        }
    }

    public static bool IsInRussia()
    {
        // The && operator short-circuits, so the later checks run only when the earlier ones
        // return true.
        return IsRussianGeoID() && IsRussianTimeZone() && IsRussianRegion();
    }
}
