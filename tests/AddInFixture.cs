/*
 * Gives each test a fresh host example with the add-in loaded on demand. The constructor wipes the
 * add-in's registry tree and config directory and then builds the shell. Load, Run and Unload
 * drive the shell, and Dispose unloads only what is still loaded, then closes leftover forms.
 * Answer lets a test reply to a modal dialog that would otherwise block Run. Tests run one at a
 * time because they share the registry, the config directory, Console.Error and the open forms.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Inventor;
using Microsoft.Win32;
using T4IHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace T4ILabs.Tests
{
    /// <summary>
    /// The add-in loaded into the host example, with the registry and ApplicationData emptied first
    /// (test.runsettings points both away from the real home).
    /// </summary>
    public class AddInFixture : IDisposable
    {
        public static readonly string ConfigHome = System.Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public readonly StringWriter Output = new StringWriter();
        public readonly Inventor.Application Inventor = new Inventor.Application();
        public readonly HostShell Shell;
        private bool loaded;

        public AddInFixture(bool module = false, bool clean = true)
        {
            if (clean)
            {
                // Passing false lets the delete pass silently when the tree does not exist yet, as
                // on a first run.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Valrizo", false);
                if (Directory.Exists(ConfigHome))
                {
                    Directory.Delete(ConfigHome, true);
                }
            }

            Shell = new HostShell(Inventor, module, Output);
        }

        public AddInFixture Load()
        {
            Shell.Load();
            loaded = true;
            return this;
        }

        /// <summary>Runs host commands, one a line.</summary>
        public AddInFixture Run(params string[] lines)
        {
            foreach (var line in lines)
            {
                Shell.Run(line);
            }

            return this;
        }

        public void Unload()
        {
            loaded = false;
            Shell.Unload();
        }

        /// <summary>
        /// Writes under the key the constructor wipes, always as an invariant-culture string, so
        /// 1.5 is stored as "1.5" whatever the test's culture.
        /// </summary>
        public static void SetSetting(string name, object value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Valrizo\T4ILabs"))
            {
                key.SetValue(name, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public static string GetSetting(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Valrizo\T4ILabs"))
            {
                return key?.GetValue(name) as string;
            }
        }

        /// <summary>Answers the next modal form named formName from a timer on this thread.</summary>
        public static void Answer(string formName, Action<Form> answer)
        {
            // A WinForms timer ticks on this thread only while messages are pumped, as they are
            // inside the dialog's modal loop, so Answer must be called before the Run that opens
            // the dialog.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                var form = System.Windows.Forms.Application.OpenForms.Cast<Form>()
                    .FirstOrDefault(f => f.Name == formName || f.GetType().Name == formName);
                if (form == null || !form.Visible)
                {
                    return;
                }

                // Disposed before answering, so the reply runs once even if answer opens another
                // form while the loop keeps pumping.
                timer.Dispose();
                answer(form);
            };
            timer.Start();
        }

        public static Control Find(Control parent, string name) => parent.Controls.Find(name, true).First();

        public static void Click(Control parent, string name) => ((Button)Find(parent, name)).PerformClick();

        public AssemblyDocument Assembly => (AssemblyDocument)Inventor.ActiveDocument;

        public void Dispose()
        {
            if (loaded)
            {
                Shell.Unload();
            }

            // ToList copies the list first because closing a form removes it from OpenForms while
            // it is being walked.
            foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
            {
                form.Close();
            }
        }
    }
}
