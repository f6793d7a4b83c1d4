/*
 * Gives each color set a random opaque RGB color, built through the application's transient
 * objects.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Inventor;

namespace Valrizo.T4I.Labs.Colorizer
{
	internal class RandomColorAssigner : ColorizerComponent, IColorAssigner
	{
		private Inventor.Application inventor;
		private Random random = new Random();
		private int seed;
		public int Seed
		{
			get { return seed; }
			set
			{
				seed = value;
				random = new Random(seed);
			}
		}

		public IEnumerable<IColorSet> AssignColors(IEnumerable<IColorSet> colorSets)
		{
			if(!colorSets.Any()) { return colorSets; }

			// A nonzero Seed restarts the generator on every call, so the same seed and set order
			// repeat the same colors; with 0 the existing generator simply continues.
			if(Seed != 0)
			{
				random = new Random(Seed);
			}

			// Needs the first set to contain at least one occurrence, since that occurrence is the
			// only route to the application.
			inventor = colorSets.FirstOrDefault().Occurrences.FirstOrDefault().Application
				as Inventor.Application;

			foreach(var colorSet in colorSets)
			{
				colorSet.Color = inventor.TransientObjects.CreateColor(
					(byte)random.Next(256),
					(byte)random.Next(256),
					(byte)random.Next(256), 1);
			}

			return colorSets;
		}

		public override string ToString()
		{
			return "Random colors";
		}
	}
}
