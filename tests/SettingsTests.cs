/*
 * Tests the two settings UIs: the property-grid form opened by Edit Settings, and the module's
 * SettingsDialog made of separate controls. Each dialog is handled by a callback given to
 * AddInFixture.Answer before the command runs. The callback reads or edits the form and closes it
 * with OK or Cancel. Stored values are then checked with GetSetting and by starting a new host
 * with clean: false and watching its behaviour or the values its dialog shows.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace T4ILabs.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Matches WinForms open forms by their Name, not by their caption.
        /// </summary>
        private static bool IsOpen(string formName) =>
            System.Windows.Forms.Application.OpenForms.Cast<Form>().Any(f => f.Name == formName);

        /// <summary>The grid's properties by category, and sets the named ones as a user editing them would.</summary>
        private static Dictionary<string, GridItem> Grid(Form form, Dictionary<string, object> edits)
        {
            // Climbs from the selected item to the root. The root's children are the categories,
            // and their children are the properties, keyed as "Category/Label".
            var grid = (PropertyGrid)AddInFixture.Find(form, "propertyGrid");
            var root = grid.SelectedGridItem;
            while (root.Parent != null)
            {
                root = root.Parent;
            }

            var items = root.GridItems.Cast<GridItem>()
                .SelectMany(category => category.GridItems.Cast<GridItem>().Select(item => (category, item)))
                .ToDictionary(p => $"{p.category.Label}/{p.item.Label}", p => p.item);
            foreach (var edit in edits)
            {
                // Edits go through each item's PropertyDescriptor on the selected object, as a
                // user's grid edit would. Single throws if a label is missing or appears in two
                // categories.
                items.Values.Single(i => i.Label == edit.Key).PropertyDescriptor.SetValue(grid.SelectedObject, edit.Value);
            }

            return items;
        }

        [Fact]
        public void EditSettingsOkStoresTheChangesAndANewStartReadsThem()
        {
            var csvFolder = Path.Combine(AddInFixture.ConfigHome, "Valrizo", "T4ILabs");
            using (var host = new AddInFixture().Load())
            {
                Dictionary<string, GridItem> items = null;
                AddInFixture.Answer("ConfigForm", form =>
                {
                    // UseMiniToolbar is turned off and the time tracker on; OK then stores both.
                    items = Grid(form, new Dictionary<string, object> { ["UseMiniToolbar"] = false, ["TimeTrackerActivated"] = true });
                    AddInFixture.Click(form, "btnOk");
                });
                host.Run("new part P", "click Edit Settings");

                Assert.Equal(new[]
                {
                    "AutoProperties/EnablePropertySyncOnNewDrawing", "CommandSearch/CommandSearchShortcut",
                    "CommandSearch/DisplayIconsInDropdown", "CommandSearch/UseCommandsWithoutEnvironment",
                    "TimeTracker/DocIdentificator", "TimeTracker/IdleTime", "TimeTracker/PathToCSV",
                    "TimeTracker/TimeTrackerActivated", "WorkPoints/UseMiniToolbar"
                }, items.Keys.OrderBy(k => k));
                Assert.Equal("Use MiniToolbar for work point tools UI", items["WorkPoints/UseMiniToolbar"].PropertyDescriptor.Description);
                // Only the search shortcut is read-only in the grid.
                Assert.Equal(new[] { "CommandSearch/CommandSearchShortcut" },
                    items.Where(i => i.Value.PropertyDescriptor.IsReadOnly).Select(i => i.Key));
                Assert.Equal("False", AddInFixture.GetSetting("UseMiniToolbar"));
                Assert.Equal("True", AddInFixture.GetSetting("TimeTrackerActivated"));
            }

            using (var host = new AddInFixture(clean: false).Load())
            {
                host.Run("new part P", "click Fixed Workpoint");
                // With UseMiniToolbar stored as false, the next start opens the dialog and no
                // MiniToolbar.
                Assert.True(IsOpen("CreateFixedWorkPointDlg"));
                Assert.False(IsOpen("MiniToolbar"));

                host.Run("save " + AddInFixture.ConfigHome, "activate P", "save");
                // The tracker is on and PathToCSV was left unset, so the report is expected under
                // the Valrizo/T4ILabs fallback folder.
                Assert.True(File.Exists(Path.Combine(csvFolder, "TimeTrackerReports.csv")));
            }
        }

        [Fact]
        public void EditSettingsCancelStoresNothing()
        {
            using (var host = new AddInFixture().Load())
            {
                AddInFixture.Answer("ConfigForm", form =>
                {
                    Grid(form, new Dictionary<string, object> { ["UseMiniToolbar"] = false });
                    AddInFixture.Click(form, "btnCancel");
                });
                host.Run("new part P", "click Edit Settings", "click Fixed Workpoint");

                // After Cancel the edited value is never stored, and the default MiniToolbar still
                // opens.
                Assert.Null(AddInFixture.GetSetting("UseMiniToolbar"));
                Assert.True(IsOpen("MiniToolbar"));
            }
        }

        /// <summary>
        /// Reads seven control values in the same order as the setting names checked below.
        /// NumericUpDown.Value is a decimal, which is why the expectations use 7m and 9m.
        /// </summary>
        private static object[] Controls(Form form) => new object[]
        {
            ((CheckBox)AddInFixture.Find(form, "cbEnablePropertySyncOnNewDrawing")).Checked,
            ((CheckBox)AddInFixture.Find(form, "cbUseMiniToolbar")).Checked,
            ((CheckBox)AddInFixture.Find(form, "OnOffTimeTracker")).Checked,
            ((NumericUpDown)AddInFixture.Find(form, "numUpDownIdleTime")).Value,
            AddInFixture.Find(form, "csvPath").Text,
            ((CheckBox)AddInFixture.Find(form, "cbDisplayIcons")).Checked,
            ((CheckBox)AddInFixture.Find(form, "cbCmdsNoEnv")).Checked
        };

        [Fact]
        public void ModuleSettingsShowTheStoredValuesAndOkSavesTheControlsForTheNextStart()
        {
            AddInFixture.SetSetting("UseMiniToolbar", false);
            AddInFixture.SetSetting("IdleTime", 7);
            AddInFixture.SetSetting("PathToCSV", "/tmp/a");
            object[] shown = null;
            using (var host = new AddInFixture(module: true, clean: false).Load())
            {
                AddInFixture.Answer("SettingsDialog", form =>
                {
                    shown = Controls(form);
                    ((CheckBox)AddInFixture.Find(form, "cbEnablePropertySyncOnNewDrawing")).Checked = false;
                    ((CheckBox)AddInFixture.Find(form, "cbUseMiniToolbar")).Checked = true;
                    ((CheckBox)AddInFixture.Find(form, "OnOffTimeTracker")).Checked = true;
                    ((NumericUpDown)AddInFixture.Find(form, "numUpDownIdleTime")).Value = 9;
                    AddInFixture.Find(form, "csvPath").Text = "/tmp/b";
                    ((CheckBox)AddInFixture.Find(form, "cbDisplayIcons")).Checked = false;
                    ((CheckBox)AddInFixture.Find(form, "cbCmdsNoEnv")).Checked = true;
                    AddInFixture.Click(form, "btnOk");
                });
                host.Run("settings");
            }

            // The three stored values appear as written, and the other controls show defaults:
            // property sync on, tracker off, icons on, commands without environment off.
            Assert.Equal(new object[] { true, false, false, 7m, "/tmp/a", true, false }, shown);
            // OK stores every control's value as a string, so an IdleTime of 9 becomes "9".
            Assert.Equal(new[] { "False", "True", "True", "9", "/tmp/b", "False", "True" },
                new[]
                {
                    "EnablePropertySyncOnNewDrawing", "UseMiniToolbar", "TimeTrackerActivated", "IdleTime", "PathToCSV",
                    "DisplayIconsInDropdown", "UseCommandsWithoutEnvironment"
                }.Select(AddInFixture.GetSetting));

            using (var host = new AddInFixture(module: true, clean: false).Load())
            {
                AddInFixture.Answer("SettingsDialog", form =>
                {
                    shown = Controls(form);
                    AddInFixture.Click(form, "btnOk");
                });
                host.Run("settings");
            }

            // The second start shows exactly the values saved by the first dialog.
            Assert.Equal(new object[] { false, true, true, 9m, "/tmp/b", false, true }, shown);
        }

        [Fact]
        public void ModuleLicenseShowsTheMessage()
        {
            using (var host = new AddInFixture(module: true).Load())
            {
                string caption = null, text = null;
                AddInFixture.Answer("MessageBoxForm", form =>
                {
                    caption = form.Text;
                    // The ?. yields null when the private msgbox_text field is missing, so the
                    // assertion below fails instead of the callback throwing.
                    text = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
                    form.Close();
                });
                host.Run("license");

                Assert.Equal("T4I Labs", caption);
                Assert.Equal("There is no license dialog for T4I Labs", text);
            }
        }
    }
}
