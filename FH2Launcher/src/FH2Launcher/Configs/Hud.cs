/*
 * Holds HUD and name-tag settings as static state that ReadData loads from two con files and Save
 * writes back. Most values are "v_" variables in the HUD con, and one renderer option comes from
 * the gameplay con. OnPlay writes the current values into the shared con objects from ConfigHelper
 * and then saves both files to disk. NeedsSaving is cleared by each read and by OnSettingsSaved,
 * and NeedsUserAttention reports it.
 */
using System.Collections.Generic;
using System.IO;

namespace FH2Launcher.Configs
{
	public static class Hud
	{
		/// <summary>
		/// Nothing in this class sets it to true. Other code can set it, because the field is
		/// public.
		/// </summary>
		public static bool NeedsSaving = false;
		public static string NeedsSavingMessage = null;

		public static string GlobalConPath
		{
			get
			{
				// The path is computed once, on first access. A later change to
				// PlayerAccount.DefaultsPath does not update it.
				if (_GlobalConPath == null)
					_GlobalConPath = Path.Combine(PlayerAccount.DefaultsPath, "General.con");
				return _GlobalConPath;
			}
		}

		private static string _GlobalConPath = null;

		public static List<string> MinimapStyles = new List<string>() { "Squared", "Round" };
		public static List<string> TicketsStyle = new List<string>() { "Bars", "Numbers", "Bars & Numbers", "None" };
		public static List<string> ElementVisibility = new List<string>() { "Show", "Hide", "Toggle" };

		public static int Minimap { get; set; }

		/// <summary>
		/// These are two independent flags, so four combinations are possible, the same count as
		/// the labels in TicketsStyle.
		/// </summary>
		public static bool TicketsAsNumbers { get; set; }
		public static bool TicketsAsBars { get; set; }

		public static bool RoundMinimap { get; set; }

		public static int Ammo { get; set; }

		public static int Crosshair { get; set; }

		public static bool ToggleNametags { get; set; }
		public static bool ShowNameTags { get; set; }

		public static int Killfeed { get; set; }

		public static int Chat { get; set; }

		public static int Notifications { get; set; }

		public static bool ChatOutline { get; set; }

		public static int HudHotkey { get; set; }

		public static int AutohideTimeout { get; set; }

		public static bool AdminMsgPosRight { get; set; }

		public static int ServerMessages { get; set; }

		public static int DeviationInd { get; set; }

		public static int NametagsMaxDistance { get; set; }

		public static void Init()
		{
		}

		/// <summary>
		/// Each value falls back to its default when the variable is missing. For example, a file
		/// without v_nametags_max_dist gives NametagsMaxDistance = 10. NeedsSaving is reset first,
		/// so a fresh read starts from a clean state.
		/// </summary>
		public static void ReadData(ConFile gameplayCon, ConFile hudCon)
		{
			NeedsSaving = false;

			Minimap = hudCon.GetIntVariable("v_show_minimap", 1);
			TicketsAsNumbers = hudCon.GetBoolVariable("v_show_tickets", false);
			TicketsAsBars = hudCon.GetBoolVariable("v_show_tickets_bar", true);
			RoundMinimap = hudCon.GetBoolVariable("v_round_minimap", false);

			Ammo = hudCon.GetIntVariable("v_show_ammo", 1);


			Crosshair = hudCon.GetIntVariable("v_show_crosshair", 1);

			Killfeed = hudCon.GetIntVariable("v_show_killfeed", 1);
			Chat = hudCon.GetIntVariable("v_show_chat", 1);
			Notifications = hudCon.GetIntVariable("v_show_notifications", 1);
			ChatOutline = hudCon.GetBoolVariable("v_chat_outline", true);

			HudHotkey = hudCon.GetIntVariable("v_hud_hotkey", 0);
			AutohideTimeout = hudCon.GetIntVariable("v_hud_timeout", 0);

			ToggleNametags = hudCon.GetBoolVariable("v_toggle_nametags", false);
			NametagsMaxDistance = hudCon.GetIntVariable("v_nametags_max_dist", 10);

			AdminMsgPosRight = hudCon.GetBoolVariable("v_admin_msg_pos_right", false);
			ServerMessages = hudCon.GetIntVariable("v_show_server_messages", 1);
			DeviationInd = hudCon.GetIntVariable("v_show_deviation_ind", 0);

			// This value is read as an option from the gameplay con, not as a variable from the
			// HUD con.
			ShowNameTags = gameplayCon.GetBoolOption("renderer.drawNameTags", true);
		}

		/// <summary>
		/// Only changes the in-memory ConFile objects. Writing them to disk is left to the caller,
		/// as OnPlay does.
		/// </summary>
		public static void Save(ConFile gameplayCon, ConFile hudCon)
		{
			hudCon.SetIntVariable("v_show_minimap", Minimap, false);
			hudCon.SetBoolVariable("v_show_tickets", TicketsAsNumbers, false);
			hudCon.SetBoolVariable("v_show_tickets_bar", TicketsAsBars, false);
			hudCon.SetBoolVariable("v_round_minimap", RoundMinimap, false);
			
			hudCon.SetIntVariable("v_show_ammo", Ammo, false);
			// ReadData never reads v_show_vehicle, so after a save it always equals the ammo
			// setting.
			hudCon.SetIntVariable("v_show_vehicle", Ammo, false);		// just to keep them in sync

			hudCon.SetIntVariable("v_show_crosshair", Crosshair, false);

			hudCon.SetIntVariable("v_show_killfeed", Killfeed, false);
			hudCon.SetIntVariable("v_show_chat", Chat, false);
			hudCon.SetIntVariable("v_show_notifications", Notifications, false);
			hudCon.SetBoolVariable("v_chat_outline", ChatOutline, false);

			hudCon.SetIntVariable("v_hud_hotkey", HudHotkey, false);
			hudCon.SetIntVariable("v_hud_timeout", AutohideTimeout, false);

			hudCon.SetBoolVariable("v_toggle_nametags", ToggleNametags, false);
			hudCon.SetIntVariable("v_nametags_max_dist", NametagsMaxDistance, false);

			hudCon.SetBoolVariable("v_admin_msg_pos_right", AdminMsgPosRight, false);
			hudCon.SetIntVariable("v_show_server_messages", ServerMessages, false);
			hudCon.SetIntVariable("v_show_deviation_ind", DeviationInd, false);

			gameplayCon.SetBoolOption("renderer.drawNameTags", ShowNameTags);
		}

		/// <summary>
		/// The message is reset on every call. The result is simply the current NeedsSaving flag.
		/// </summary>
		public static bool NeedsUserAttention()
		{
			NeedsSavingMessage = null;

			if (NeedsSaving)
				return true;

			return false;
		}

		public static void OnSettingsSaved()
		{
			NeedsSaving = false;
		}

		public static void OnPlay()
		{
			// These are the con objects shared through ConfigHelper, so the current static values
			// overwrite whatever those objects hold before both are saved.
			var gameplayCon = ConfigHelper.GameplaySettingsCon;
			var hudCon = ConfigHelper.HudSettingsCon;

			Save(gameplayCon, hudCon);

			gameplayCon.Save();
			hudCon.Save();
		}

	}
}
