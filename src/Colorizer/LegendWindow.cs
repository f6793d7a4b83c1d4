/*
 * Shows color sets in a dockable legend window. It reuses the window found under a fixed internal
 * name, or creates one that hosts this LegendCtrl.
 */
using System.Collections.Generic;
using Inventor;

namespace Valrizo.T4I.Labs.Colorizer
{
	internal class LegendWindow
	{
		private readonly Application inventor;
		private LegendCtrl legendCtrl = new LegendCtrl();

		public LegendWindow(Application inventor)
		{
			this.inventor = inventor;
		}

		public void Show(IEnumerable<IColorSet> colorSets)
		{
			string dwLegendName = "T4ILabs:ColorLegend";

			DockableWindow dwLegend;
			try
			{
				// The lookup throws when no window has that name, and that exception is the cue to
				// create the window.
				dwLegend = inventor.UserInterfaceManager.DockableWindows[dwLegendName];
			}
			catch
			{
				dwLegend = inventor.UserInterfaceManager.DockableWindows.Add(
					T4ILabsExtension.ClientId, dwLegendName, "Color legend");
                dwLegend.AddChild(legendCtrl.Handle);
			}

			legendCtrl.ColorSets = colorSets;

            dwLegend.Visible = true;
		}
	}
}
