/*
 * Holds a fixed set of named display aspect ratios, each registering itself in Values as it is
 * built. Lookup by name and the nearest match for a width and height both return one of these
 * shared instances.
 */
using System.Collections.Generic;
using System.Linq;
using FH2Common;


namespace FH2Launcher.Configs
{
	public class AspectRatios
	{
		/// <summary>
		/// This must stay declared above the ratio fields, because static initializers run in
		/// textual order and each constructor adds itself to this list.
		/// </summary>
		public static readonly List<AspectRatios> Values = new List<AspectRatios>();

		public static readonly AspectRatios Ratio_4_3 = new AspectRatios("4:3");
		public static readonly AspectRatios Ratio_5_4 = new AspectRatios("5:4");
		public static readonly AspectRatios Ratio_16_9 = new AspectRatios("16:9");
		public static readonly AspectRatios Ratio_16_10 = new AspectRatios("16:10");

		public string Name { get; private set; }

		private AspectRatios(string name)
		{
			Name = name;
			Values.Add(this);
		}

		public override string ToString()
		{
			return Name;
		}

		public static AspectRatios TryGetByName(string name)
		{
			return Values.Where(v => v.Name.Eq(name)).FirstOrDefault();
		}

		/// <summary>
		/// Calculates the closest matching standard aspect ratio.
		/// </summary>
		/// <param name="width">Display Width.</param>
		/// <param name="height">Display Height.</param>
		/// <returns>The calculated aspect ratio.</returns>
		public static AspectRatios CalculateAspectRatio(int width, int height)
		{
			// The width over height quotient is matched against ascending cut-offs, e.g. 1280x1024
			// = 1.25 gives 5:4, 1680x1050 = 1.6 gives 16:10 and 1920x1080 ≈ 1.78 gives 16:9; a
			// height of zero throws DivideByZeroException.
			decimal f = (decimal)width / height;
			if (f < 1.27m) return Ratio_5_4;
			if (f < 1.47m) return Ratio_4_3;
			if (f < 1.7m) return Ratio_16_10;
			return Ratio_16_9;
		}
	}
}
