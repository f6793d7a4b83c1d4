/*
 * Drives the add-in's Fixed Workpoint and Edit Workpoint commands end to end through an
 * AddInFixture host, then checks the resulting work points, their grounding and any mate
 * constraints. Each test loads a fresh host with the UseMiniToolbar setting and a new part or
 * assembly, clicks a command, fills the visible UI and presses a button. The helpers translate
 * between the mini toolbar's bare control names and the dialog's prefixed ones. Edit registers
 * answers for the pick list and the UI-choice prompt before clicking. Lengths are typed in
 * millimetres but read back in centimetres, so 10 mm is asserted as 1.
 */
using System.Linq;
using System.Windows.Forms;
using Inventor;
using Xunit;

namespace T4ILabs.Tests
{
    /// <summary>
    /// Fixed Workpoint and Edit Workpoint through the mini toolbar (Form "MiniToolbar") and the dialog
    /// (Form "CreateFixedWorkPointDlg"), in documents with millimetres as length units (database units cm).
    /// </summary>
    public class WorkPointTests
    {
        private static AddInFixture Load(bool miniToolbar, string document)
        {
            var host = new AddInFixture();
            // The setting is set before Load, so it is already in place when the add-in loads.
            AddInFixture.SetSetting("UseMiniToolbar", miniToolbar);
            // "new part P" or "new assembly A" opens the document the test works in.
            return host.Load().Run("new " + document);
        }

        /// <summary>
        /// Only visible forms count, so a UI that has been closed or hidden no longer appears here.
        /// </summary>
        private static Form[] Uis() => System.Windows.Forms.Application.OpenForms.Cast<Form>()
            .Where(f => f.Visible && (f.Name == "MiniToolbar" || f.Name == "CreateFixedWorkPointDlg")).ToArray();

        /// <summary>
        /// Single throws on zero or several matches, so each call also asserts that exactly one UI
        /// is showing.
        /// </summary>
        private static Form Ui() => Uis().Single();

        private static bool Mini(Form ui) => ui.Name == "MiniToolbar";

        /// <summary>
        /// The mini toolbar names its text boxes by the bare axis, while the dialog prefixes "tb",
        /// as in "tbX".
        /// </summary>
        private static TextBox Box(Form ui, string axis) => (TextBox)AddInFixture.Find(ui, Mini(ui) ? axis : "tb" + axis);

        private static void Fill(Form ui, string x, string y, string z, bool grounded)
        {
            Box(ui, "X").Text = x;
            Box(ui, "Y").Text = y;
            Box(ui, "Z").Text = z;
            ((CheckBox)AddInFixture.Find(ui, Mini(ui) ? "Fixed" : "cbFixed")).Checked = grounded;
        }

        /// <summary>button: OK, Apply or Cancel.</summary>
        private static void Press(Form ui, string button) =>
            AddInFixture.Click(ui, Mini(ui) ? button : "btn" + (button == "OK" ? "Ok" : button));

        private static string Error(Form ui) => AddInFixture.Find(ui, Mini(ui) ? "Error" : "lblError").Text;

        /// <summary>
        /// A part goes through PartDocument; any other active document is cast as an assembly, and
        /// that cast throws if it is not one.
        /// </summary>
        private static ComponentDefinition Definition(AddInFixture host) => host.Inventor.ActiveDocument is PartDocument part
            ? (ComponentDefinition)part.ComponentDefinition
            : ((AssemblyDocument)host.Inventor.ActiveDocument).ComponentDefinition;

        private static WorkPoint[] Points(AddInFixture host) => Definition(host).WorkPoints.ToArray();

        private static void AssertAt(WorkPoint point, double x, double y, double z)
        {
            // Compared to 9 decimal places, with expected values in centimetres.
            Assert.Equal(x, point.Point.X, 9);
            Assert.Equal(y, point.Point.Y, 9);
            Assert.Equal(z, point.Point.Z, 9);
        }

        /// <summary>
        /// Coordinates go in directly as centimetres, with no unit parsing.
        /// </summary>
        private static WorkPoint AddPoint(AddInFixture host, double x, double y, double z) =>
            Definition(host).WorkPoints.AddFixed(host.Inventor.TransientGeometry.CreatePoint(x, y, z));

        /// <summary>Clicks Edit Workpoint, picking the point named pick (null: cancel) and answering the prompt.</summary>
        private static void Edit(AddInFixture host, string pick, string promptButton)
        {
            // The answers are registered before the command is clicked, so they are in place when
            // the pick form and prompt open during it.
            AddInFixture.Answer("PickForm", form =>
            {
                var items = (ListBox)AddInFixture.Find(form, "lbItems");
                // A null pick leaves nothing selected and cancels; otherwise the named item is
                // selected and confirmed.
                items.SelectedIndex = pick == null ? -1 : items.Items.IndexOf(pick);
                AddInFixture.Click(form, pick == null ? "btnCancel" : "btnOk");
            });
            // A null promptButton registers no prompt handler, as when the pick is cancelled.
            // "close" shuts the prompt without pressing a button.
            if (promptButton != null)
            {
                AddInFixture.Answer("PromptBox", form =>
                {
                    if (promptButton == "close")
                    {
                        form.Close();
                    }
                    else
                    {
                        AddInFixture.Click(form, promptButton);
                    }
                });
            }

            host.Run("click Edit Workpoint");
        }

        [Theory]
        [InlineData(true, "part P")]
        [InlineData(false, "part P")]
        [InlineData(true, "assembly A")]
        [InlineData(false, "assembly A")]
        public void FixedWorkpointMakesAGroundedPoint(bool miniToolbar, string document)
        {
            using (var host = Load(miniToolbar, document))
            {
                host.Run("click Fixed Workpoint");
                var ui = Ui();
                Assert.Equal(miniToolbar, Mini(ui));
                // 10, 20 and 5 mm are expected back as 1, 2 and 0.5 cm.
                Fill(ui, "10 mm", "20 mm", "5 mm", true);
                Press(ui, "OK");

                var point = Points(host).Single();
                AssertAt(point, 1, 2, 0.5);
                Assert.True(point.Grounded);
                // A grounded point gets no dependents, and OK closes the UI.
                Assert.Empty(point.Dependents);
                Assert.Empty(Uis());
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NotFixedInAnAssemblyMatesThePointToTheOriginPlanes(bool miniToolbar)
        {
            using (var host = Load(miniToolbar, "assembly A"))
            {
                host.Run("click Fixed Workpoint");
                Fill(Ui(), "10 mm", "20 mm", "5 mm", false);
                Press(Ui(), "OK");

                var point = Points(host).Single();
                var planes = Definition(host).WorkPlanes;
                Assert.False(point.Grounded);
                AssertAt(point, 1, 2, 0.5);
                // Without grounding in an assembly, the point is held by one mate per origin
                // plane, planes 1 to 3 in X, Y, Z order, each with the plane first and the point
                // second.
                var mates = point.Dependents.Cast<MateConstraint>().ToArray();
                Assert.Equal(new object[] { planes[1], planes[2], planes[3] }, mates.Select(m => m.EntityOne));
                Assert.All(mates, m => Assert.Same(point, m.EntityTwo));
                // Offsets keep the typed expressions while their values are in centimetres, so "10
                // mm" has Value 1.
                Assert.Equal(new[] { "10 mm", "20 mm", "5 mm" }, mates.Select(m => m.Offset.Expression));
                Assert.Equal(new[] { 1, 2, 0.5 }, mates.Select(m => m.Offset.Value));
            }
        }

        [Fact]
        public void NotFixedInAPartLeavesThePointFree()
        {
            // Only the dialog is used here; in a part, not fixed gives a point with neither
            // grounding nor mates.
            using (var host = Load(false, "part P"))
            {
                host.Run("click Fixed Workpoint");
                Fill(Ui(), "10 mm", "20 mm", "5 mm", false);
                Press(Ui(), "OK");

                var point = Points(host).Single();
                Assert.False(point.Grounded);
                Assert.Empty(point.Dependents);
                AssertAt(point, 1, 2, 0.5);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ApplyKeepsTheUiOpenAndCancelMakesNothing(bool miniToolbar)
        {
            using (var host = Load(miniToolbar, "part P"))
            {
                host.Run("click Fixed Workpoint");
                var ui = Ui();
                // Y and Z are unitless "0"; only X changes between the Apply presses.
                Fill(ui, "10 mm", "0", "0", true);
                Press(ui, "Apply");
                Box(ui, "X").Text = "30 mm";
                Press(ui, "Apply");
                // Apply creates a point each time and keeps the same form open.
                Assert.Same(ui, Ui());
                Box(ui, "X").Text = "50 mm";
                // Cancel closes the UI and discards the 50 mm that was never applied.
                Press(ui, "Cancel");

                Assert.Empty(Uis());
                // Two points remain, with X at 1 and 3 cm in creation order.
                Assert.Equal(new[] { 1.0, 3.0 }, Points(host).Select(p => p.Point.X));
            }
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, false)]
        [InlineData(true, true)]
        [InlineData(false, true)]
        public void RunningTheCommandWhileItsUiIsOpenStartsOver(bool miniToolbar, bool edit)
        {
            using (var host = Load(miniToolbar, "part P"))
            {
                // In the edit case a point at the origin is made first and both starts pick it.
                // Yes in the prompt gives the mini toolbar and No gives the dialog, matching
                // miniToolbar.
                var point = edit ? AddPoint(host, 0, 0, 0) : null;
                void Start()
                {
                    if (edit)
                    {
                        Edit(host, point.Name, miniToolbar ? "btnYes" : "btnNo");
                    }
                    else
                    {
                        host.Run("click Fixed Workpoint");
                    }
                }

                Start();
                var first = Ui();
                Start();
                // The second start opens a new UI rather than reusing the first; exactly one
                // visible UI other than first must exist.
                var second = Uis().Single(f => f != first);

                // The first UI is no longer the command's: closing it leaves the new one working.
                Press(first, "Cancel");
                Fill(second, "10 mm", "20 mm", "5 mm", true);
                Press(second, "OK");

                // Exactly one point ends at 1, 2, 0.5: the edit case moves the origin point
                // instead of adding one, and the cancelled first UI created nothing.
                AssertAt(Points(host).Single(), 1, 2, 0.5);
                Assert.Empty(Uis());
            }
        }

        [Theory]
        [InlineData(true, "abc", "Y")]
        [InlineData(false, "abc", "Y")]
        public void AValueThatIsNotALengthIsReportedAndMakesNothing(bool miniToolbar, string value, string axis)
        {
            using (var host = Load(miniToolbar, "part P"))
            {
                host.Run("click Fixed Workpoint");
                var ui = Ui();
                // Unitless numbers are accepted, so only the axis overwritten next can fail.
                Fill(ui, "1", "2", "3", true);
                Box(ui, axis).Text = value;
                Press(ui, "OK");

                Assert.Same(ui, Ui());
                // The error starts with the axis, as in "Y: invalid value" for "abc" in Y; OK
                // leaves the UI open and creates nothing.
                Assert.StartsWith(axis + ": invalid value", Error(ui));
                Assert.Empty(Points(host));

                // Correcting the value and pressing Apply clears the error label and creates
                // exactly one point.
                Box(ui, axis).Text = "4";
                Press(ui, "Apply");
                Assert.Equal("", Error(ui));
                Assert.Single(Points(host));
            }
        }

        [Theory]
        [InlineData("btnYes", true)]
        [InlineData("btnNo", false)]
        public void EditWorkpointMovesThePickedPoint(string promptButton, bool miniToolbar)
        {
            // The setting only chooses the create command's UI: the prompt chooses here.
            using (var host = Load(!miniToolbar, "part P"))
            {
                // The second point at the origin shows that the edit touches only the picked one.
                var other = AddPoint(host, 0, 0, 0);
                var picked = AddPoint(host, 1, 2, 0.5);
                Edit(host, picked.Name, promptButton);

                var ui = Ui();
                Assert.Equal(miniToolbar, Mini(ui));
                // The boxes start from the picked point in document units: 1, 2 and 0.5 cm read as
                // 10, 20 and 5 mm.
                Assert.Equal(new[] { "10 mm", "20 mm", "5 mm" }, new[] { "X", "Y", "Z" }.Select(a => Box(ui, a).Text));
                // Each box keeps its own unit: "30 mm" is 3 cm, "2 cm" stays 2, and unitless "-5"
                // is read as millimetres, giving -0.5.
                Fill(ui, "30 mm", "2 cm", "-5", false);
                Press(ui, "OK");

                Assert.Empty(Uis());
                // The picked point moves in place, and the other point stays at the origin.
                AssertAt(picked, 3, 2, -0.5);
                AssertAt(other, 0, 0, 0);
            }
        }

        [Fact]
        public void EditInAnAssemblyShowsTheMateOffsetsAndCoordinatesForUnmatedAxes()
        {
            using (var host = Load(true, "assembly A"))
            {
                var point = AddPoint(host, 1, 2, 0.5);
                var definition = (AssemblyComponentDefinition)Definition(host);
                // X mated to plane 1 with another offset than the point's; Y mated to no origin plane.
                definition.Constraints.AddMateConstraint(definition.WorkPlanes[1], point, 4,
                    InferredTypeEnum.kNoInference, InferredTypeEnum.kNoInference);
                // This mate lists the point first and a plane that is not one of the definition's
                // origin planes, so it does not supply the Y value.
                definition.Constraints.AddMateConstraint(point, new WorkPlane(), 9,
                    InferredTypeEnum.kNoInference, InferredTypeEnum.kNoInference);
                // No in the prompt opens the dialog even though the setting asks for the mini
                // toolbar.
                Edit(host, point.Name, "btnNo");

                var ui = Ui();
                // X shows the mate's 4 cm offset as 40 mm rather than the point's 1 cm; Y and Z,
                // with no origin-plane mate, show the point's own coordinates.
                Assert.Equal(new[] { "40 mm", "20 mm", "5 mm" }, new[] { "X", "Y", "Z" }.Select(a => Box(ui, a).Text));
                Box(ui, "X").Text = "30 mm";
                Press(ui, "OK");
                AssertAt(point, 3, 2, 0.5);
                // Changing X rewrites the existing X mate, Dependents[0], to 3 cm with the typed
                // expression, and the point follows while Y and Z stay.
                var offset = ((MateConstraint)point.Dependents[0]).Offset;
                Assert.Equal(new object[] { 3.0, "30 mm" }, new object[] { offset.Value, offset.Expression });
            }
        }

        [Theory]
        [InlineData("pick")]
        [InlineData("prompt")]
        [InlineData("ui")]
        public void CancellingTheEditMovesNothing(string where)
        {
            using (var host = Load(true, "part P"))
            {
                var point = AddPoint(host, 1, 2, 0.5);
                // The where value picks the stage to cancel at. "pick" cancels the pick list with
                // no prompt handler, "prompt" closes the prompt without a button, and "ui" answers
                // Yes and cancels the mini toolbar.
                Edit(host, where == "pick" ? null : point.Name, where == "pick" ? null : where == "prompt" ? "close" : "btnYes");
                if (where == "ui")
                {
                    Fill(Ui(), "30 mm", "0", "0", false);
                    Press(Ui(), "Cancel");
                }

                // None of the stages leaves a UI open or moves the point.
                Assert.Empty(Uis());
                AssertAt(point, 1, 2, 0.5);
            }
        }
    }
}
