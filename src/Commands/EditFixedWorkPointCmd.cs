/*
 * Lets the user pick a work point and edit its coordinates in the same UI used for creating work
 * points. Coordinates are prefilled from the offset expressions of mates tying the point to an
 * assembly's first three work planes. Where no such mate exists, the point's position, converted
 * to the document's length units, is used instead. The mates found are kept in fields, so the UI's
 * create event can write new offsets to them before moving the point. The close event unsubscribes
 * and clears the point and the mates. Running again while a UI is attached first detaches from it.
 */
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using log4net;
using Inventor;
using Application = Inventor.Application;
using Valrizo.T4I.Labs.Configuration;
using Valrizo.T4I.Labs.UI.CreateFixedWorkPoint;
using Valrizo.ArkDev.InventorCommon.CommandBase;
using Valrizo.ArkDev.InventorCommon.InventorUI;

namespace Valrizo.T4I.Labs.Commands
{
    internal class EditFixedWorkPointCmd : T4ICommand
    {
        private readonly PrileLinConfig config;

        private WorkPoint workPoint;
        private MateConstraint xConstraint;
        private MateConstraint yConstraint;
        private MateConstraint zConstraint;

        private ICreateFixedWorkPointUI createFixedWorkPointUi;

        public EditFixedWorkPointCmd(Application inventor, PrileLinConfig config)
            : base(inventor)
        {
            this.config = config;
        }

        /// <summary>
        ///     Edit work point coordinates
        /// </summary>
        /// <param name="Context"></param>
        protected override void ExecuteCommand(NameValueMap Context)
        {
            // workpoint ui open
            if (createFixedWorkPointUi != null)
            {
                // This detaches from a UI left over from a previous run, so its events no longer
                // reach this command.
                CreateFixedWorkPointUi_OnClose(this, null);
            }

            var pickedWorkPoint = ThisApplication.CommandManager.Pick(SelectionFilterEnum.kWorkPointFilter, "Select work point");
            workPoint = pickedWorkPoint as WorkPoint;
            // If the pick yields no work point, the command ends before any UI is built.
            if (workPoint == null)
            {
                return;
            }

            EditWorkPointCoordinates();
        }

        /// <summary>
        ///     Edit work point coordinates
        /// </summary>
        private void EditWorkPointCoordinates()
        {
            // Here the user chooses the UI: Yes gives the mini toolbar and No gives the dialog;
            // any other answer ends without subscribing or showing anything.
            var result = PromptBox.Show(ThisApplication, "Yes - miniToolbar\r\nNO - winForms", "Choose UI", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            switch (result)
            {
                case DialogResult.Yes:
                    createFixedWorkPointUi = new CreateFixedWorkPointMiniToolbar(ThisApplication);
                    break;
                case DialogResult.No:
                    createFixedWorkPointUi = new CreateFixedWorkPointDlg
                    {
                        Document = workPoint.Parent.Document as Document
                    };
                    break;
                default:
                    return;
            }


            createFixedWorkPointUi.OnCreateWorkpoint += CreateFixedWorkPointUi_OnCreateWorkpoint;
            createFixedWorkPointUi.OnClose += CreateFixedWorkPointUi_OnClose;

            var doc = workPoint.Parent.Document as Document;

            // Converts a database length to the document's length units, formats it with invariant
            // culture, then localises it. For example, 2.5 in a millimetre document becomes 25,
            // corrected for the locale with mm units.
            string ToExpression(double value)
            {
                var internalSpaceValue = doc.UnitsOfMeasure.ConvertUnits(
                    value,
                    UnitsTypeEnum.kDatabaseLengthUnits,
                    doc.UnitsOfMeasure.LengthUnits);
                return doc.UnitsOfMeasure.GetLocaleCorrectedExpression(
                    internalSpaceValue.ToString(CultureInfo.InvariantCulture),
                    doc.UnitsOfMeasure.LengthUnits);
            }

            string x = null;
            string y = null;
            string z = null;

            if (workPoint.Parent is AssemblyComponentDefinition assemblyCompDef)
            {
                // Mates are read only when the point belongs to an assembly definition; a part's
                // work point goes straight to the position fallback.
                foreach (var dependent in workPoint.Dependents.OfType<MateConstraint>())
                {
                    WorkPlane workPlane = null;
                    if (dependent.EntityOne is WorkPlane workPlane1)
                    {
                        workPlane = workPlane1;
                    }

                    // If both entities are work planes, EntityTwo is the one used.
                    if (dependent.EntityTwo is WorkPlane workPlane2)
                    {
                        workPlane = workPlane2;
                    }

                    if (workPlane != null)
                    {
                        // Planes are matched by reference against work planes 1, 2 and 3; a mate
                        // to any other plane is ignored, and if several mates hit the same plane,
                        // the last one wins.
                        if (ReferenceEquals(workPlane, assemblyCompDef.WorkPlanes[1]))
                        {
                            // The offset's expression text is shown as it is, rather than a value
                            // converted here.
                            x = dependent.Offset.Expression;
                            xConstraint = dependent;
                        }

                        if (ReferenceEquals(workPlane, assemblyCompDef.WorkPlanes[2]))
                        {
                            y = dependent.Offset.Expression;
                            yConstraint = dependent;
                        }

                        if (ReferenceEquals(workPlane, assemblyCompDef.WorkPlanes[3]))
                        {
                            z = dependent.Offset.Expression;
                            zConstraint = dependent;
                        }
                    }
                }
            }

            // Each axis falls back separately, so a point mated only in X still gets Y and Z from
            // its position.
            if (x == null)
            {
                x = ToExpression(workPoint.Point.X);
            }

            if (y == null)
            {
                y = ToExpression(workPoint.Point.Y);
            }

            if (z == null)
            {
                z = ToExpression(workPoint.Point.Z);
            }

            // The values are set before ShowUI so the UI opens with them filled in.
            createFixedWorkPointUi.X = x;
            createFixedWorkPointUi.Y = y;
            createFixedWorkPointUi.Z = z;

            createFixedWorkPointUi.ShowUI();
        }
        private void CreateFixedWorkPointUi_OnClose(object sender, OnCloseHandlerArgs args)
        {
            createFixedWorkPointUi.OnCreateWorkpoint -= CreateFixedWorkPointUi_OnCreateWorkpoint;
            createFixedWorkPointUi.OnClose -= CreateFixedWorkPointUi_OnClose;
            // Clearing the mate fields keeps a later edit of another point from writing offsets to
            // these mates.
            createFixedWorkPointUi = null;
            workPoint = null;
            xConstraint = null;
            yConstraint = null;
            zConstraint = null;
        }

        private void CreateFixedWorkPointUi_OnCreateWorkpoint(object sender, OnCreateWorkpointHandlerArgs args)
        {
            // The mates to the origin planes drive the point, so their offsets take the new values.
            if (xConstraint != null) xConstraint.Offset.Value = args.X;
            if (yConstraint != null) yConstraint.Offset.Value = args.Y;
            if (zConstraint != null) zConstraint.Offset.Value = args.Z;
            // The point's coordinates are replaced and written back through SetFixed, so a point
            // without mates, such as a part's work point, also moves.
            var p = workPoint.Point;
            p.X = args.X;
            p.Y = args.Y;
            p.Z = args.Z;
            workPoint.SetFixed(p);
        }
    }
}
