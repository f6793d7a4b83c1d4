/*
 * Lets the user pick a drawing view and groups its hatch regions by the weldment occurrence above
 * each hatched body. A dialog then shows one angle per group. On OK, every hatch region in each
 * group gets the angle from the matching dialog row. This runs inside one transaction, which is
 * aborted and rethrown if any assignment fails. Dialog rows and groups are paired by index, so
 * both must keep the same order. Each row's initial angle comes from its group's first region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Inventor;
using log4net;
using Valrizo.T4I.Labs.UI.AlignWeldmetHatches;
using Valrizo.ArkDev.InventorCommon.CommandBase;

namespace Valrizo.T4I.Labs.Commands
{
    /// <summary>
    /// Because the error flag is set, any reference to this type is a compile error.
    /// </summary>
    [Obsolete("Moved to production T4I", true)]
    internal class AlignWeldmentHatchesCmd : T4ICommand
    {
        public AlignWeldmentHatchesCmd(Application inventor)
            : base(inventor)
        {
        }

        protected override void ExecuteCommand(NameValueMap context)
        {
            var pickedDrw = ThisApplication.CommandManager.Pick(SelectionFilterEnum.kDrawingViewFilter, "Pick Drawing view");
            var drwView = pickedDrw as DrawingView;
            // The view's parent is the sheet and the sheet's parent is the drawing document; if
            // the pick is not a drawing view, drwView is null and the command ends.
            var drwDocument = drwView?.Parent.Parent as Document;
            if (drwDocument == null)
            {
                return;
            }

            var hatchedSubAssemblies = HatchedSubAssemblies(drwView);

            var hatchInfos = hatchedSubAssemblies
                .Select(hsa => new HatchInfo
                {
                    ComponentName = hsa.Occurrence.Name,
                    Angle = hsa.HatchRegions[0].Angle
                })
                .ToArray();

            var dialog = new AlignWeldmentHatchesDlg
            {
                HatchInfos = hatchInfos
            };

            var dlgResult = dialog.ShowDialog(InventorMainWindow);

            // Any result other than OK leaves the hatches untouched.
            if (dlgResult != DialogResult.OK)
            {
                return;
            }

            UpdateHatchRegions(drwDocument, hatchInfos, hatchedSubAssemblies);
        }

        private List<HatchedSubAssy> HatchedSubAssemblies(DrawingView drwView)
        {
            var hatchedSubAssy = new List<HatchedSubAssy>();
            // Only regions whose body is a SurfaceBodyProxy lying under a weldment are grouped;
            // all other regions are skipped.
            foreach (DrawingViewHatchRegion hatchRegion in drwView.HatchRegions)
            {
                if (hatchRegion.SurfaceBody is SurfaceBodyProxy surfaceBody)
                {
                    var weldmentOccurrence = WeldmentOccurrence(surfaceBody);
                    if (weldmentOccurrence != null)
                    {
                        // Groups are matched by occurrence reference through a linear search,
                        // which keeps the order in which weldments are first met; that order
                        // becomes the dialog's row order.
                        var hSubAssy = hatchedSubAssy.FirstOrDefault(assy => assy.Occurrence == weldmentOccurrence);
                        if (hSubAssy == null)
                        {
                            hSubAssy = new HatchedSubAssy
                            {
                                Occurrence = weldmentOccurrence
                            };
                            hSubAssy.HatchRegions.Add(hatchRegion);
                            hatchedSubAssy.Add(hSubAssy);
                        }
                        else
                        {
                            hSubAssy.HatchRegions.Add(hatchRegion);
                        }
                    }
                }
            }

            return hatchedSubAssy;
        }

        private void UpdateHatchRegions(
            Document drawingDocument,
            HatchInfo[] hatchInfos,
            List<HatchedSubAssy> hatchedSubAssemblies)
        {
            var transaction = ThisApplication.TransactionManager
                .StartTransaction(drawingDocument, "Edit hatches");
            try
            {
                // Row i belongs to group i because hatchInfos was built from the same list, in the
                // same order, by Select.
                for (int i = 0; i < hatchInfos.Length; i++)
                {
                    var hatchInfo = hatchInfos[i];

                    foreach (var hatchRegion in hatchedSubAssemblies[i].HatchRegions)
                    {
                        hatchRegion.Angle = hatchInfo.Angle;
                    }
                }

                // End commits all angle changes together under the "Edit hatches" transaction;
                // Abort in the catch rolls back any that were already made.
                transaction.End();
            }
            catch
            {
                transaction.Abort();
                throw;
            }
        }

        /// <summary>
        /// Walks up the proxy chain from the body's containing occurrence and remembers the last
        /// weldment definition it meets, so the outermost one wins. The loop stops at the first
        /// occurrence that is not a proxy. If that occurrence has a WeldsComponentDefinition, the
        /// result is null even when a weldment was found lower down; otherwise it counts as well if
        /// it is a weldment. Example: top-level weldment A containing part P, where P is a proxy
        /// and not a weldment, ends at A and returns A.
        /// </summary>
        private ComponentOccurrence WeldmentOccurrence(SurfaceBodyProxy surfaceBody)
        {
            var occ = surfaceBody.ContainingOccurrence;
            ComponentOccurrence lastWeldmentOcc = null;

            while (occ is ComponentOccurrenceProxy)
            {
                if (occ.Definition is WeldmentComponentDefinition)
                {
                    lastWeldmentOcc = occ;
                }

                occ = occ.ParentOccurrence;
            }

            if (occ.Definition is WeldsComponentDefinition)
            {
                return null;
            }

            if (occ.Definition is WeldmentComponentDefinition)
            {
                lastWeldmentOcc = occ;
            }

            return lastWeldmentOcc;
        }

        /// <summary>
        /// Pairs one weldment occurrence with the view's hatch regions under it; the list starts
        /// empty and HatchedSubAssemblies fills it.
        /// </summary>
        private class HatchedSubAssy
        {
            public List<DrawingViewHatchRegion>
                HatchRegions { get; } = new List<DrawingViewHatchRegion>();

            public ComponentOccurrence Occurrence { get; set; }
        }
    }
}
