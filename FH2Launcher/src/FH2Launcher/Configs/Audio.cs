/*
 * Loads and saves the audio settings kept in a global Audio.con under the defaults path, holding
 * them in static members. ReadData opens the file and detects Creative X-Fi support, from the
 * stored provider or a DirectSound device description. It then adds or removes the extra provider
 * and Ultra High choices to match, and reads the values. NeedsSaving is raised whenever a stored
 * value was missing, out of range or adjusted. Save writes everything back, copies the file into
 * every player account and clears the flag, so ReadData should run before the static values are
 * shown or saved.
 */
using System;
using System.IO;
using FH2Common;


namespace FH2Launcher.Configs
{
  public static class Audio
  {
		public static string GlobalConPath
		{
			get
			{
				// The path is built on first use and cached, so PlayerAccount.DefaultsPath must be
				// valid by the first access.
				if (_GlobalConPath == null)
				{
					_GlobalConPath = Path.Combine(PlayerAccount.DefaultsPath, "Audio.con");
				}
				return _GlobalConPath;
			}
		}

		private static string _GlobalConPath = null;

		public static readonly ConValueContainer Provider = new ConValueContainer("AudioSettings.setProvider", "Software",
			"software", "Software",
			"hardware", "Hardware");

		public static readonly ConValueContainer SoundQuality = new ConValueContainer("AudioSettings.setSoundQuality", "Medium",
			"Low", "Low",
			"Medium", "Medium",
			"High", "High");

		public static bool EnableEAX { get; set; }

		public static int EffectsVolume { get; set; }

		public static int MusicVolume { get; set; }

		public static int HelpVoiceVolume { get; set; }

		public const int VOLUME_MIN = 0;
		public const int VOLUME_MAX = 100;

		public static bool NeedsSaving = false;
		public static string NeedsSavingMessage = null;

		public static void ReadData()
		{
			NeedsSaving = false;
			ConFile con = new ConFile(GlobalConPath);
			string provider;
			ConValueItem ultraHigh;

			// Creative X-Fi audio settings

			provider = con.GetStrOption(Provider.ConOption);
			// A stored "creative" provider counts as hardware on its own, which skips enumerating
			// DirectSound devices.
			bool hasHardware = provider.Eq("creative");
			if (!hasHardware)
			{
				foreach (var dev in SharpDX.DirectSound.DirectSound.GetDevices())
				{
					if (dev.Description.IndexOf("x-fi", StringComparison.CurrentCultureIgnoreCase) >= 0)
					{
						hasHardware = true;
						break;
					}
				}
			}

			ConValueItem hwItem = Provider.TryFindByValue("creative");
			ultraHigh = SoundQuality.TryFindByValue("UltraHigh");
			// The existence checks make repeated ReadData calls add each extra choice at most
			// once, and remove them again if the hardware is gone.
			if (hasHardware)
			{
				if (hwItem == null) Provider.AddItem("creative", "Creative X-Fi");
				if (ultraHigh == null) SoundQuality.AddItem("UltraHigh", "Ultra High");
			}
			else
			{
				if (hwItem != null) Provider.RemoveItem(hwItem);
				if (ultraHigh != null) SoundQuality.RemoveItem(ultraHigh);
			}

			// Selection happens only after the item lists are adjusted, so a stored "creative"
			// value can match the item added above.
			Provider.SetSelectedItem(provider, ref NeedsSaving);
			SoundQuality.ReadFromCon(con, ref NeedsSaving);
			// Ultra High is only kept together with the Creative provider; any other provider
			// drops it to High and flags the file for saving.
			if (hasHardware && SoundQuality.SelectedItem == SoundQuality.GetByValue("UltraHigh") && Provider.SelectedItem != Provider.GetByValue("creative"))
			{
				SoundQuality.SelectedItem = SoundQuality.GetByValue("High");
				NeedsSaving = true;
			}
			
			// Volume settings

			EnableEAX = con.GetBoolOption("AudioSettings.setEnableEAX", true);
			// The file stores fractions such as 0.33, which the helper scales to 0–100 and clamps.
			// A missing entry falls back to 100, or 33 for music.
			EffectsVolume = ConfigHelper.GetPercentConOption(con, "AudioSettings.setEffectsVolume", VOLUME_MAX, VOLUME_MIN, VOLUME_MAX, ref NeedsSaving);
			MusicVolume = ConfigHelper.GetPercentConOption(con, "AudioSettings.setMusicVolume", 33, VOLUME_MIN, VOLUME_MAX, ref NeedsSaving);
			HelpVoiceVolume = ConfigHelper.GetPercentConOption(con, "AudioSettings.setHelpVoiceVolume", VOLUME_MAX, VOLUME_MIN, VOLUME_MAX, ref NeedsSaving);
		}

    public static bool NeedsUserAttention()
    {
			// The message is cleared and the answer is just whether ReadData or a later edit left
			// unsaved changes.
			NeedsSavingMessage = null;
      if (NeedsSaving) return true;
      return false;
    }

    public static void Save()
    {
			ConFile con = new ConFile(GlobalConPath);

			Provider.WriteToCon(con, true);
			SoundQuality.WriteToCon(con, true);

			con.SetBoolOption("AudioSettings.setEnableEAX", EnableEAX);
			ConfigHelper.SetPercentConOption(con, "AudioSettings.setEffectsVolume", EffectsVolume);
			ConfigHelper.SetPercentConOption(con, "AudioSettings.setMusicVolume", MusicVolume);
			ConfigHelper.SetPercentConOption(con, "AudioSettings.setHelpVoiceVolume", HelpVoiceVolume);
			// English-only voices is written as false on every save.
			con.SetBoolOption("AudioSettings.setEnglishOnlyVoices", false);

			con.Save();

			// The copy runs after con.Save so each account receives the file just written.
			foreach (PlayerAccount acc in PlayerAccount.Accounts)
			{
				PathHelper.CopyFile(GlobalConPath, acc.GetFilePath("Audio.con"));
			}

      NeedsSaving = false;
    }

    public static void OnPlay()
    {
      Save();
    }
  }
}
