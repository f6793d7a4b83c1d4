/*
 * Drives command search, its JSON cache, its shortcut, usage statistics and Send feedback, mostly
 * by checking files under the fixture's configuration home and private state of the add-in. Errors
 * redirects Console.Error around one Run to capture reported command failures. SearchVm reads the
 * view model from a private field of the extension. Collector runs a local HTTP listener and
 * points the T4I_GA4_ENDPOINT variable at it, so posted usage bodies can be inspected. The last
 * test parses the XAML views and checks each binding path against the view model types.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Inventor;
using Newtonsoft.Json.Linq;
using Valrizo.T4I.Labs;
using Xunit;

namespace T4ILabs.Tests
{
    /// <summary>Command search and its cache, its shortcut, usage statistics and Send feedback.</summary>
    public class SearchTests
    {
        /// <summary>
        /// Internal name of the search command, used both as the control definition key and in the
        /// expected failure text.
        /// </summary>
        private const string SearchCmd = "Valrizo.T4I.Labs.Commands.CommandSearchCmd";
        /// <summary>
        /// Name of the dockable window that Send feedback looks up in the host.
        /// </summary>
        private const string Helpdesk = "ValrizoT4I_Helpdesk_FeedbackDockableWindow";

        private static string Cache => Path.Combine(AddInFixture.ConfigHome, "Valrizo", "T4ILabs", "CommandsCache.json");

        private static string Ga4Xml => Path.Combine(AddInFixture.ConfigHome, "Valrizo", "Usage", "T4ILabs", "GA4.xml");

        /// <summary>
        /// Writes a GA4 configuration that holds only Ga4Enabled. With no user id in it, the tests
        /// can check when one is created.
        /// </summary>
        private static void WriteGa4(string enabled)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Ga4Xml));
            File.WriteAllText(Ga4Xml, $"<Configuration><Section name=\"Ga4Config\"><Setting key=\"Ga4Enabled\" value=\"{enabled}\" /></Section></Configuration>");
        }

        /// <summary>
        /// Null when the file has no Ga4UserId setting. SingleOrDefault throws if the key appears
        /// twice.
        /// </summary>
        private static string Ga4UserId => XDocument.Load(Ga4Xml).Descendants("Setting")
            .SingleOrDefault(s => (string)s.Attribute("key") == "Ga4UserId")?.Attribute("value")?.Value;

        /// <summary>Runs a host line and returns what the command base reported on the error stream.</summary>
        private static string Errors(AddInFixture host, string line)
        {
            // The previous writer is restored in finally, so a throwing Run does not leave later
            // tests writing into this StringWriter.
            var previous = Console.Error;
            var errors = new StringWriter();
            Console.SetError(errors);
            try
            {
                host.Run(line);
            }
            finally
            {
                Console.SetError(previous);
            }

            // Empty when the command reported nothing; tests compare against "".
            return errors.ToString();
        }

        /// <summary>The add-in's CommandSearchVM (host loaded with module = true).</summary>
        private static object SearchVm(AddInFixture host) => typeof(T4ILabsExtension)
            .GetField("commandSearch", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Shell.Extension);

        /// <summary>
        /// The view model's ActiveEnvironment; null until a search has set one.
        /// </summary>
        private static Inventor.Environment VmEnvironment(object vm) =>
            (Inventor.Environment)vm.GetType().GetProperty("ActiveEnvironment").GetValue(vm);

        /// <summary>
        /// Flattens each cached command to "DisplayName|Description|BuiltIn|env: location (pinned);
        /// …", which leaves out InternalName. A whole cache then compares as one string array, for
        /// example "Ghost|Gone|False|PMxPartEnvironment: Part &gt; X &gt; Y (0)".
        /// </summary>
        private static string[] CachedCommands() => JObject.Parse(File.ReadAllText(Cache))["Commands"]
            .Select(c => $"{c["DisplayName"]}|{c["Description"]}|{c["BuiltIn"]}|" +
                         string.Join("; ", c["Environments"].Select(e => $"{e["EnvInternalName"]}: {e["CmdLocation"]} ({e["PinnedIndex"]})")))
            .ToArray();

        [Fact]
        public void SearchACommandSetsTheEnvironmentAndOpensTheView()
        {
            using (var host = new AddInFixture(module: true).Load())
            {
                host.Run("new drawing D");
                var errors = Errors(host, "click Search a command");

                // The environment is set from the active drawing before the view is opened, so it
                // holds even though opening the view fails.
                Assert.Equal("DLxDrawingEnvironment", VmEnvironment(SearchVm(host)).InternalName);
                // No WPF here: opening the view fails there and is reported as the command's failure.
                Assert.Contains($"Command {SearchCmd} failed: System.TypeInitializationException: The type initializer for 'System.Windows.Application'", errors);
            }
        }

        [Fact]
        public void SearchACommandInAnEnvironmentTheViewModelDoesNotListDoesNothing()
        {
            using (var host = new AddInFixture(module: true).Load())
            {
                host.Run("new part P");
                var vm = SearchVm(host);
                ((Dictionary<string, string>)vm.GetType().GetField("Environments").GetValue(vm)).Remove("PMxPartEnvironment");

                // The click then reports no failure and leaves the environment unset, which shows
                // that the view is never opened.
                Assert.Equal("", Errors(host, "click Search a command"));
                Assert.Null(VmEnvironment(vm));
            }
        }

        [Fact]
        public void ThePinButtonShowsWhileTheCommandHasACurrentEnvironmentAndTellsTheView()
        {
            using (var host = new AddInFixture(module: true).Load())
            {
                // The first command of the part environment: the rest are not reached, as no WPF image can be made here.
                var workPoint = ((Valrizo.T4I.Labs.CommandSearch.CommandSearchVM)SearchVm(host))
                    .EnvironmentCollectionsDictionary["PMxPartEnvironment"].First();
                var changes = new List<string>();
                workPoint.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
                // Reads the visibility through reflection and compares its string form, "Visible"
                // or "Collapsed".
                string Pin() => typeof(Valrizo.T4I.Labs.CommandSearch.CmdItem).GetProperty("PinBtnVisibility").GetValue(workPoint).ToString();

                host.Run("new part P");
                // Errors only captures and drops the expected failure of opening the view.
                Errors(host, "click Search a command");
                Assert.Equal("Visible", Pin());
                workPoint.CurrentEnvironment = null;
                Assert.Equal("Collapsed", Pin());
                // One notification when the click sets the environment and one when it is cleared:
                // 2.
                Assert.Equal(2, changes.Count(name => name == "PinBtnVisibility"));
            }
        }

        /// <summary>
        /// Checks that the first Load writes the cache that is missing before it.
        /// </summary>
        [Fact]
        public void FirstStartCachesTheHostsCommandsByTheirRibbonPlaces()
        {
            using (var host = new AddInFixture())
            {
                // Another add-in's command on two panels of the part ribbon and on the assembly ribbon.
                var ribbons = host.Inventor.UserInterfaceManager.Ribbons;
                // The final null arguments leave the button without images.
                var measure = host.Inventor.CommandManager.ControlDefinitions.AddButtonDefinition("&Measure", "OtherMeasureCmd",
                    CommandTypesEnum.kQueryOnlyCmdType, "{other}", "Measures", "Measure", null, null);
                ribbons["Part"].RibbonTabs["id_TabModel"].RibbonPanels["id_PanelA_ModelWorkFeatures"].CommandControls.AddButton(measure);
                ribbons["Part"].RibbonTabs["id_TabSketch"].RibbonPanels["id_PanelP_2DSketchDraw"].CommandControls.AddButton(measure);
                ribbons["Assembly"].RibbonTabs["id_TabAssemble"].RibbonPanels["id_PanelA_AssembleComponent"].CommandControls.AddButton(measure);
                Assert.False(File.Exists(Cache));

                host.Load();

                // The two part panels of Measure merge into one comma-separated location for
                // PMxPartEnvironment, and its assembly place follows after "; ". Sync properties
                // has no ribbon place, so its environment part is empty.
                Assert.Equal(new[]
                {
                    "Work &Point|Creates a work point|True|PMxPartEnvironment: Part > 3D Model > Work Features (-1)",
                    "Line|No description|True|PMxPartEnvironment: Part > Sketch > Create (-1)",
                    "Place|Places a component|True|AMxAssemblyEnvironment: Assembly > Assemble > Component (-1)",
                    "Sync properties|Copies the model's properties into the drawing|True|",
                    "Measure|Measures|False|PMxPartEnvironment: Part > 3D Model > Work Features, Part > Sketch > Create (-1); " +
                    "AMxAssemblyEnvironment: Assembly > Assemble > Component (-1)"
                }, CachedCommands());
            }
        }

        [Fact]
        public void LaterStartLoadsTheCacheAndUnloadingSavesIt()
        {
            using (var host = new AddInFixture())
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Cache));
                // Ghost exists only in this cache and not in the host's commands.
                File.WriteAllText(Cache, "{\"Commands\":[{\"DisplayName\":\"Ghost\",\"InternalName\":\"GhostCmd\",\"Description\":\"Gone\"," +
                                         "\"BuiltIn\":false,\"Environments\":[{\"EnvInternalName\":\"PMxPartEnvironment\",\"CmdLocation\":\"Part > X > Y\",\"PinnedIndex\":0}]}]}");
                host.Load();
                // The file is deleted after Load. The rewrite at unload, which holds exactly
                // Ghost, then shows that the loaded cache was kept in memory and written back
                // rather than rebuilt from the ribbons.
                File.Delete(Cache);

                host.Unload();

                Assert.Equal(new[] { "Ghost|Gone|False|PMxPartEnvironment: Part > X > Y (0)" }, CachedCommands());
            }
        }

        [Fact]
        public void SearchShortcutIsStoredAtUnloadAndRestoredAtTheNextStart()
        {
            // Kept beyond the first host so its override can be checked after unload.
            ControlDefinition definition;
            using (var host = new AddInFixture().Load())
            {
                host.Run($"shortcut {SearchCmd} Ctrl+K");
                definition = host.Inventor.CommandManager.ControlDefinitions[SearchCmd];
                host.Unload();
            }

            Assert.Equal("Ctrl+K", AddInFixture.GetSetting("CommandSearchShortcut"));
            // Unload stores the shortcut in the settings and also removes the override from the
            // definition.
            Assert.False(definition.IsShortcutOverridden);

            using (var host = new AddInFixture(clean: false).Load())
            {
                definition = host.Inventor.CommandManager.ControlDefinitions[SearchCmd];
                Assert.Equal("Ctrl+K", definition.OverrideShortcut);

                // Without an override at unload the stored shortcut is emptied.
                definition.OverrideShortcut = null;
                host.Unload();
            }

            // Clearing the override before unload stores an empty string, not null.
            Assert.Equal("", AddInFixture.GetSetting("CommandSearchShortcut"));
        }

        [Fact]
        public void UsageStatisticsSendEachCommandsOutcomeAtUnload()
        {
            using (var collector = new Collector())
            using (var host = new AddInFixture())
            {
                WriteGa4("True");
                // Random colors succeeds; the search command fails here because it cannot open its
                // view.
                host.Load().Run("new assembly A", "click Random colors", "click Search a command");
                // Nothing is posted while the add-in runs; events are sent at unload.
                Assert.Empty(collector.Bodies);

                host.Unload();

                // Single fails if the events were split across several posts.
                var body = JObject.Parse(collector.Bodies.Single());
                Assert.Equal(Ga4UserId, (string)body["client_id"]);
                // Events follow click order, and status is 1 for success and 0 for the failed
                // search.
                Assert.Equal(new[] { "ComponentsRandomColorCmd 1", "CommandSearchCmd 0" },
                    body["events"].Select(e => $"{e["name"]} {e["params"]["status"]}"));
                Assert.Equal("T4ILabs", (string)body["events"][0]["params"]["application_name"]);
            }
        }

        [Fact]
        public void UsageStatisticsUserIdIsMadeOnceAndAFailedSendDoesNotStopUnloading()
        {
            // test.runsettings points the endpoint at a port nothing listens on.
            string userId;
            using (var host = new AddInFixture())
            {
                WriteGa4("True");
                host.Load().Run("new assembly A", "click Random colors");
                userId = Ga4UserId;
                host.Unload();
                // The unload message still appears although the post cannot connect.
                Assert.Contains("Add-in unloaded", host.Output.ToString());
            }

            // The created user id is a Guid and is written into GA4.xml.
            Assert.True(Guid.TryParse(userId, out _));
            // The cache is still written at an unload whose post failed.
            Assert.True(File.Exists(Cache));

            using (var host = new AddInFixture(clean: false).Load())
            {
                host.Unload();
            }

            // The second start reuses the stored id instead of making a new one.
            Assert.Equal(userId, Ga4UserId);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UsageStatisticsWithoutTheFileOrDisabledMakeAndSendNothing(bool withFile)
        {
            using (var collector = new Collector())
            using (var host = new AddInFixture())
            {
                if (withFile)
                {
                    WriteGa4("False");
                }

                host.Load().Run("new assembly A", "click Random colors");
                host.Unload();

                Assert.Empty(collector.Bodies);
                // Without the file none is created; a disabled file is kept but gets no user id.
                Assert.Equal(withFile, File.Exists(Ga4Xml));
                if (withFile)
                {
                    Assert.Null(Ga4UserId);
                }
            }
        }

        [Fact]
        public void SendFeedbackShowsTheHostsHelpdeskWindow()
        {
            using (var host = new AddInFixture())
            {
                // Registers a dockable window under the helpdesk name before Load, as the host's
                // helpdesk would.
                var window = host.Inventor.UserInterfaceManager.DockableWindows.Add("{helpdesk}", Helpdesk, "Feedback");
                host.Load();

                Assert.Equal("", Errors(host, "click Send feedback"));
                Assert.True(window.Visible);
            }
        }

        [Fact]
        public void SendFeedbackWithoutTheHelpdeskOpensTheFeedbackPageOrReportsThatItCannot()
        {
            // The feedback page is an executable file here: Mono's shell execute starts such a file itself.
            // PATH holds no xdg-open, so no browser can start.
            var helpBase = Path.Combine(Path.GetTempPath(), "t4ilabs-help-" + Guid.NewGuid().ToString("N"));
            // The test expects the add-in to open "feedback-url" under T4I_HELP_BASE.
            var page = Path.Combine(helpBase, "feedback-url");
            var opened = Path.Combine(helpBase, "opened");
            Directory.CreateDirectory(helpBase);
            // When run, the script writes a marker file that proves the page was opened.
            File.WriteAllText(page, $"#!/bin/sh\necho opened > '{opened}'\n");
            Process.Start(new ProcessStartInfo("/bin/chmod", $"+x \"{page}\"") { UseShellExecute = false }).WaitForExit();
            var path = System.Environment.GetEnvironmentVariable("PATH");
            System.Environment.SetEnvironmentVariable("PATH", helpBase);
            System.Environment.SetEnvironmentVariable("T4I_HELP_BASE", helpBase);
            try
            {
                using (var host = new AddInFixture().Load())
                {
                    Assert.Equal("", Errors(host, "click Send feedback"));
                    // Polls for up to 50 × 100 ms = 5 s, since the script runs in a separate
                    // process.
                    for (var i = 0; i < 50 && !File.Exists(opened); i++)
                    {
                        Thread.Sleep(100);
                    }

                    Assert.True(File.Exists(opened));

                    // With the page gone, the second click must report the browser failure as the
                    // command's failure.
                    File.Delete(page);
                    Assert.Contains("Command Valrizo.T4I.Labs.Commands.SendFeedbackCmd failed: System.Exception: Failed to start your web browser application.",
                        Errors(host, "click Send feedback"));
                }
            }
            finally
            {
                // PATH and the help variable are restored before the folder is deleted, even when
                // an assertion fails.
                System.Environment.SetEnvironmentVariable("PATH", path);
                System.Environment.SetEnvironmentVariable("T4I_HELP_BASE", null);
                Directory.Delete(helpBase, true);
            }
        }

        /// <summary>
        /// The views bind the view model's search, placeholder, clear, popup, list, pin and pinned row, and every
        /// name they bind is a property of CommandSearchVM, or of CmdItem inside an item template.
        /// </summary>
        [Theory]
        [InlineData("CommandSearchViewLight.xaml")]
        [InlineData("CommandSearchViewDark.xaml")]
        public void ViewBindsTheSearchViewModel(string view)
        {
            // Walks up from the test output folder to the one that holds src/CommandSearch. If
            // none is found, dir becomes null and the loop throws.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "src", "CommandSearch")))
            {
                dir = dir.Parent;
            }

            var xaml = XDocument.Load(Path.Combine(dir.FullName, "src", "CommandSearch", view));
            var assembly = typeof(T4ILabsExtension).Assembly;
            var vmType = assembly.GetType("Valrizo.T4I.Labs.CommandSearch.CommandSearchVM");
            var itemType = assembly.GetType("Valrizo.T4I.Labs.CommandSearch.CmdItem");
            var vmBound = new SortedSet<string>();
            foreach (var attribute in xaml.Descendants().Attributes().Where(a => a.Value.StartsWith("{Binding")))
            {
                // "{Binding SearchText, Mode=TwoWay}" yields the binding "SearchText, Mode=TwoWay"
                // and the path "SearchText".
                var binding = attribute.Value.Substring("{Binding".Length).TrimEnd('}').Trim();
                var path = binding.Split(',')[0].Trim();
                // ElementName and RelativeSource bindings target elements, not the data context,
                // so their paths are not checked.
                if (binding.Contains("ElementName=") || path.StartsWith("RelativeSource"))
                {
                    continue;
                }

                var inTemplate = attribute.Parent.Ancestors().Any(e => e.Name.LocalName == "DataTemplate");
                // Inside a DataTemplate the context is a CmdItem, unless the path goes through
                // DataContext. to reach the view model. "DataContext.HandlePinPress", for example,
                // is checked as the view model property HandlePinPress.
                var type = inTemplate && !path.StartsWith("DataContext.") ? itemType : vmType;
                path = path.Replace("DataContext.", "");
                // GetProperty finds public properties only, so each path must be one public
                // property name.
                Assert.True(type.GetProperty(path) != null, $"{view}: {type.Name} has no property {path}");
                if (type == vmType)
                {
                    vmBound.Add(path);
                }
            }

            // The SortedSet stores each name once in ordinal order, so the expected list is sorted
            // and has no duplicates.
            Assert.Equal(new[] { "ClearSearch", "FilteredCommands", "HandlePinPress", "IsPopupOpen", "PinnedCommands",
                "PlaceholderVisibility", "SearchText", "SelectedCommand", "WrappanelItemPress" }, vmBound);
        }

        /// <summary>Collects what is posted to a listener on 127.0.0.1, the usage statistics endpoint meanwhile.</summary>
        private sealed class Collector : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Read when the Collector is constructed, so Dispose can put the previous endpoint
            /// back.
            /// </summary>
            private readonly string previous = System.Environment.GetEnvironmentVariable("T4I_GA4_ENDPOINT");
            private readonly List<string> bodies = new List<string>();

            public Collector()
            {
                // Binding port 0 lets the system choose a free port, which is released at once so
                // that the HttpListener can take it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // A background thread does not keep the test process alive if the listener never
                // closes.
                new Thread(Serve) { IsBackground = true }.Start();
                System.Environment.SetEnvironmentVariable("T4I_GA4_ENDPOINT", $"http://127.0.0.1:{port}/mp/collect");
            }

            /// <summary>
            /// Returns a copy taken under the lock, because Serve adds bodies from its own thread.
            /// </summary>
            public string[] Bodies
            {
                get
                {
                    lock (bodies)
                    {
                        return bodies.ToArray();
                    }
                }
            }

            private void Serve()
            {
                try
                {
                    while (true)
                    {
                        // GetContext blocks until a request arrives. Closing the listener in
                        // Dispose makes it throw, which ends the loop through the catch below.
                        var context = listener.GetContext();
                        using (var reader = new StreamReader(context.Request.InputStream))
                        {
                            var body = reader.ReadToEnd();
                            lock (bodies)
                            {
                                bodies.Add(body);
                            }
                        }

                        // Answers 204 No Content, so the sender gets a success reply with no body.
                        context.Response.StatusCode = 204;
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // The listener was closed.
                }
            }

            public void Dispose()
            {
                // The variable is restored before the listener closes, so the endpoint does not
                // remain pointed at this listener.
                System.Environment.SetEnvironmentVariable("T4I_GA4_ENDPOINT", previous);
                listener.Close();
            }
        }
    }
}
