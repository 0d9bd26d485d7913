/*
 * Options page that binds the static Video settings to form controls through the base page's
 * string-keyed field indexer. CreateControls lays out the fields, PostCreateControls fills in the
 * VSync note, and InitData copies Video values into the fields. Each change handler is attached
 * after its initial assignment, so loading cannot trigger it. VerifyData checks the typed window
 * sizes before PushData writes every field back to Video. The overall quality combo and the
 * secondary quality fields are kept in sync both ways by going through Video, with ChangingQuality
 * stopping the two handlers from re-entering each other.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FH2Launcher.Configs;


namespace FH2Launcher.Options
{
  [System.ComponentModel.DesignerCategory("")]
	class VideoPage : PageBase
	{
		DisplayMode DisplayMode
		{
			get { return this["DisplayMode"] as DisplayMode; }
			set { this["DisplayMode"] = value; }
		}
		
		bool LockFps
		{
			get { return (bool)this["LockFps"]; }
			set { this["LockFps"] = value; }
		}
		
		int MaxFpsRate
		{
			get { return (int)this["MaxFpsRate"]; }
			set { this["MaxFpsRate"] = value; }
		}

		/// <summary>
		/// The current display refresh rate is clamped to 100–1000, e.g. 60 Hz gives 100 and 144 Hz
		/// gives 144. It is the value shown when no frame limit is stored.
		/// </summary>
		int DefaultFpsRate
		{
			get
			{
				int value = DisplayMode.RefreshRate;
				if (value <= 100) return 100;
				if (value > 1000) return 1000;
				return value;
			}
		}

		bool WindowedMode
		{
			get { return (bool)this["WindowedMode"]; }
			set { this["WindowedMode"] = value; }
		}

		bool FullscreenBorderless
		{
			get { return (bool)this["FullscreenBorderless"]; }
			set { this["FullscreenBorderless"] = value; }
		}

		public override string ModifiedMessage
		{
			get { return Video.NeedsSavingMessage; }
		}

		public VideoPage(OptionsForm owner, Point location, int width)
			: base(owner, location, width)
		{
			// Starts cleared so the first user change to any quality combo is handled.
			ChangingQuality = false;
		}

		public override string ToString()
		{
			return "Video";
		}

		protected override void CreateControls()
		{
			AddGroupBox("Video Options");
			AddComboBox("DisplayMode", "Display mode", Video.SupportedDisplayModes, -1);
			AddComboBox("AspectRatio", "Aspect ratio", AspectRatios.Values, -1);
			AddComboBox("OverallQuality", "Overall quality", Video.OverallQuality.Items, -1);

			SwitchToTwoColumnMode();
			ComboBox cmb = AddComboBox("TerrainQuality", "Terrain", Video.TerrainQuality.Items, -1);
			cmb.Location = new Point(cmb.Left, cmb.Top + 10); // to compensate for label height
			AddComboBox("LightingQuality", "Lighting", Video.LightingQuality.Items, -1);
			AddComboBox("EffectsQuality", "Effects", Video.EffectsQuality.Items, -1);
			AddComboBox("DynamicLighting", "Dynamic light", Video.DynamicLighting.Items, -1);
			AddComboBox("GeometryQuality", "Geometry", Video.GeometryQuality.Items, -1);
			AddComboBox("DynamicShadows", "Dynamic shadows", Video.DynamicShadows.Items, -1);
			AddComboBox("TextureQuality", "Texture", Video.TextureQuality.Items, -1);
			AddComboBox("AntiAliasing", "Anti-aliasing", Video.AntiAliasing.Items, -1);
			AddComboBox("TextureFiltering", "Texture filtering", Video.TextureFiltering.Items, -1);
			AddNumberBox("ViewDistanceScale", "View distance, %", 50, 100,5, -1);

			AddGroupBox("Vertical synchronization");
			AddCheckBox("EnableVSync", "Enable vertical synchronization");
			AddLabel("VSyncNote", "Dummy");

			AddGroupBox("Frame Rate");
			CheckBox lockFpsBox = AddCheckBox("LockFps", "Limit the maximum frame rate to:");
			AttachFieldValueChangeEvent("LockFps", LockFps_OnChange);
			NumericUpDown fpsLimit = AddNumberBox("MaxFpsRate", null, 1, 1000, 1, 80);
			// The number box sits just right of the checkbox text on the same row, and the
			// checkbox is moved down by half the height difference to center it vertically.
			fpsLimit.Left = lockFpsBox.Left + lockFpsBox.PreferredSize.Width + 1;
			fpsLimit.Top = lockFpsBox.Top;
			lockFpsBox.Top += (fpsLimit.Height - lockFpsBox.Height) / 2;
			AddCheckBox("ShowFps", "Show frame rate in game");

			AddGroupBox("");
			CheckBox checkW = AddCheckBox("WindowedMode", "Windowed Mode");
			checkW.Location = new Point(checkW.Left, 0); // to compensate for height of an empty label
			AddCheckBox("FullscreenBorderless", "Fullscreen Borderless Window");

			SwitchToTwoColumnMode();
			AddWindowSizeCombo("WindowWidth", "Window width", Video.StandardWindowWidths, Video.DefaultWindowWidth);
			AddWindowSizeCombo("WindowHeight", "Window height", Video.StandardWindowHeights, Video.DefaultWindowHeight);
		}

		/// <summary>
		/// Standard sizes are sorted largest first and the default is put at the top, so it may
		/// appear twice if it is also standard. The editable DropDown style lets the user type any
		/// size, which TryParseWindowSize later checks.
		/// </summary>
		void AddWindowSizeCombo(string name, string labelText, List<int> standardSizes, int defaultSize)
		{
			Comparison<int> comparer = (i1, i2) => i2.CompareTo(i1);
			List<int> sizes = new List<int>(standardSizes);
			sizes.Sort(comparer);
			sizes.Insert(0, defaultSize);

			ComboBox combo = AddComboBox(name, labelText, sizes, -1);
			combo.DropDownStyle = ComboBoxStyle.DropDown;
			combo.AutoCompleteMode = AutoCompleteMode.Suggest;
			combo.AutoCompleteSource = AutoCompleteSource.ListItems;
		}

		protected override void PostCreateControls()
		{
			(GetFieldByName("VSyncNote").PrimaryControl as Label).Text
				= String.Format("Note: by default, VSync feature caps framerate to the native refresh rate of your screen. However, for the smoothest gaming experience with a mimumum of input lag it is advised to limit framerate at a slightly lower level using the setting below (for example, set 56 FPS if you have ascreen with a refresh rate of 60Hz).");
		}

		protected override void InitData()
		{
			// The page starts out marked modified if reading the settings already had to adjust
			// values.
			IsModified = Video.NeedsSaving;

			DisplayMode = Video.DisplayMode;
			// Attached after the assignment so that loading the display mode does not overwrite
			// the stored aspect ratio.
			AttachFieldValueChangeEvent("DisplayMode", DisplayMode_OnChange);

			this["AspectRatio"] = Video.AspectRatio;

			this["OverallQuality"] = Video.GetOverallQuality();
			AttachFieldValueChangeEvent("OverallQuality", OverallQualityItem_OnChange);

			InitSecondaryQualityItem("TerrainQuality", Video.TerrainQuality.SelectedItem);
			InitSecondaryQualityItem("EffectsQuality", Video.EffectsQuality.SelectedItem);
			InitSecondaryQualityItem("GeometryQuality", Video.GeometryQuality.SelectedItem);
			InitSecondaryQualityItem("TextureQuality", Video.TextureQuality.SelectedItem);
			InitSecondaryQualityItem("LightingQuality", Video.LightingQuality.SelectedItem);
			InitSecondaryQualityItem("DynamicShadows", Video.DynamicShadows.SelectedItem);
			InitSecondaryQualityItem("DynamicLighting", Video.DynamicLighting.SelectedItem);
			InitSecondaryQualityItem("AntiAliasing", Video.AntiAliasing.SelectedItem);
			InitSecondaryQualityItem("TextureFiltering", Video.TextureFiltering.SelectedItem);
			InitSecondaryQualityItem("ViewDistanceScale", Video.ViewDistanceScale);

			this["EnableVSync"] = Video.EnableVSync;
			this["ShowFps"] = Video.ShowFps;
			// A stored limit of 0 means no limit. In that case the checkbox is cleared and the box
			// is prefilled with DefaultFpsRate.
			int fps = Video.LockFps;
			if (fps == 0)
			{
				LockFps = false;
				MaxFpsRate = DefaultFpsRate;
			}
			else
			{
				LockFps = true;
				MaxFpsRate = fps;
			}
			// Called directly because the LockFps handler can only react to later changes.
			UpdateMaxFpsRate();

			WindowedMode = Video.WindowedMode;
			AttachFieldValueChangeEvent("WindowedMode", WindowedMode_OnChange);
			
			this["WindowWidth"] = Video.WindowWidth;
			AttachFieldValueChangeEvent("WindowWidth", WindowWidth_OnChange);
			this["WindowHeight"] = Video.WindowHeight;
			FullscreenBorderless = Video.FullscreenBorderless;
			AttachFieldValueChangeEvent("FullscreenBorderless", FullscreenBorderless_OnChange);

			// Sets the initial enabled state of the window options once all three fields hold
			// their values.
			UpdateWindowedModeOptions();
		}

		void InitSecondaryQualityItem(string name, object value)
		{
			this[name] = value;
			AttachFieldValueChangeEvent(name, SecondaryQualityItem_OnChange);
		}

		public override bool VerifyData()
		{
			if (!VerifyWindowSize("WindowWidth", "width", Video.DefaultWindowWidth))
			{
				return false;
			}
			if (!VerifyWindowSize("WindowHeight", "height", Video.DefaultWindowHeight))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// A positive size passes. An invalid one blocks saving only when windowed mode is on
		/// without borderless; otherwise it is quietly replaced by the default. For example, an
		/// empty width in fullscreen becomes Video.DefaultWindowWidth.
		/// </summary>
		bool VerifyWindowSize(string sizeName, string sizeWord, int defaultValue)
		{
			int val = TryParseWindowSize(sizeName);
			if (val > 0) return true;
			if (WindowedMode && !FullscreenBorderless)
			{
				string message = null;
				switch (val)
				{
					case WINDOW_SIZE_ERROR_EMPTY:
						message = String.Format("Please select the {0} of the window in windowed mode.", sizeWord);
						break;
					case WINDOW_SIZE_ERROR_NOT_INTEGER:
						message = String.Format("Window {0} must be an integer number.", sizeWord);
						break;
					case WINDOW_SIZE_ERROR_NOT_POSITIVE:
						message = String.Format("Window {0} must be a positive number.", sizeWord);
						break;
					default:
						break;
				}
				OnControlError(sizeName, message);
				return false;
			}

			this[sizeName] = defaultValue;
			return true;
		}

		public override void PushData()
		{
			Video.DisplayMode = DisplayMode;
			Video.AspectRatio = (AspectRatios)this["AspectRatio"];
			PushSecondaryQualitySettings();
			Video.EnableVSync = (bool)this["EnableVSync"];
			Video.ShowFps = (bool)this["ShowFps"];
			// An unchecked limit is stored as 0, matching how InitData reads it.
			Video.LockFps = LockFps ? MaxFpsRate : 0;
			Video.WindowedMode = WindowedMode;
			// This relies on VerifyData having passed, which leaves both size fields holding
			// positive integers.
			Video.WindowWidth = TryParseWindowSize("WindowWidth");
			Video.WindowHeight = TryParseWindowSize("WindowHeight");
			Video.FullscreenBorderless = FullscreenBorderless;
		}

		void PushSecondaryQualitySettings()
		{
			Video.TerrainQuality.SelectedItem = (ConValueItem)this["TerrainQuality"];
			Video.EffectsQuality.SelectedItem = (ConValueItem)this["EffectsQuality"];
			Video.GeometryQuality.SelectedItem = (ConValueItem)this["GeometryQuality"];
			Video.TextureQuality.SelectedItem = (ConValueItem)this["TextureQuality"];
			Video.LightingQuality.SelectedItem = (ConValueItem)this["LightingQuality"];
			Video.DynamicShadows.SelectedItem = (ConValueItem)this["DynamicShadows"];
			Video.DynamicLighting.SelectedItem = (ConValueItem)this["DynamicLighting"];
			Video.AntiAliasing.SelectedItem = (ConValueItem)this["AntiAliasing"];
			Video.TextureFiltering.SelectedItem = (ConValueItem)this["TextureFiltering"];
			Video.ViewDistanceScale = (int)this["ViewDistanceScale"];
		}

		void DisplayMode_OnChange(object sender, EventArgs e)
		{
			// Changing the display mode recomputes the aspect ratio from the new mode and replaces
			// any manual choice.
			this["AspectRatio"] = DisplayMode.CalculateAspectRatio();
		}

		void OverallQualityItem_OnChange(object sender, EventArgs e)
		{
			if (ChangingQuality) return;
			ChangingQuality = true;
			// Video's secondary items are updated right away, before PushData, and then copied
			// back into the page's fields.
			Video.SetOverallQuality((ConValueItem)this["OverallQuality"]);
			this["TerrainQuality"] = Video.TerrainQuality.SelectedItem;
			this["EffectsQuality"] = Video.EffectsQuality.SelectedItem;
			this["GeometryQuality"] = Video.GeometryQuality.SelectedItem;
			this["TextureQuality"] = Video.TextureQuality.SelectedItem;
			this["LightingQuality"] = Video.LightingQuality.SelectedItem;
			this["DynamicShadows"] = Video.DynamicShadows.SelectedItem;
			this["DynamicLighting"] = Video.DynamicLighting.SelectedItem;
			this["AntiAliasing"] = Video.AntiAliasing.SelectedItem;
			this["TextureFiltering"] = Video.TextureFiltering.SelectedItem;
			this["ViewDistanceScale"] = Video.ViewDistanceScale;
			ChangingQuality = false;
		}

		void SecondaryQualityItem_OnChange(object sender, EventArgs e)
		{
			if (ChangingQuality) return;
			ChangingQuality = true;
			// The secondary values are pushed to Video first so that GetOverallQuality can derive
			// the matching overall level from them.
			PushSecondaryQualitySettings();
			this["OverallQuality"] = Video.GetOverallQuality();
			ChangingQuality = false;
		}

		void LockFps_OnChange(object sender, EventArgs e)
		{
			UpdateMaxFpsRate();
		}

		void UpdateMaxFpsRate()
		{
			if (LockFps) GetFieldByName("MaxFpsRate").Enable();
			else GetFieldByName("MaxFpsRate").Disable();
		}

		/// <summary>
		/// Not windowed disables all three fields. Windowed and borderless enables only the
		/// borderless box. Windowed alone enables the box and both sizes.
		/// </summary>
		void UpdateWindowedModeOptions()
		{
			if (WindowedMode)
			{
				GetFieldByName("FullscreenBorderless").Enable();
				if (FullscreenBorderless)
				{
					GetFieldByName("WindowWidth").Disable();
					GetFieldByName("WindowHeight").Disable();
				}
				else
				{
					GetFieldByName("WindowWidth").Enable();
					GetFieldByName("WindowHeight").Enable();
				}
			}
			else
			{
				GetFieldByName("FullscreenBorderless").Disable();
				GetFieldByName("WindowWidth").Disable();
				GetFieldByName("WindowHeight").Disable();
			}
		}

		private void WindowedMode_OnChange(object sender, EventArgs e)
		{
			UpdateWindowedModeOptions();
		}

		private void FullscreenBorderless_OnChange(object sender, EventArgs e)
		{
			UpdateWindowedModeOptions();
		}

		private void WindowWidth_OnChange(object sender, EventArgs e)
		{
			int width = TryParseWindowSize("WindowWidth");
			if (width > 0)
			{
				DisplayMode dm = DisplayMode;
				// Height follows the display mode's proportions, e.g. width 1600 on 1920x1080
				// gives 1080*1600/1920 = 900. Multiplying before dividing avoids losing precision.
				// Editing the height does not change the width.
				int height = dm.Height * width / dm.Width;
				this["WindowHeight"] = height;
			}
		}

		int TryParseWindowSize(string propName)
		{
			// ToString covers both a selected integer item and text typed into the editable combo.
			string f = this[propName].ToString().Trim();
			if (String.IsNullOrEmpty(f))
			{
				return WINDOW_SIZE_ERROR_EMPTY;
			}
			int d;
			if (!Int32.TryParse(f, out d))
			{
				return WINDOW_SIZE_ERROR_NOT_INTEGER;
			}
			if (d <= 0)
			{
				return WINDOW_SIZE_ERROR_NOT_POSITIVE;
			}
			return d;
		}

		/// <summary>
		/// The error codes are negative, so they never clash with a valid size and callers can
		/// simply test for a value above 0.
		/// </summary>
		const int WINDOW_SIZE_ERROR_EMPTY = -1;
		const int WINDOW_SIZE_ERROR_NOT_INTEGER = -2;
		const int WINDOW_SIZE_ERROR_NOT_POSITIVE = -3;

		/// <summary>
		/// Set while one quality handler updates fields whose own change events would otherwise
		/// call the other handler.
		/// </summary>
		bool ChangingQuality;
	}
}
