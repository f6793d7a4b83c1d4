/*
 * Clears appearance overrides in the active assembly and deletes its unused appearance assets. A
 * Yes/No/Cancel prompt sets the scope. Cancel does nothing. Yes resets overrides on every
 * top-level and every leaf occurrence before the asset purge. No runs only the purge. The document
 * is updated at the end so the changes take effect.
 */
using System;
using System.Windows.Forms;
using Valrizo.ArkDev.InventorCommon.InventorUI;
using Inventor;

namespace Valrizo.T4I.Labs.Commands
{
    internal class CleanupAppearancesCmd : T4ICommand
    {
        public CleanupAppearancesCmd(Inventor.Application inventor) : base(inventor)
        {
        }

        protected override void ExecuteCommand(NameValueMap context)
        {
            if (ThisApplication.ActiveDocument is not AssemblyDocument assemblyDocument)
            {
                return;
            }

            var prompt = PromptBox.Show(ThisApplication, "Reset occurrences appearance?", "T4I Labs",
                MessageBoxButtons.YesNoCancel);
            if (prompt == DialogResult.Cancel)
            {
                return;
            }

            if (prompt == DialogResult.Yes)
            {
                foreach (ComponentOccurrence item in assemblyDocument.ComponentDefinition.Occurrences)
                {
                    item.AppearanceSourceType = AppearanceSourceTypeEnum.kClearAllAppearancesSourceType;
                }

                // A second pass covers the leaf occurrences inside subassemblies, which the
                // top-level loop does not visit.
                foreach (ComponentOccurrence item in assemblyDocument.ComponentDefinition.Occurrences
                             .AllLeafOccurrences)
                {
                    item.AppearanceSourceType = AppearanceSourceTypeEnum.kClearAllAppearancesSourceType;
                }
            }


            foreach (Asset asset in assemblyDocument.AppearanceAssets)
            {
                // A failing delete is swallowed, so one asset cannot stop the rest from being
                // checked.
                try
                {
                    if (!asset.IsUsed)
                    {
                        asset.Delete();
                    }
                }
                catch (Exception)
                {
                    //let it be
                }
            }

            assemblyDocument.Update();
        }
    }
}
