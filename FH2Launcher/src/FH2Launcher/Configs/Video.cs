using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FH2Common;


namespace FH2Launcher.Configs
{
	/// <summary>
	/// One fullscreen resolution with its refresh rate, as written in Video.con
	/// (VideoSettings.setResolution 1024x768@60Hz).
	/// </summary>
	public class DisplayMode
	{
		public int Width { get; private set; }
		public int Height { get; private set; }
		public int RefreshRate { get; private set; }

		public DisplayMode(int width, int height, int refreshRate)
		{
			Width = width;
			Height = height;
			RefreshRate = refreshRate;
		}

		public AspectRatios CalculateAspectRatio()
		{
			return AspectRatios.CalculateAspectRatio(Width, Height);
		}

		public override string ToString()
		{
			return String.Format("{0} x {1}, {2} Hz", Width, Height, RefreshRate);
		}
	}

	/// <summary>
	/// Static holder for the video options. The quality settings and the resolution live in the
	/// profile's Video.con (kept in the defaults folder and copied to every profile, like
	/// Audio.con); the frame rate, vsync, aspect ratio and window settings live in the gameplay
	/// con passed to ReadData and Save.
	/// </summary>
	public static class Video
	{
		public static bool NeedsSaving = false;
		public static string NeedsSavingMessage = null;

		// Set by ReadData when a value is present but unusable; a missing value only sets
		// NeedsSaving.
		private static bool HasInvalidValues = false;

		public static string GlobalConPath
		{
			get
			{
				if (_GlobalConPath == null)
				{
					_GlobalConPath = Path.Combine(PlayerAccount.DefaultsPath, "Video.con");
				}
				return _GlobalConPath;
			}
		}

		private static string _GlobalConPath = null;

		// Video.con settings

		public static readonly ConValueContainer OverallQuality = new ConValueContainer("VideoSettings.setVideoOptionScheme", "Custom",
			"0", "Low",
			"1", "Medium",
			"2", "High",
			"3", "Custom");

		public static readonly ConValueContainer TerrainQuality = new ConValueContainer("VideoSettings.setTerrainQuality", "Medium",
			"1", "Low",
			"2", "Medium",
			"3", "High");

		public static readonly ConValueContainer GeometryQuality = new ConValueContainer("VideoSettings.setGeometryQuality", "Medium",
			"1", "Low",
			"2", "Medium",
			"3", "High");

		public static readonly ConValueContainer LightingQuality = new ConValueContainer("VideoSettings.setLightingQuality", "Medium",
			"1", "Low",
			"2", "Medium",
			"3", "High");

		public static readonly ConValueContainer DynamicLighting = new ConValueContainer("VideoSettings.setDynamicLightingQuality", "Medium",
			"0", "Off",
			"1", "Low",
			"2", "Medium",
			"3", "High");

		public static readonly ConValueContainer DynamicShadows = new ConValueContainer("VideoSettings.setDynamicShadowsQuality", "Medium",
			"0", "Off",
			"1", "Low",
			"2", "Medium",
			"3", "High");

		public static readonly ConValueContainer EffectsQuality = new ConValueContainer("VideoSettings.setEffectsQuality", "Medium",
			"1", "Low",
			"2", "Medium",
			"3", "High");

		public static readonly ConValueContainer TextureQuality = new ConValueContainer("VideoSettings.setTextureQuality", "Medium",
			"1", "Low",
			"2", "Medium",
			"3", "High");

		public static readonly ConValueContainer TextureFiltering = new ConValueContainer("VideoSettings.setTextureFilteringQuality", "Medium",
			"1", "Low",
			"2", "Medium",
			"3", "High");

		public static readonly ConValueContainer AntiAliasing = new ConValueContainer("VideoSettings.setAntialiasing", "Off",
			"Off", "Off",
			"2Samples", "2x",
			"4Samples", "4x",
			"8Samples", "8x");

		/// <summary>
		/// View distance in percent, 50..100; Video.con stores it as a 0.5..1 fraction.
		/// </summary>
		public static int ViewDistanceScale { get; set; }

		public const int VIEW_DISTANCE_MIN = 50;
		public const int VIEW_DISTANCE_MAX = 100;

		public static DisplayMode DisplayMode { get; set; }

		// Gameplay con settings

		public static AspectRatios AspectRatio { get; set; }

		public static bool EnableVSync { get; set; }

		public static bool ShowFps { get; set; }

		/// <summary>
		/// Frame rate cap; 0 means no cap.
		/// </summary>
		public static int LockFps { get; set; }

		public const int LOCK_FPS_MAX = 1000;

		public static bool WindowedMode { get; set; }

		public static bool FullscreenBorderless { get; set; }

		public static int WindowWidth { get; set; }

		public static int WindowHeight { get; set; }

		public const int DefaultWindowWidth = 1024;
		public const int DefaultWindowHeight = 768;

		// Index i of both lists gives one common resolution (800x600, 1024x768, 1280x720, ...),
		// and each list holds no size twice, so the window size combos show no duplicates.
		public static readonly List<int> StandardWindowWidths = new List<int>() { 800, 1024, 1280, 1440, 1600, 1680, 1920, 2560 };
		public static readonly List<int> StandardWindowHeights = new List<int>() { 600, 768, 720, 900, 1200, 1050, 1080, 1440 };

		private const int DEFAULT_REFRESH_RATE = 60;

		public static List<DisplayMode> SupportedDisplayModes
		{
			get
			{
				if (_SupportedDisplayModes == null)
				{
					_SupportedDisplayModes = new List<DisplayMode>();
					// Mono has no display-mode enumeration: the screen size plus the standard sizes that fit.
					for (int i = 0; i < StandardWindowWidths.Count; ++i)
					{
						if (FitsScreen(StandardWindowWidths[i], StandardWindowHeights[i]))
							GetOrAddDisplayMode(StandardWindowWidths[i], StandardWindowHeights[i], DEFAULT_REFRESH_RATE);
					}
					GetOrAddDisplayMode(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height, DEFAULT_REFRESH_RATE);
				}
				return _SupportedDisplayModes;
			}
		}

		private static List<DisplayMode> _SupportedDisplayModes = null;

		/// <summary>
		/// Reads Video.con from the defaults folder and the window and frame rate settings from
		/// gameplayCon. A missing or unusable value gets its default and sets NeedsSaving; an
		/// unusable one also makes NeedsUserAttention return true.
		/// </summary>
		public static void ReadData(ConFile gameplayCon)
		{
			NeedsSaving = false;
			HasInvalidValues = false;

			// A missing Video.con (no BF2 profile to copy it from) reads as all defaults.
			ConFile con = new ConFile(GlobalConPath, false);

			// Display mode: a resolution larger than the screen counts as out of range and falls
			// back to the screen size.
			string resolution = con.GetStrOption("VideoSettings.setResolution", null);
			int width, height, refreshRate;
			if (TryParseResolution(resolution, out width, out height, out refreshRate) && FitsScreen(width, height))
			{
				// A saved mode that fits but is not in the list (another refresh rate, an unusual
				// size) is added, so the combo can still select it.
				DisplayMode = GetOrAddDisplayMode(width, height, refreshRate);
			}
			else
			{
				OnValueRepaired(resolution != null);
				DisplayMode = GetOrAddDisplayMode(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height, DEFAULT_REFRESH_RATE);
			}

			// Quality settings

			ReadItem(con, OverallQuality);
			foreach (ConValueContainer item in SchemeItems)
				ReadItem(con, item);

			bool changed = false;
			ViewDistanceScale = ConfigHelper.GetPercentConOption(con, "VideoSettings.setViewDistanceScale", VIEW_DISTANCE_MAX, VIEW_DISTANCE_MIN, VIEW_DISTANCE_MAX, ref changed);
			if (changed) OnValueRepaired(con.GetStrOption("VideoSettings.setViewDistanceScale") != null);

			// Gameplay con settings

			string ratio = gameplayCon.GetStrOption("video.aspectRatio", null);
			AspectRatio = (ratio == null) ? null : AspectRatios.TryGetByName(ratio);
			if (AspectRatio == null)
			{
				OnValueRepaired(ratio != null);
				AspectRatio = DisplayMode.CalculateAspectRatio();
			}

			EnableVSync = ReadBool(gameplayCon, "video.vSync", false);
			ShowFps = ReadBool(gameplayCon, "renderer.drawFps", false);
			LockFps = ReadInt(gameplayCon, "game.lockFps", 0, 0, LOCK_FPS_MAX);

			WindowedMode = ReadBool(gameplayCon, "video.windowedMode", false);
			FullscreenBorderless = ReadBool(gameplayCon, "video.fullscreenBorderless", false);
			WindowWidth = ReadInt(gameplayCon, "video.windowWidth", DefaultWindowWidth, 1, Int32.MaxValue);
			WindowHeight = ReadInt(gameplayCon, "video.windowHeight", DefaultWindowHeight, 1, Int32.MaxValue);
		}

		/// <summary>
		/// Writes Video.con and copies it to every profile, as Audio does with Audio.con. The
		/// gameplay con is only updated in memory; the caller saves it.
		/// </summary>
		public static void Save(ConFile gameplayCon)
		{
			ConFile con = new ConFile(GlobalConPath, false);

			con.SetStrOption("VideoSettings.setResolution", String.Format("{0}x{1}@{2}Hz", DisplayMode.Width, DisplayMode.Height, DisplayMode.RefreshRate));

			foreach (ConValueContainer item in SchemeItems)
				item.WriteToCon(con);
			ConfigHelper.SetPercentConOption(con, "VideoSettings.setViewDistanceScale", ViewDistanceScale);

			// The page never pushes the overall item itself, so the scheme is worked out from the
			// individual items.
			OverallQuality.SelectedItem = GetOverallQuality();
			OverallQuality.WriteToCon(con);

			con.Save();

			foreach (PlayerAccount acc in PlayerAccount.Accounts)
			{
				PathHelper.CopyFile(GlobalConPath, acc.GetFilePath("Video.con"));
			}

			// The page may push a negative error code for a disabled window size field; the
			// default is stored instead.
			if (WindowWidth <= 0) WindowWidth = DefaultWindowWidth;
			if (WindowHeight <= 0) WindowHeight = DefaultWindowHeight;

			gameplayCon.SetStrOption("video.aspectRatio", AspectRatio.Name);
			gameplayCon.SetBoolOption("video.vSync", EnableVSync);
			gameplayCon.SetBoolOption("renderer.drawFps", ShowFps);
			gameplayCon.SetIntOption("game.lockFps", ConfigHelper.NormalizeInt(LockFps, 0, LOCK_FPS_MAX));
			gameplayCon.SetBoolOption("video.windowedMode", WindowedMode);
			gameplayCon.SetBoolOption("video.fullscreenBorderless", FullscreenBorderless);
			gameplayCon.SetIntOption("video.windowWidth", WindowWidth);
			gameplayCon.SetIntOption("video.windowHeight", WindowHeight);
		}

		public static bool NeedsUserAttention()
		{
			NeedsSavingMessage = null;

			if (HasInvalidValues)
			{
				NeedsSavingMessage = "Some video settings had invalid or out-of-range values and were reset to their defaults. Please check them and save the options.";
				return true;
			}

			if (NeedsSaving)
				return true;

			return false;
		}

		public static void OnSettingsSaved()
		{
			NeedsSaving = false;
			HasInvalidValues = false;
			NeedsSavingMessage = null;
		}

		/// <summary>
		/// Returns the Low, Medium or High item when every quality item matches that scheme, and
		/// Custom otherwise.
		/// </summary>
		public static ConValueItem GetOverallQuality()
		{
			foreach (ConValueItem scheme in OverallQuality.Items)
			{
				string[] values = GetSchemeValues(scheme);
				if (values != null && MatchesScheme(values, GetSchemeViewDistance(scheme)))
					return scheme;
			}
			return OverallQuality.GetByName("Custom");
		}

		/// <summary>
		/// Low, Medium and High set every quality item and the view distance; Custom leaves them
		/// as they are.
		/// </summary>
		public static void SetOverallQuality(ConValueItem scheme)
		{
			OverallQuality.SelectedItem = scheme;

			string[] values = GetSchemeValues(scheme);
			if (values == null)
				return;

			ConValueContainer[] items = SchemeItems;
			for (int i = 0; i < items.Length; ++i)
				items[i].SelectedItem = items[i].GetByValue(values[i]);
			ViewDistanceScale = GetSchemeViewDistance(scheme);
		}

		// Every quality item but the overall one: what a scheme sets, in the order of the value
		// arrays below.
		private static ConValueContainer[] SchemeItems
		{
			get
			{
				return new ConValueContainer[] { TerrainQuality, GeometryQuality, LightingQuality, DynamicLighting, DynamicShadows,
					EffectsQuality, TextureQuality, TextureFiltering, AntiAliasing };
			}
		}

		private static readonly string[] LowSchemeValues = { "1", "1", "1", "0", "0", "1", "1", "1", "Off" };
		private static readonly string[] MediumSchemeValues = { "2", "2", "2", "2", "2", "2", "2", "2", "Off" };
		private static readonly string[] HighSchemeValues = { "3", "3", "3", "3", "3", "3", "3", "3", "4Samples" };

		private static string[] GetSchemeValues(ConValueItem scheme)
		{
			if (scheme == null) return null;
			switch (scheme.Value)
			{
				case "0": return LowSchemeValues;
				case "1": return MediumSchemeValues;
				case "2": return HighSchemeValues;
				default: return null;
			}
		}

		private static int GetSchemeViewDistance(ConValueItem scheme)
		{
			switch (scheme.Value)
			{
				case "0": return 50;
				case "1": return 75;
				default: return VIEW_DISTANCE_MAX;
			}
		}

		private static bool MatchesScheme(string[] values, int viewDistance)
		{
			ConValueContainer[] items = SchemeItems;
			for (int i = 0; i < items.Length; ++i)
			{
				if (items[i].SelectedItem == null || !items[i].SelectedItem.Value.Eq(values[i]))
					return false;
			}
			return ViewDistanceScale == viewDistance;
		}

		private static bool FitsScreen(int width, int height)
		{
			return width <= Screen.PrimaryScreen.Bounds.Width && height <= Screen.PrimaryScreen.Bounds.Height;
		}

		/// <summary>
		/// Returns the listed mode with these values, adding it first when it is not listed yet; the
		/// list stays sorted by width, then height, then refresh rate.
		/// </summary>
		private static DisplayMode GetOrAddDisplayMode(int width, int height, int refreshRate)
		{
			List<DisplayMode> modes = SupportedDisplayModes;
			int pos = 0;
			for (; pos < modes.Count; ++pos)
			{
				DisplayMode m = modes[pos];
				if (m.Width == width && m.Height == height && m.RefreshRate == refreshRate)
					return m;
				if (m.Width > width || (m.Width == width && (m.Height > height || (m.Height == height && m.RefreshRate > refreshRate))))
					break;
			}
			DisplayMode mode = new DisplayMode(width, height, refreshRate);
			modes.Insert(pos, mode);
			return mode;
		}

		// Accepts "1024x768@60Hz" with all three numbers positive.
		private static bool TryParseResolution(string value, out int width, out int height, out int refreshRate)
		{
			width = height = refreshRate = 0;
			if (value == null) return false;
			Match match = Regex.Match(value.Trim(), @"^(\d+)x(\d+)@(\d+)Hz$", RegexOptions.IgnoreCase);
			if (!match.Success) return false;
			if (!Int32.TryParse(match.Groups[1].Value, out width) || !Int32.TryParse(match.Groups[2].Value, out height)
				|| !Int32.TryParse(match.Groups[3].Value, out refreshRate))
				return false;
			return width > 0 && height > 0 && refreshRate > 0;
		}

		// A missing value only needs saving; one that was present but unusable also needs the
		// user's attention.
		private static void OnValueRepaired(bool wasPresent)
		{
			NeedsSaving = true;
			if (wasPresent) HasInvalidValues = true;
		}

		private static void ReadItem(ConFile con, ConValueContainer item)
		{
			bool changed = false;
			item.ReadFromCon(con, ref changed);
			if (changed) OnValueRepaired(con.GetStrOption(item.ConOption) != null);
		}

		private static bool ReadBool(ConFile con, string op, bool defaultValue)
		{
			bool value;
			if (con.TryGetBoolOption(op, out value))
				return value;
			OnValueRepaired(con.GetStrOption(op) != null);
			return defaultValue;
		}

		private static int ReadInt(ConFile con, string op, int defaultValue, int minValue, int maxValue)
		{
			bool changed = false;
			int value = ConfigHelper.GetIntConOption(con, op, defaultValue, minValue, maxValue, ref changed);
			if (changed) OnValueRepaired(con.GetStrOption(op) != null);
			return value;
		}
	}
}
