/*
 * Exercises the add-in's document event handling in a scripted host: the time tracker's CSV report
 * and idle limit, property sync into new drawings, and saving while a sketch is in edit. Most
 * tests create and dispose a default fixture, write settings through the static AddInFixture
 * calls, and then load a host with clean: false so that it starts with those settings. They then
 * drive it with Run script lines. Some tests use reflection to read or move the add-in's private
 * state, either to observe it or to create an idle gap without waiting. The constructor creates a
 * temp folder for each test instance, and Dispose deletes it with its contents.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Inventor;
using Xunit;

namespace T4ILabs.Tests
{
    public class EventTests : IDisposable
    {
        /// <summary>
        /// Key of the property set whose "Part Number" the drawing test reads and expects the sync
        /// to overwrite.
        /// </summary>
        private const string DesignTracking = "{32853F0F-3444-11D1-9E93-0060B03C1CA6}";
        /// <summary>
        /// Binding flags for private instance members, used for every reflective look into the
        /// add-in's and the host's internals.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Where the report is expected when PathToCSV is empty or names a missing folder:
        /// Valrizo/T4ILabs under the fixture's configuration home.
        /// </summary>
        private static readonly string Fallback = System.IO.Path.Combine(AddInFixture.ConfigHome, "Valrizo", "T4ILabs");
        /// <summary>
        /// A fresh Guid per test instance keeps report files and saved parts apart between tests.
        /// </summary>
        private readonly string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "t4i-events-" + Guid.NewGuid());

        public EventTests() => Directory.CreateDirectory(folder);

        /// <summary>
        /// The recursive delete also removes the report and the parts saved into the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// GetField returns null for an unknown name, so a misspelt field shows up here as a
        /// NullReferenceException.
        /// </summary>
        private static object Field(object owner, string name) => owner.GetType().GetField(name, Private).GetValue(owner);

        private static string[] Csv(string folder)
        {
            // Returning null when no report exists lets tests tell "nothing written" apart from an
            // empty report.
            var file = System.IO.Path.Combine(folder, "TimeTrackerReports.csv");
            return System.IO.File.Exists(file) ? System.IO.File.ReadAllLines(file) : null;
        }

        /// <summary>Time tracker on, reports into folder; P and Q saved once (never saved before: not tracked).</summary>
        private AddInFixture TrackedParts(string pathToCsv, bool module = false)
        {
            // Settings are written before Load so the add-in reads them when it starts.
            AddInFixture.SetSetting("TimeTrackerActivated", true);
            AddInFixture.SetSetting("PathToCSV", pathToCsv);
            // P and Q are saved once into the folder here, so they count as tracked documents
            // before the test's own activations begin.
            return new AddInFixture(module, clean: false).Load()
                .Run("new part P", $"save {folder}", "new part Q", $"save {folder}");
        }

        /// <summary>
        /// Time is counted between activations. Q is active during the first 1.1 s sleep and P
        /// during the second, and each later save writes one line, so both lines are expected to
        /// show 00:00:01.
        /// </summary>
        [Fact]
        public void TimeTrackerAppendsALinePerSaveOfATrackedDocument()
        {
            new AddInFixture().Dispose();
            using (var host = TrackedParts(folder))
            {
                host.Run("activate P", "activate Q");
                Thread.Sleep(1100);
                host.Run("activate P");
                Thread.Sleep(1100);
                host.Run("sketch", "save", "activate Q", "save");

                var lines = Csv(folder);
                // One header line plus one line per save: two saves give three lines.
                Assert.Equal(3, lines.Length);
                Assert.Equal("Part number,Doc type,User,Record created,Time tracked", lines[0]);
                var user = host.Inventor.UserName;
                // The doubled braces in the interpolated string produce the regex quantifier {4}.
                // The record date must therefore look like 12-03-2024 09:15.
                Assert.Matches($@"^P,\.ipt,{user},\d\d-\d\d-\d{{4}} \d\d:\d\d,00:00:01$", lines[1]);
                Assert.Matches($@"^Q,\.ipt,{user},\d\d-\d\d-\d{{4}} \d\d:\d\d,00:00:01$", lines[2]);
            }
        }

        /// <summary>
        /// With TimeTrackerActivated never set, the test expects no report either in the configured
        /// folder or in the fallback.
        /// </summary>
        [Fact]
        public void TimeTrackerOffWritesNothing()
        {
            new AddInFixture().Dispose();
            AddInFixture.SetSetting("PathToCSV", folder);
            using (var host = new AddInFixture(clean: false).Load())
            {
                host.Run("new part P", $"save {folder}", "activate P", "save");
                Assert.Null(Csv(folder));
                Assert.Null(Csv(Fallback));
            }
        }

        /// <summary>
        /// Both an empty path and a nonexistent folder send the report to Fallback. After unload,
        /// the setting itself holds Fallback.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("/no/such/folder")]
        public void WithoutAFolderTheReportGoesUnderApplicationDataAndTheSettingTakesIt(string pathToCsv)
        {
            new AddInFixture().Dispose();
            using (var host = TrackedParts(pathToCsv))
            {
                host.Run("activate P", "save", "save");
                // Header plus the two saves made after activating P.
                Assert.Equal(3, Csv(Fallback).Length);
                host.Unload();
                Assert.Equal(Fallback, AddInFixture.GetSetting("PathToCSV"));
            }
        }

        /// <summary>An idle gap made by moving the active record's time stamp back; the change that ends it counts it
        /// only under the limit (IdleTime in minutes).</summary>
        [Theory]
        [InlineData(90, 2, "00:01:30")]
        [InlineData(90, 1, "00:00:00")]
        public void IdleGapsOverTheLimitAreNotCounted(int gapSeconds, int idleMinutes, string tracked)
        {
            // IdleTime is in minutes.
            new AddInFixture().Dispose();
            AddInFixture.SetSetting("IdleTime", idleMinutes);
            using (var host = TrackedParts(folder, module: true))
            {
                host.Run("activate P");
                // Reaches the tracker through the extension's private field, then the record of
                // the active document through a private property.
                var tracker = Field(host.Shell.Extension, "timeTracker");
                var record = tracker.GetType().GetProperty("lastActiveRecord", Private).GetValue(tracker);
                var stamp = record.GetType().GetProperty("DocsLastTimeStamp");
                // Moving the time stamp back by gapSeconds makes the next change see a gap of that
                // length. With 90 s and a 2-minute limit, the gap is counted as 00:01:30; with a
                // 1-minute limit, it is dropped and 00:00:00 remains.
                stamp.SetValue(record, (DateTime)stamp.GetValue(record) - TimeSpan.FromSeconds(gapSeconds));
                host.Run("sketch", "save");

                // Index 1 is the first data line after the header.
                Assert.EndsWith("," + tracked, Csv(folder)[1]);
            }
        }

        [Theory]
        [InlineData(0, 3)]
        [InlineData(11, 3)]
        [InlineData(10, 10)]
        public void TheIdleLimitIsKeptWithinOneToTenMinutesElseThree(int minutes, int kept)
        {
            // Builds a TimeTracker directly, with no loaded host, over a configuration backed by
            // an EmptyConfigurationManager. The test expects 0 and 11 minutes to become 3 and 10
            // to be kept.
            var tracker = new Valrizo.T4I.Labs.TimeTracker(new Inventor.Application(),
                new Valrizo.T4I.Labs.Configuration.PrileLinConfig(new Valrizo.ArkDev.MfgCommon.Configuration.EmptyConfigurationManager()));
            tracker.IdleTimeLimit = TimeSpan.FromMinutes(minutes);
            Assert.Equal(TimeSpan.FromMinutes(kept), tracker.IdleTimeLimit);
        }

        [Theory]
        [InlineData(null, 1)]
        [InlineData(false, 0)]
        public void ANewDrawingGetsTheModelsPropertiesOnceItsFirstViewIsPlaced(object enabled, int syncs)
        {
            new AddInFixture().Dispose();
            // A null case leaves the setting unset, and the test expects the sync to happen then;
            // false turns it off.
            if (enabled != null)
            {
                AddInFixture.SetSetting("EnablePropertySyncOnNewDrawing", enabled);
            }

            using (var host = new AddInFixture(clean: false).Load())
            {
                // A drawing's Part Number is its own name, "D", until the first view is placed.
                // After the sync it takes the assembly's value, "A".
                host.Run("new assembly A", "add P1 partnumber=A-1", "new drawing D");
                var drawing = host.Inventor.ActiveDocument;
                var partNumber = drawing.PropertySets[DesignTracking]["Part Number"];
                Assert.Equal("D", partNumber.Value);

                // Two views are placed, and the output count of 1 shows that only the first one
                // triggers the sync.
                host.Run("view", "view");

                Assert.Equal(syncs == 1 ? "A" : "D", partNumber.Value);
                Assert.Equal(syncs, host.Output.ToString().Split('\n').Count(l => l.StartsWith("Synced properties of A into D")));
            }
        }

        [Fact]
        public void ADrawingWithoutViewsStaysWatchedAndItsWatcherIsDroppedAfterItsSync()
        {
            using (var host = new AddInFixture(module: true).Load())
            {
                // The watcher's private list of documents that are waiting for their sync.
                var watched = (System.Collections.IList)Field(Field(host.Shell.Extension, "appEventsWatcher"), "watchedDocuments");
                host.Run("new part P", "new drawing D");
                var drawing = host.Inventor.ActiveDocument;
                // Kept so that the handler field can still be checked after the watcher is
                // dropped.
                var events = drawing.DocumentEvents;
                // The host reports a change to the drawing that places no view.
                typeof(Document).GetMethod("Change", Private).Invoke(drawing,
                    new object[] { CommandTypesEnum.kNonShapeEditCmdType, (Action)(() => { }) });

                // The change placed no view, so D stays in the list and nothing is synced yet.
                Assert.Single(watched);
                Assert.DoesNotContain("Synced", host.Output.ToString());

                host.Run("view");

                Assert.Empty(watched);
                // A null OnChange delegate means the watcher's handler was unsubscribed from the
                // drawing's events.
                Assert.Null(typeof(DocumentEvents).GetField("OnChange", Private).GetValue(events));
                Assert.Contains("Synced properties of P into D", host.Output.ToString());
            }
        }

        /// <summary>
        /// The save with a folder must not end the sketch edit while the add-in is loaded.
        /// </summary>
        [Fact]
        public void SavingAPartWhileEditingASketchLeavesTheSketchInEdit()
        {
            using (var host = new AddInFixture().Load())
            {
                host.Run("new part P", "sketch");
                var sketch = host.Inventor.ActiveEditObject;
                Assert.IsType<PlanarSketch>(sketch);

                host.Run($"save {folder}");
                Assert.Same(sketch, host.Inventor.ActiveEditObject);

                host.Unload();
                host.Run("save");
                // After Unload the same save ends the edit and the document becomes the active
                // edit object. This shows that keeping the sketch in edit comes from the add-in.
                Assert.Same(host.Inventor.ActiveDocument, host.Inventor.ActiveEditObject);
            }
        }
    }
}
