/*
 * Shared helpers for the settings pages. They open gameplay.con and hud.con in the settings
 * directory, and read integer and percentage options with clamping and a change flag. They also
 * write percentages back as fractions and create or delete empty marker files.
 */
using System.IO;
using FH2Common;


namespace FH2Launcher.Configs
{
	static class ConfigHelper
	{
		/// <summary>
		/// Each access opens a new ConFile, so a caller must keep one instance to read, edit and
		/// save it.
		/// </summary>
		public static ConFile GameplaySettingsCon
		{
			get
			{
				return new ConFile(Path.Combine(PathHelper.FhSettingsDirPath, "gameplay.con"));
			}
		}

		public static ConFile HudSettingsCon
		{
			get
			{
				return new ConFile(Path.Combine(PathHelper.FhSettingsDirPath, "hud.con"));
			}
		}

		public static int NormalizeInt(int value, int minValue, int maxValue)
		{
			if (value < minValue) value = minValue;
			else if (value > maxValue) value = maxValue;
			return value;
		}

		/// <summary>
		/// changedFlag is only ever set to true here, never cleared, so one flag can collect
		/// changes across many calls and the caller resets it.
		/// </summary>
		public static int GetIntConOption(ConFile con, string op, int defaultValue, int minValue, int maxValue, ref bool changedFlag)
		{
			int val;
			if (!con.TryGetIntOption(op, out val))
			{
				changedFlag = true;
				return defaultValue;
			}
			if (val < minValue)
			{
				changedFlag = true;
				return minValue;
			}
			if (val > maxValue)
			{
				changedFlag = true;
				return maxValue;
			}
			return val;
		}

		public static int GetPercentConOption(ConFile con, string op, int defaultValue, int minValue, int maxValue, ref bool changedFlag)
		{
			decimal val;
			if (!con.TryGetDecOption(op, out val))
			{
				changedFlag = true;
				return defaultValue;
			}
			// The cast truncates toward zero, e.g. a stored 0.335 becomes 33 and 1.5 becomes 150
			// before clamping to maxValue.
			int newVal = (int)(val * 100);
			if (newVal < minValue)
			{
				changedFlag = true;
				return minValue;
			}
			if (newVal > maxValue)
			{
				changedFlag = true;
				return maxValue;
			}
			return newVal;
		}
		
		public static void SetPercentConOption(ConFile con, string op, int value)
		{
			// Inverse of GetPercentConOption: 33 is written as 0.33.
			con.SetDecOption(op, (decimal)value / 100);
		}

		public static void CreateEmptyFile(string filePath)
		{
			File.Create(filePath).Dispose();
		}

		public static void UpdateFlagFile(string flagFilePath, bool shouldExist)
		{
			if (shouldExist)
			{
				if (!File.Exists(flagFilePath))
				{
					CreateEmptyFile(flagFilePath);
				}
			}
			else
			{
				PathHelper.DeleteFile(flagFilePath);
			}
		}
	}
}
