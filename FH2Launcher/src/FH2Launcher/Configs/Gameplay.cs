using System.Globalization;
using System.Linq;
using FH2Common;

namespace FH2Launcher.Configs
{
	/// <summary>
	/// Static holder for gameplay options. Bots, clan tag, in-game help and the intro movie
	/// counter are loaded from the gameplay con file by ReadData and written back by Save; the
	/// default player account and the beta quick settings follow the launcher settings, and the
	/// language follows the game's registry entry.
	/// </summary>
	public static class Gameplay
	{
		public static bool NeedsSaving = false;
		public static string NeedsSavingMessage = null;

		/// <summary>
		/// Set by Save when the language could not be applied without admin rights.
		/// </summary>
		public static bool NeedsRestart = false;

		/// <summary>
		/// Arguments for the launcher restarted with admin rights, set together with NeedsRestart.
		/// The format is "--set-language &lt;EnglishName&gt;", the culture's English name quoted
		/// when it has spaces, e.g. --set-language "Chinese (Simplified)". The restarted launcher
		/// looks the name up with I18N.GetLanguageByEnglishName and applies it with
		/// I18N.SetGameLanguage.
		/// </summary>
		public static string NeedsRestartCmdArgs = null;

		public const int BOTS_MIN = 0;
		public const int BOTS_MAX = 254;
		public const int BOT_SKILL_MIN = 0;
		public const int BOT_SKILL_MAX = 100;
		// -1 always shows the intro movie, 0 always skips it, and a positive value counts the
		// launches left before it is skipped.
		public const int INTRO_COUNTER_MIN = -1;

		const string BotNumberOption = "game.botNumber";
		const string BotSkillOption = "game.botSkill";
		const string ClanTagOption = "game.clanTag";
		const string ShowIngameHelpOption = "game.showIngameHelp";
		const string SkipIntroMovieCounterOption = "game.skipIntroMovieCounter";

		// Set by ReadData when a stored value had to be clamped, as opposed to a missing value.
		static bool ValueOutOfRange = false;

		public static int BotNumber { get; set; }

		/// <summary>
		/// Percent, stored in the con as a 0..1 fraction.
		/// </summary>
		public static int BotSkill { get; set; }

		public static string ClanTag { get; set; }

		public static bool ShowIngameHelp { get; set; }

		public static int SkipIntroMovieCounter { get; set; }

		public static CultureInfo Language { get; set; }

		public static bool BetaQuickSettings
		{
			get { return Program.Settings.BetaQsEnable; }
			set { Program.Settings.BetaQsEnable = value; }
		}

		/// <summary>
		/// Follows Program.Settings.DefaultPlayerAccountId, so reloading the settings also reverts
		/// it. The dummy account is stored under its own Id "*"; null means no stored account or
		/// one that no longer exists.
		/// </summary>
		public static PlayerAccount DefaultPlayerAccount
		{
			get
			{
				string id = Program.Settings.DefaultPlayerAccountId;
				if (string.IsNullOrEmpty(id))
					return null;
				if (id == PlayerAccount.DummyAccount.Id)
					return PlayerAccount.DummyAccount;
				return PlayerAccount.Accounts.FirstOrDefault(a => a.Id == id);
			}
			set
			{
				Program.Settings.DefaultPlayerAccountId = (value == null) ? "" : value.Id;
			}
		}

		/// <summary>
		/// A missing value gets its default and sets NeedsSaving; an out-of-range value is clamped
		/// and also makes NeedsUserAttention report it.
		/// </summary>
		public static void ReadData(ConFile gameplayCon)
		{
			NeedsSaving = false;
			ValueOutOfRange = false;

			int val;

			BotNumber = gameplayCon.TryGetIntOption(BotNumberOption, out val)
				? CheckRange(val, BOTS_MIN, BOTS_MAX) : MarkMissing(16);

			decimal skill;
			BotSkill = gameplayCon.TryGetDecOption(BotSkillOption, out skill)
				? CheckRange((int)(skill * 100), BOT_SKILL_MIN, BOT_SKILL_MAX) : MarkMissing(50);

			ClanTag = gameplayCon.GetStrOption(ClanTagOption, null);
			if (ClanTag == null)
			{
				ClanTag = "";
				NeedsSaving = true;
			}

			bool help;
			if (!gameplayCon.TryGetBoolOption(ShowIngameHelpOption, out help))
			{
				help = true;
				NeedsSaving = true;
			}
			ShowIngameHelp = help;

			SkipIntroMovieCounter = gameplayCon.TryGetIntOption(SkipIntroMovieCounterOption, out val)
				? CheckRange(val, INTRO_COUNTER_MIN, int.MaxValue) : MarkMissing(-1);

			Language = I18N.GetGameLanguage();
		}

		/// <summary>
		/// Only updates the con object in memory; the caller writes the file. A changed language is
		/// applied right away, or left to a restart with admin rights (see NeedsRestartCmdArgs).
		/// </summary>
		public static void Save(ConFile gameplayCon)
		{
			gameplayCon.SetIntOption(BotNumberOption, BotNumber);
			ConfigHelper.SetPercentConOption(gameplayCon, BotSkillOption, BotSkill);
			gameplayCon.SetStrOption(ClanTagOption, ClanTag ?? "", true);
			gameplayCon.SetBoolOption(ShowIngameHelpOption, ShowIngameHelp);
			gameplayCon.SetIntOption(SkipIntroMovieCounterOption, SkipIntroMovieCounter);

			NeedsRestart = false;
			NeedsRestartCmdArgs = null;

			// Compared first so an unchanged language never asks for admin rights.
			if (Language != null && !Language.Equals(I18N.GetGameLanguage()) && !I18N.SetGameLanguage(Language))
			{
				NeedsRestart = true;
				NeedsRestartCmdArgs = "--set-language " + Language.EnglishName.EscapeCommandLineArg();
			}
		}

		public static bool NeedsUserAttention()
		{
			NeedsSavingMessage = null;

			if (ValueOutOfRange)
				NeedsSavingMessage = "Some gameplay settings had invalid values and were reset.\n\n" +
					"Please check them and save the options.";

			if (NeedsSaving)
				return true;

			return false;
		}

		public static void OnSettingsSaved()
		{
			NeedsSaving = false;
			ValueOutOfRange = false;
			NeedsSavingMessage = null;
		}

		/// <summary>
		/// Called once per game start: a positive intro movie counter is counted down by one and
		/// written to the con file.
		/// </summary>
		public static void OnPlay(ConFile gameplayCon)
		{
			if (SkipIntroMovieCounter <= 0)
				return;

			SkipIntroMovieCounter--;
			gameplayCon.SetIntOption(SkipIntroMovieCounterOption, SkipIntroMovieCounter);
			gameplayCon.Save();
		}

		#region Internal

		static int CheckRange(int value, int minValue, int maxValue)
		{
			int newValue = ConfigHelper.NormalizeInt(value, minValue, maxValue);
			if (newValue != value)
			{
				NeedsSaving = true;
				ValueOutOfRange = true;
			}
			return newValue;
		}

		static int MarkMissing(int defaultValue)
		{
			NeedsSaving = true;
			return defaultValue;
		}

		#endregion
	}
}
