// Stand-in for SharpDX.DirectSound, which no package registry serves: DirectSound's list of sound
// devices. Here the list is the sound cards the system names in /proc/asound/cards.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace SharpDX.DirectSound
{
    public class DeviceInformation
    {
        public string Description { get; set; }
    }

    public class DirectSound
    {
        public static List<DeviceInformation> GetDevices()
        {
            var devices = new List<DeviceInformation>();
            if (File.Exists("/proc/asound/cards"))
            {
                // " 0 [Intel          ]: HDA-Intel - HDA Intel PCH" names a card; its description follows " - ".
                foreach (Match m in Regex.Matches(File.ReadAllText("/proc/asound/cards"), @"^\s*\d+ \[.*\]: .* - (.*)$", RegexOptions.Multiline))
                    devices.Add(new DeviceInformation { Description = m.Groups[1].Value.Trim() });
            }
            return devices;
        }
    }
}
