/*
 * Checks the colorizer end to end. Most tests load the add-in, build a four-occurrence assembly
 * and click its ribbon buttons through the host shell, then read appearances, highlight sets and
 * the legend window. The rest call the sorters, colour assigners, colorizers and legend control
 * directly. Commands report failures on Console.Error, so an empty capture means every click ran
 * through. Modal dialogs are answered from timers set up before the click.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Inventor;
using Valrizo.T4I.Labs.Colorizer;
using Xunit;
using Color = Inventor.Color;

namespace T4ILabs.Tests
{
    public class ColorTests
    {
        private const string Legend = "T4ILabs:ColorLegend";
        /// <summary>
        /// The volume heat-map button is clicked by the internal name its button definition gets
        /// from the command type's full name.
        /// </summary>
        private const string ByVolume = "Valrizo.T4I.Labs.Commands.ComponentsHeatmapColorByVolumeCmd";

        /// <summary>Four occurrences of three parts differing in part number, material, mass and volume.</summary>
        private static AddInFixture Host(bool load = true)
        {
            var host = new AddInFixture();
            if (load)
            {
                host.Load();
            }

            // Occurrences come out as P1:1, P1:2, P2:1, P3:1. By mass P2 (0.25) < P1 (1.5) < P3
            // (4), and by volume 40 < 100 < 250, so both heat maps order the sets the same way.
            return host.Run("new assembly A", "add P1 partnumber=A-1 material=Steel mass=1.5 volume=100", "add P1",
                "add P2 partnumber=B-2 material=Alu mass=0.25 volume=40", "add P3 partnumber=C-3 material=Brass mass=4 volume=250");
        }

        private static ComponentOccurrence[] Occurrences(AddInFixture host) =>
            host.Assembly.ComponentDefinition.Occurrences.ToArray();

        /// <summary>
        /// Pads each channel to three digits, e.g. red 5, green 120, blue 255 gives
        /// "[005,120,255]", the form the asset names are checked against.
        /// </summary>
        private static string Rgb(Color c) => $"[{c.Red:000},{c.Green:000},{c.Blue:000}]";

        private static string Rgb(System.Drawing.Color c) => $"[{c.R:000},{c.G:000},{c.B:000}]";

        private static Color Diffuse(Asset asset) => ((ColorAssetValue)asset["generic_diffuse"]).Value;

        /// <summary>The legend's rows: label and swatch colour.</summary>
        private static (string Label, string Rgb)[] Rows(Control legend) =>
            AddInFixture.Find(legend, "rows").Controls.Cast<Control>()
                .Select(r => (AddInFixture.Find(r, "label").Text, Rgb(AddInFixture.Find(r, "swatch").BackColor))).ToArray();

        private static Form LegendForm() =>
            System.Windows.Forms.Application.OpenForms.Cast<Form>().Last(f => f.Name == Legend && f.Visible);

        /// <summary>What commands report on the error stream while the lines run.</summary>
        private static string Errors(AddInFixture host, params string[] lines)
        {
            // Command.CommandFailed writes to Console.Error, so swapping the stream captures any
            // failed click; an empty string means none failed.
            var error = Console.Error;
            var writer = new StringWriter();
            Console.SetError(writer);
            host.Run(lines);
            Console.SetError(error);
            return writer.ToString();
        }

        [Fact]
        public void RandomColorsGivesEachPartNumberOneNamedAssetAndShowsTheLegend()
        {
            using (var host = Host())
            {
                Assert.Equal("", Errors(host, "click Random colors"));

                var occurrences = Occurrences(host);
                // Both P1 occurrences have part number A-1, so they must share the very same asset
                // object, not just an equal colour.
                Assert.Same(occurrences[0].Appearance, occurrences[1].Appearance);
                Assert.Equal(3, occurrences.Select(o => o.Appearance).Distinct().Count());
                Assert.All(occurrences, o => Assert.Equal(Rgb(Diffuse(o.Appearance)), o.Appearance.Name));
                // Legend rows follow the order in which part numbers first appear, each labelled
                // with its asset's colour.
                Assert.Equal(new[] { ("A-1", occurrences[0].Appearance.Name), ("B-2", occurrences[2].Appearance.Name),
                    ("C-3", occurrences[3].Appearance.Name) }, Rows(LegendForm()));
                Assert.Equal("Color legend", LegendForm().Text);
            }
        }

        [Fact]
        public void ColorsByMaterialAreTheSameOnEveryRun()
        {
            using (var host = Host())
            {
                host.Run("click Set colors by Material");
                var first = Occurrences(host).Select(o => o.Appearance.Name).ToArray();
                // A second run must not fail on the assets the first run made, and must give each
                // occurrence the same asset name again.
                Assert.Equal("", Errors(host, "click Set colors by Material"));

                Assert.Equal(first, Occurrences(host).Select(o => o.Appearance.Name));
                Assert.Equal(first[0], first[1]);
                Assert.Equal(new[] { "Steel", "Alu", "Brass" }, Rows(LegendForm()).Select(r => r.Label));
            }
        }

        [Theory]
        [InlineData("Highlight by Mass", "0.250 kg", "1.500 kg", "4.000 kg")]
        [InlineData(ByVolume, "40 cm3", "100 cm3", "250 cm3")]
        public void HighlightButtonsMakeOneHeatMapSetPerValueAndReplaceEarlierSets(string button, params string[] keys)
        {
            using (var host = Host())
            {
                // Clicking twice checks that the second run replaces the first run's sets, leaving
                // exactly three.
                host.Run("click " + button);
                Assert.Equal("", Errors(host, "click " + button));

                var sets = host.Assembly.HighlightSets.ToArray();
                // Sets come in ascending key order: P2 first, then both P1 occurrences together,
                // then P3.
                Assert.Equal(new[] { "P2:1", "P1:1 P1:2", "P3:1" },
                    sets.Select(s => string.Join(" ", s.Items.Cast<ComponentOccurrence>().Select(o => o.Name))));
                Assert.Equal(new[] { "[000,255,000]", "[255,255,000]", "[255,085,000]" }, sets.Select(s => Rgb(s.Color)));
                // Each legend label is the key formatted with the button's unit, e.g. mass 0.25
                // shown as "0.250 kg", paired with its set's colour.
                Assert.Equal(keys.Zip(sets, (k, s) => (k, Rgb(s.Color))), Rows(LegendForm()));
                // Highlighting sets no appearance overrides, so every occurrence keeps none.
                Assert.All(Occurrences(host), o => Assert.Null(o.Appearance));
            }
        }

        [Fact]
        public void SetColorsRunsTheChosenStepsAndKeepsTheChoices()
        {
            using (var host = Host())
            {
                foreach (var part in host.Inventor.Documents.OfType<PartDocument>())
                {
                    // P1 and P2 become Bolt and P3 becomes Nut, so grouping by Description gives
                    // two groups where part number would give three.
                    part.PropertySets[PropertySetsWrapper.DesignTrackingProperties]["Description"].Value =
                        part.DisplayName == "P3" ? "Nut" : "Bolt";
                }

                string Names(Form f, string combo) => string.Join(", ", ((ComboBox)AddInFixture.Find(f, combo)).Items.Cast<object>());
                // Registered before the click, because the click blocks in the dialog's modal
                // loop, where this timer then fires.
                AddInFixture.Answer("ColorizerDlg", form =>
                {
                    Assert.Equal("First level, Each part", Names(form, "cbSelector"));
                    Assert.Equal("Property, Material, Mass, Volume", Names(form, "cbSorter"));
                    Assert.Equal("Random colors, Heatmap", Names(form, "cbAssigner"));
                    Assert.Equal("Change appearance, Highlight only", Names(form, "cbColorizer"));
                    ((ComboBox)AddInFixture.Find(form, "cbSorter")).SelectedIndex = 2;
                    ((ComboBox)AddInFixture.Find(form, "cbSorter")).SelectedIndex = 0;
                    // Choosing Mass and then Property again before reading the grid requires the
                    // grid to show a PropertyOccurrenceSorter after a change of choice; the cast
                    // fails otherwise.
                    var sorter = (PropertyOccurrenceSorter)((PropertyGrid)AddInFixture.Find(form, "propertyGrid")).SelectedObject;
                    sorter.PropertyName = "Description";
                    AddInFixture.Click(form, "btnOk");
                });
                Assert.Equal("", Errors(host, "click Set colors"));

                var occurrences = Occurrences(host);
                Assert.Equal(2, occurrences.Select(o => o.Appearance).Distinct().Count());
                // Occurrences 0 and 2 are P1 and P2, both Bolt, so they share one asset.
                Assert.Same(occurrences[0].Appearance, occurrences[2].Appearance);
                Assert.Equal(new[] { "Bolt", "Nut" }, Rows(LegendForm()).Select(r => r.Label));

                var before = occurrences.Select(o => o.Appearance).ToArray();
                string kept = null;
                AddInFixture.Answer("ColorizerDlg", form =>
                {
                    var grid = (PropertyGrid)AddInFixture.Find(form, "propertyGrid");
                    // Reading the choices back on reopening checks that the earlier OK kept both
                    // the sorter and its property name.
                    kept = AddInFixture.Find(form, "cbSorter").Text + " " + ((PropertyOccurrenceSorter)grid.SelectedObject).PropertyName;
                    ((ComboBox)AddInFixture.Find(form, "cbAssigner")).SelectedIndex = 1;
                    // Heatmap is picked but the dialog is cancelled, so appearances and legend
                    // must stay as they were after the first run.
                    AddInFixture.Click(form, "btnCancel");
                });
                host.Run("click Set colors");

                Assert.Equal("Property Description", kept);
                Assert.Equal(before, Occurrences(host).Select(o => o.Appearance));
                Assert.Equal(new[] { "Bolt", "Nut" }, Rows(LegendForm()).Select(r => r.Label));
            }
        }

        /// <summary>
        /// Yes clears every override and leaves only the Default asset; No keeps the overrides and
        /// the material assets in use but drops the earlier random ones; Cancel keeps everything.
        /// </summary>
        [Theory]
        [InlineData("btnYes", false, "Default")]
        [InlineData("btnNo", true, "Default material")]
        [InlineData("btnCancel", true, "Default material random")]
        public void CleanupColorsAnswers(string answer, bool overridesKept, string assetsKept)
        {
            using (var host = Host())
            {
                string[] Used() => Occurrences(host).Select(o => o.Appearance.Name).Distinct().ToArray();
                host.Run("click Random colors");
                var random = Used();
                host.Run("click Set colors by Material");
                var material = Used();

                AddInFixture.Answer("PromptBox", form => AddInFixture.Click(form, answer));
                Assert.Equal("", Errors(host, "click Cleanup colors"));

                Assert.All(Occurrences(host), o => Assert.Equal(overridesKept, o.Appearance != null));
                // "random" and "material" expand to the asset names captured after each run; any
                // other word is an asset name itself.
                var expected = assetsKept.Split(' ').SelectMany(a => a == "random" ? random : a == "material" ? material : new[] { a });
                Assert.Equal(expected.OrderBy(a => a), host.Assembly.AppearanceAssets.Select(a => a.Name).OrderBy(a => a));
                Assert.Equal("", Errors(host, "click Random colors"));
            }
        }

        [Fact]
        public void ButtonsDoNothingWithoutAnAssembly()
        {
            // A part document is active, so no command may open a dialog or a dockable window.
            using (var host = new AddInFixture().Load().Run("new part P"))
            using (var watch = new Timer { Interval = 50 })
            {
                var shown = new List<string>();
                watch.Tick += (s, e) =>
                {
                    foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>()
                                 .Where(f => f.Visible && (f.Name == "PromptBox" || f.Name == "ColorizerDlg")).ToList())
                    {
                        shown.Add(form.Name);
                        // Setting DialogResult closes a modal form, so a wrongly shown dialog is
                        // recorded instead of hanging the test.
                        form.DialogResult = DialogResult.Cancel;
                    }
                };
                watch.Start();

                Assert.Equal("", Errors(host, "click Random colors", "click Set colors by Material", "click Highlight by Mass",
                    "click " + ByVolume, "click Set colors", "click Cleanup colors"));
                Assert.Empty(shown);
                Assert.DoesNotContain(host.Inventor.UserInterfaceManager.DockableWindows.Cast<DockableWindow>(), w => w.Visible);
            }
        }

        [Theory]
        [InlineData("Property", "A-1", "a-1")]
        [InlineData("Material", "Steel", "steel")]
        [InlineData("Mass", "1.5", "1.5000001")]
        [InlineData("Volume", "100", "100.0001")]
        public void SortersGroupByExactKeyAndLeaveOutUnreadableOccurrences(string sorter, string key1, string key2)
        {
            // The add-in is not loaded here; the sorters are made and called directly.
            using (var host = new AddInFixture().Run("new assembly A", "add P1 partnumber=A-1 material=Steel mass=1.5 volume=100",
                       "add P1", "add P2 partnumber=a-1 material=steel mass=1.5000001 volume=100.0001",
                       "add P3 partnumber=C-3 material=Brass mass=4 volume=250"))
            {
                var occurrences = Occurrences(host);
                // The suppressed P3 occurrence must be left out of every group.
                occurrences[3].Suppressed = true;
                var sort = new IOccurrenceSorter[] { new PropertyOccurrenceSorter(), new MaterialOccurrenceSorter(),
                    new MassOccurrenceSorter(), new VolumeOccurrenceSorter() }.Single(s => s.ToString() == sorter);

                var sets = sort.Sort(occurrences).ToArray();

                // P2's keys differ from P1's only by letter case or a tiny amount, yet form their
                // own group, so keys compare exactly. InvariantCulture keeps the decimal point in
                // "1.5".
                Assert.Equal(new[] { key1, key2 }, sets.Select(s => Convert.ToString(s.Key, System.Globalization.CultureInfo.InvariantCulture)));
                Assert.Equal(new[] { "P1:1 P1:2", "P2:1" }, sets.Select(s => string.Join(" ", s.Occurrences.Select(o => o.Name))));
            }
        }

        /// <summary>
        /// Each set holds only the first occurrence; the assigners work from the keys.
        /// </summary>
        private static IColorSet[] Sets(AddInFixture host, params double[] keys) =>
            keys.Select(k => (IColorSet)new ColorSet { Key = k, Occurrences = Occurrences(host).Take(1).ToList() }).ToArray();

        [Theory]
        [InlineData(1, "[255,255,000]")]
        [InlineData(5, "[000,255,000] [102,255,000] [255,255,000] [255,153,000] [255,051,000]")]
        public void HeatMapRunsFromGreenThroughYellowToRedByAscendingKey(int count, string colours)
        {
            using (var host = Host(false))
            {
                // Keys go in descending, e.g. 5,4,3,2,1, and must come back ascending from green
                // to red; a single set gets yellow.
                var sets = new HeatMapColorAssigner().AssignColors(Sets(host, Enumerable.Range(1, count).Reverse().Select(k => (double)k).ToArray())).ToArray();

                Assert.Equal(Enumerable.Range(1, count).Select(k => (double)k), sets.Select(s => (double)s.Key));
                Assert.Equal(colours, string.Join(" ", sets.Select(s => Rgb(s.Color))));
            }
        }

        [Fact]
        public void SeededColorsRepeatOnEveryCall()
        {
            using (var host = Host(false))
            {
                // A fixed seed must give the same three distinct colours from the same assigner
                // and from a new one.
                var assigner = new RandomColorAssigner { Seed = 1 };
                var first = assigner.AssignColors(Sets(host, 1, 2, 3)).Select(s => Rgb(s.Color)).ToArray();

                Assert.Equal(first, assigner.AssignColors(Sets(host, 1, 2, 3)).Select(s => Rgb(s.Color)));
                Assert.Equal(first, new RandomColorAssigner { Seed = 1 }.AssignColors(Sets(host, 1, 2, 3)).Select(s => Rgb(s.Color)));
                Assert.Equal(3, first.Distinct().Count());
            }
        }

        [Fact]
        public void AnAppearanceAssetIsReusedByItsName()
        {
            using (var host = Host(false))
            {
                var occurrences = Occurrences(host);
                var colour = new Color { Red = 5, Green = 120, Blue = 255, Opacity = 1 };
                IColorSet[] Sets() => new IColorSet[]
                {
                    new ColorSet { Key = 1, Occurrences = occurrences.Take(2).ToList(), Color = colour },
                    new ColorSet { Key = 2, Occurrences = occurrences.Skip(3).ToList(), Color = colour }
                };

                // Two colorizers each apply two sets of one colour; all must share a single asset
                // named after that colour, added once next to Default.
                new AppearanceOccurrenceColorizer().Apply(Sets());
                new AppearanceOccurrenceColorizer().Apply(Sets());

                Assert.Equal(new[] { "Default", "[005,120,255]" }, host.Assembly.AppearanceAssets.Select(a => a.Name));
                // The host's asset collection counts from 1, so index 2 is the added asset.
                Assert.Equal("[005,120,255]", Rgb(Diffuse(host.Assembly.AppearanceAssets[2])));
                Assert.Equal(new[] { "[005,120,255]", "[005,120,255]", null, "[005,120,255]" }, occurrences.Select(o => o.Appearance?.Name));
            }
        }

        [Fact]
        public void HighlightingRemovesEveryEarlierHighlightSet()
        {
            using (var host = Host(false))
            {
                // A set made outside the colorizer must be removed as well.
                host.Assembly.CreateHighlightSet().Color = new Color();

                new HighlightSetOccurrenceColorizer().Apply(new[]
                    { new ColorSet { Key = 1, Occurrences = Occurrences(host).Take(1).ToList(), Color = new Color { Red = 9 } } });

                Assert.Equal(new[] { "[009,000,000]" }, host.Assembly.HighlightSets.Select(s => Rgb(s.Color)));
            }
        }

        [Fact]
        public void LegendShowsOneRowPerSetAndReplacesItsRows()
        {
            using (var legend = new LegendCtrl())
            {
                // KeyFormat is applied to the key, so 1.5 with "{0:N3} kg" shows as "1.500 kg"; a
                // key with no format shows as it is.
                legend.ColorSets = new IColorSet[]
                {
                    new ColorSet { Key = 1.5, KeyFormat = "{0:N3} kg", Color = new Color { Red = 5, Green = 120, Blue = 255 } },
                    new ColorSet { Key = "A-1", Color = new Color { Green = 255 } }
                };
                Assert.Equal(new[] { ("1.500 kg", "[005,120,255]"), ("A-1", "[000,255,000]") }, Rows(legend));

                // Assigning new sets replaces the rows rather than adding to them.
                legend.ColorSets = new IColorSet[] { new ColorSet { Key = 100.0, KeyFormat = "{0:N0} cm3", Color = new Color() } };
                Assert.Equal(new[] { ("100 cm3", "[000,000,000]") }, Rows(legend));
            }
        }
    }
}
