/*
 * An options page for audio settings. InitData copies the Audio config into combo boxes, a
 * checkbox and volume boxes, and PushData writes them back. UltraHigh sound quality is only
 * allowed with one provider value, so changing either combo to an invalid pair resets quality to
 * High. The quality handler uses a flag to ignore the change events raised by its own reset.
 */
using System.Drawing;

using FH2Launcher.Configs;
using FH2Common;

namespace FH2Launcher.Options
{
	[System.ComponentModel.DesignerCategory("")]
	class AudioPage : PageBase
	{
		/// <summary>
		/// This is set while the page itself assigns SoundQuality, so SoundQuality_OnChange returns
		/// early instead of checking again and showing its message a second time.
		/// </summary>
		bool SoundQualityIsChanging;

		ConValueItem Provider { get { return (ConValueItem)this["Provider"]; } set { this["Provider"] = value; } }
		ConValueItem SoundQuality { get { return (ConValueItem)this["SoundQuality"]; } set { this["SoundQuality"] = value; } }

		public override string ModifiedMessage { get { return FH2Launcher.Configs.Audio.NeedsSavingMessage; } }

		public AudioPage(OptionsForm owner, Point location, int width)
			: base(owner, location, width)
		{
			SoundQualityIsChanging = false;
		}

		public override string ToString()
		{
			return "Audio";
		}

		protected override void CreateControls()
		{
			AddGroupBox("Audio Settings");
			AddComboBox("Provider", "Audio renderer", FH2Launcher.Configs.Audio.Provider.Items);
			AddComboBox("SoundQuality", "Sound quality", FH2Launcher.Configs.Audio.SoundQuality.Items);

			var chkEAX = AddCheckBox("EnableEAX", "Enable EAX");
			// This moves the checkbox 10 pixels below where AddCheckBox placed it.
			chkEAX.Location = new Point(chkEAX.Location.X, chkEAX.Location.Y + 10);

			AddGroupBox("Game Volume");
			AddNumberBox("EffectsVolume", "Effects, %", 0, 100, 5);
			AddNumberBox("MusicVolume", "Music, %", 0, 100, 5);
			AddNumberBox("HelpVoiceVolume", "Help voice, %", 0, 100, 5);
		}

		protected override void InitData()
		{
			// The page starts out modified when the config already has unsaved audio changes.
			IsModified = FH2Launcher.Configs.Audio.NeedsSaving;

			Provider = FH2Launcher.Configs.Audio.Provider.SelectedItem;
			// Each handler is attached after its field gets its initial value, so loading data
			// does not trigger the consistency check.
			AttachFieldValueChangeEvent("Provider", Provider_OnChange);

			SoundQuality = FH2Launcher.Configs.Audio.SoundQuality.SelectedItem;
			AttachFieldValueChangeEvent("SoundQuality", SoundQuality_OnChange);

			this["EnableEAX"] = FH2Launcher.Configs.Audio.EnableEAX;
			this["EffectsVolume"] = FH2Launcher.Configs.Audio.EffectsVolume;
			this["MusicVolume"] = FH2Launcher.Configs.Audio.MusicVolume;
			this["HelpVoiceVolume"] = FH2Launcher.Configs.Audio.HelpVoiceVolume;
		}

		public override void PushData()
		{
			FH2Launcher.Configs.Audio.Provider.SelectedItem = Provider;
			FH2Launcher.Configs.Audio.SoundQuality.SelectedItem = SoundQuality;
			FH2Launcher.Configs.Audio.EnableEAX = (bool)this["EnableEAX"];
			FH2Launcher.Configs.Audio.EffectsVolume = (int)this["EffectsVolume"];
			FH2Launcher.Configs.Audio.MusicVolume = (int)this["MusicVolume"];
			FH2Launcher.Configs.Audio.HelpVoiceVolume = (int)this["HelpVoiceVolume"];
		}

		#region Internal

		/// <summary>
		/// This is true only when quality is UltraHigh and the provider is anything other than the
		/// single allowed value. UltraHigh with any other renderer gives true, and High with any
		/// renderer gives false.
		/// </summary>
		bool IsInvalidUltraHighQuality()
		{
			return (SoundQuality.Value == "UltraHigh") && (Provider.Value != "creative");
		}

		/// <summary>
		/// When the new provider cannot take UltraHigh, quality is quietly set to High. The flag
		/// makes the quality handler return at once, so no message appears on this path.
		/// </summary>
		void Provider_OnChange(object sender, System.EventArgs e)
		{
			if (IsInvalidUltraHighQuality()) {
				SoundQualityIsChanging = true;
				SoundQuality = FH2Launcher.Configs.Audio.SoundQuality.GetByValue("High");
				SoundQualityIsChanging = false;
			}
		}

		/// <summary>
		/// On a user change to an invalid pair, this shows the message and then resets quality to
		/// High. The flag stays set across the reset, so the nested change event returns at once.
		/// </summary>
		void SoundQuality_OnChange(object sender, System.EventArgs e)
		{
			if (SoundQualityIsChanging)
				return;

			SoundQualityIsChanging = true;

			if (IsInvalidUltraHighQuality()) {
				string message = $"The \"{SoundQuality.Name}\" sound quality is only available" +
						" for sound cards supporting Creative X-Fi technology." + "\n\n" +
						"The quality will be reset to \"High\".";

				Program.Report(Owner, message, CustomMessageBoxIcons.INFORMATION);

				SoundQuality = FH2Launcher.Configs.Audio.SoundQuality.GetByValue("High");
			}

			SoundQualityIsChanging = false;
		}

		#endregion /* Internal */
	}
}
