/*
 * Creates work points in the active edit document from coordinates entered in a UI that stays open
 * after the command returns. ExecuteCommand stores the document's work point collection, and for
 * an assembly its constraints. It then builds the mini toolbar or a dialog according to
 * configuration and subscribes to its events. Each create event adds a point. The close event
 * unsubscribes and clears the stored state. Running the command again while a UI is still attached
 * first does that same cleanup.
 */
using System.Windows.Forms;
using Inventor;
using Application = Inventor.Application;
using Valrizo.T4I.Labs.Configuration;
using Valrizo.T4I.Labs.UI.CreateFixedWorkPoint;
using Valrizo.ArkDev.InventorCommon.CommandBase;

namespace Valrizo.T4I.Labs.Commands
{
    internal class CreateFixedWorkPointCmd : T4ICommand
    {
        private readonly PrileLinConfig config;

        private AssemblyConstraints constraints;
        private ICreateFixedWorkPointUI createFixedWorkPointUi;

        private WorkPoints workPoints;

        public CreateFixedWorkPointCmd(Application inventor, PrileLinConfig config)
            : base(inventor)
        {
            this.config = config;
        }

        /// <summary>
        ///     Cmd that creates fixed work point within assembly or part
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

            var doc = ThisApplication.ActiveEditDocument;
            switch (doc.DocumentType)
            {
                case DocumentTypeEnum.kAssemblyDocumentObject:
                {
                    var assem = doc as AssemblyDocument;
                    // constraints is set only here, for assemblies; the cleanup before each run
                    // leaves it null for parts, so no mates are added there.
                    workPoints = assem?.ComponentDefinition.WorkPoints;
                    constraints = assem?.ComponentDefinition.Constraints;
                    break;
                }
                case DocumentTypeEnum.kPartDocumentObject:
                {
                    var part = doc as PartDocument;
                    workPoints = part?.ComponentDefinition.WorkPoints;
                    break;
                }
                default:
                    return;
            }

            if (workPoints == null)
            {
                return;
            }


            // UseMiniToolbar true selects the mini toolbar; false selects the dialog, which also
            // receives the document.
            var result = config.UseMiniToolbar ? DialogResult.Yes : DialogResult.No;
            switch (result)
            {
                case DialogResult.Yes:
                    createFixedWorkPointUi = new CreateFixedWorkPointMiniToolbar(ThisApplication);
                    break;
                case DialogResult.No:
                    createFixedWorkPointUi = new CreateFixedWorkPointDlg
                    {
                        Document = doc
                    };
                    break;
                default:
                    return;
            }

            // The handlers attached here are removed again in CreateFixedWorkPointUi_OnClose.
            createFixedWorkPointUi.OnCreateWorkpoint += CreateFixedWorkPointUi_OnCreateWorkpoint;
            createFixedWorkPointUi.OnClose += CreateFixedWorkPointUi_OnClose;
            createFixedWorkPointUi.ShowUI();
        }

        private void CreateWorkPoint(double x, double y, double z, bool createFixed)
        {
            var within = ThisApplication.TransientGeometry.CreatePoint(x, y, z);

            // The point is always added as fixed at the given position. createFixed then grounds
            // it; otherwise, in an assembly, it is also mated to the work planes.
            var workPoint = workPoints.AddFixed(within);
            if (createFixed)
            {
                workPoint.Grounded = true;
            }
            else
            {
                if (constraints != null)
                {
                    var parent = constraints.Parent;
                    // The mates are offset from the assembly definition's work planes 1, 2 and 3
                    // by x, y and z. For example, (10, 0, 5) gives offsets 10, 0 and 5, which
                    // EditFixedWorkPointCmd later reads back as X, Y and Z.
                    constraints.AddMateConstraint(parent.WorkPlanes[1], workPoint, x, InferredTypeEnum.kNoInference, InferredTypeEnum.kNoInference);
                    constraints.AddMateConstraint(parent.WorkPlanes[2], workPoint, y, InferredTypeEnum.kNoInference, InferredTypeEnum.kNoInference);
                    constraints.AddMateConstraint(parent.WorkPlanes[3], workPoint, z, InferredTypeEnum.kNoInference, InferredTypeEnum.kNoInference);
                }
            }
        }

        /// <summary>
        /// args is not read, so the command can also call this itself with null to reset its state.
        /// </summary>
        private void CreateFixedWorkPointUi_OnClose(object sender, OnCloseHandlerArgs args)
        {
            createFixedWorkPointUi.OnCreateWorkpoint -= CreateFixedWorkPointUi_OnCreateWorkpoint;
            createFixedWorkPointUi.OnClose -= CreateFixedWorkPointUi_OnClose;
            createFixedWorkPointUi = null;
            workPoints = null;
            constraints = null;
        }


        /// <summary>
        /// The entered coordinates and the fixed flag are passed straight to CreateWorkPoint.
        /// </summary>
        private void CreateFixedWorkPointUi_OnCreateWorkpoint(object sender, OnCreateWorkpointHandlerArgs args)
        {
            CreateWorkPoint(args.X, args.Y, args.Z, args.CreateFixed);
        }
    }
}
