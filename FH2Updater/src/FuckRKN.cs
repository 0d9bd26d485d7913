using System;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;

/// <summary>
/// Each check below answers false when its source is missing or throws, so a failure never counts
/// as a match.
/// </summary>
public static class FuckRKN
{
    public static bool IsRussianGeoID()
    {
        try
        {
            // A missing key or a "Nation" value that is not an integer gives false rather than an
            // exception.
            using (RegistryKey geoKey = Registry.CurrentUser.OpenSubKey(@"Control Panel\International\Geo"))
            {
                if (geoKey == null)
                    return false;

                object nation = geoKey.GetValue("Nation");
                if (nation == null)
                    return false;

                int id;
                if (!int.TryParse(nation.ToString(), out id))
                    return false;

                // 203 = Russia GeoID
                return id == 203;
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

            // The match ignores case but needs the whole id, so a zone id that only contains one
            // of these names does not match.
            return new[]
            {
                "Kaliningrad Standard Time",
                "Russian Standard Time",
                "Volgograd Standard Time",
                "Astrakhan Standard Time",
                "Saratov Standard Time",
                "Russia Time Zone 3",
                "Ekaterinburg Standard Time",
                "N. Central Asia Standard Time",
                "Altai Standard Time",
                "Tomsk Standard Time",
                "North Asia Standard Time",
                "North Asia East Standard Time",
                "Yakutsk Standard Time",
                "Transbaikal Standard Time",
                "Vladivostok Standard Time",
                "Russia Time Zone 10",
                "Russia Time Zone 11",
                "Magadan Standard Time",
                "Sakhalin Standard Time",
                "Kamchatka Standard Time"
            }.Any(id => tzId.Equals(id, StringComparison.OrdinalIgnoreCase));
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
            return RegionInfo.CurrentRegion.TwoLetterISORegionName == "RU";
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// All three checks must agree. One of them failing or throwing is enough to give false.
    /// </summary>
    public static bool IsInRussia()
    {
        return IsRussianGeoID() && IsRussianTimeZone() && IsRussianRegion();
    }
}
