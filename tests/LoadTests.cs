/*
 * Loads the add-in into a scripted host, compares the buttons it adds to each environment's ribbon
 * panel with fixed lists, then unloads it. It then checks that the add-in's command definitions,
 * its tab and its extra built-in panel buttons are gone.
 */
using System.Linq;
using Inventor;
using Xunit;

namespace T4ILabs.Tests
{
    public class LoadTests
    {
        /// <summary>
        /// A control with no ControlDefinition, such as a separator, is listed as "|", so the
        /// expected arrays also show how the buttons are grouped.
        /// </summary>
        private static string[] Buttons(RibbonPanel panel) =>
            panel.CommandControls.Cast<CommandControl>().Select(c => c.ControlDefinition?.DisplayName ?? "|").ToArray();

        [Fact]
        public void ActivateBuildsTheRibbonAndDeactivateRemovesIt()
        {
            using (var host = new AddInFixture().Load())
            {
                var ribbons = host.Inventor.UserInterfaceManager.Ribbons;
                // Finds the tab and panel by display name only. Single throws when there is none
                // or more than one, so a duplicated tab also fails the test.
                RibbonPanel Panel(string ribbon, string tab) =>
                    ribbons[ribbon].RibbonTabs.Cast<RibbonTab>().Single(t => t.DisplayName == "Be.Smart Labs")
                        .RibbonPanels.Cast<RibbonPanel>().Single(p => p.DisplayName == "Be.Smart T4I Labs");

                Assert.Equal(new[]
                {
                    "Fixed Workpoint", "Edit Workpoint", "|", "Random colors", "Set colors by Material", "Highlight by Mass",
                    "Set colors", "Cleanup colors", "|", "Search a command", "|", "Edit Settings", "Send feedback"
                }, Buttons(Panel("Assembly", "Valrizo.T4I.AsmTab")));
                Assert.Equal(new[] { "Fixed Workpoint", "Edit Workpoint", "|", "Search a command", "|", "Edit Settings", "Send feedback" },
                    Buttons(Panel("Part", "Valrizo.T4I.PrtTab")));
                Assert.Equal(new[] { "Search a command", "|", "Edit Settings", "Send feedback" },
                    Buttons(Panel("Drawing", "Valrizo.T4I.DrwTab")));
                // The built-in Part work features panel gains the two workpoint buttons after the
                // host's own Work &Point.
                var workFeatures = ribbons["Part"].RibbonTabs["id_TabModel"].RibbonPanels["id_PanelA_ModelWorkFeatures"];
                Assert.Equal(new[] { "Work &Point", "Fixed Workpoint", "Edit Workpoint" }, Buttons(workFeatures));

                host.Unload();

                var definitions = host.Inventor.CommandManager.ControlDefinitions.Cast<ControlDefinition>();
                // Every definition whose internal name starts with the add-in's prefix must be
                // removed.
                Assert.DoesNotContain(definitions, d => d.InternalName.StartsWith("Valrizo.T4I.Labs"));
                Assert.Equal(new[] { "Work &Point" }, Buttons(workFeatures));
                Assert.DoesNotContain(ribbons["Assembly"].RibbonTabs.Cast<RibbonTab>(), t => t.DisplayName == "Be.Smart Labs");
            }
        }
    }
}
