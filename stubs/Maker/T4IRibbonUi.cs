// Stand-in for the maker's ribbon helper (Valrizo.T4I.Types.Impl.T4IRibbonUi), written from the add-in's calls:
// makes button definitions for commands and ribbon tabs and panels through the host's API, and removes them again.
using System;
using System.Collections.Generic;
using System.Drawing;
using Inventor;
using Valrizo.ArkDev.InventorCommon.CommandBase;

namespace Valrizo.T4I.Types.Impl
{
    public class T4IRibbonUi : IDisposable
    {
        private readonly Inventor.Application app;
        private readonly string clientId;
        private readonly List<ButtonDefinition> createdDefinitions = new List<ButtonDefinition>();
        private readonly List<RibbonPanel> createdPanels = new List<RibbonPanel>();
        private readonly List<RibbonTab> createdTabs = new List<RibbonTab>();

        /// <summary>Nothing is put on the ribbon until tabs, panels and buttons are asked for.</summary>
        public T4IRibbonUi(Inventor.Application app, string clientId, string tabName, string tabInternalName,
            string panelName, string panelInternalName)
        {
            this.app = app;
            this.clientId = clientId;
            Ribbons = new T4IRibbons(app.UserInterfaceManager.Ribbons);
        }

        public T4IRibbons Ribbons { get; }

        /// <summary>
        /// Makes the command's button definition, named by the command type's full name, and lets the
        /// button run the command.
        /// </summary>
        public void CreateCommandButton(Command cmd, string displayName, CommandIcon icon, string description,
            string tooltip, CommandTypesEnum type)
        {
            var definition = app.CommandManager.ControlDefinitions.AddButtonDefinition(displayName,
                cmd.GetType().FullName, type, clientId, description, tooltip, icon?.Picture, icon?.Picture);
            createdDefinitions.Add(definition);
            cmd.ButtonDefinition = definition;
        }

        /// <summary>As above, with the icon for the host's active theme ("DarkTheme" takes the dark one).</summary>
        public void CreateCommandButton(Command cmd, string displayName, Bitmap lightIcon, Bitmap darkIcon,
            string description, string tooltip, CommandTypesEnum type)
        {
            var dark = app.ThemeManager.ActiveTheme?.Name == "DarkTheme";
            var bitmap = dark ? darkIcon : lightIcon;
            CreateCommandButton(cmd, displayName, bitmap != null ? new CommandIcon(bitmap) : null, description, tooltip, type);
        }

        /// <summary>The ribbon's tab of that internal name, made when there is none yet.</summary>
        public RibbonTab CreateRibbonTab(Ribbon ribbon, string displayName, string internalName)
        {
            foreach (RibbonTab existing in ribbon.RibbonTabs)
            {
                if (existing.InternalName == internalName)
                {
                    return existing;
                }
            }

            var tab = ribbon.RibbonTabs.Add(displayName, internalName, clientId);
            createdTabs.Add(tab);
            return tab;
        }

        /// <summary>The tab's panel of that internal name, made when there is none yet.</summary>
        public RibbonPanel CreateRibbonPanel(RibbonTab tab, string displayName, string internalName)
        {
            foreach (RibbonPanel existing in tab.RibbonPanels)
            {
                if (existing.InternalName == internalName)
                {
                    return existing;
                }
            }

            var panel = tab.RibbonPanels.Add(displayName, internalName, clientId);
            createdPanels.Add(panel);
            return panel;
        }

        /// <summary>
        /// Removes the button definitions it made, with their controls on any ribbon, then the panels and
        /// tabs it made.
        /// </summary>
        public void Dispose()
        {
            foreach (var definition in createdDefinitions)
            {
                definition.Delete();
            }

            for (var i = createdPanels.Count - 1; i >= 0; i--)
            {
                createdPanels[i].Delete();
            }

            for (var i = createdTabs.Count - 1; i >= 0; i--)
            {
                createdTabs[i].Delete();
            }

            createdDefinitions.Clear();
            createdPanels.Clear();
            createdTabs.Clear();
        }
    }

    /// <summary>The host's ribbons the add-in works with.</summary>
    public class T4IRibbons
    {
        internal T4IRibbons(Inventor.Ribbons ribbons)
        {
            PartRibbon = ribbons["Part"];
            AssemblyRibbon = ribbons["Assembly"];
            DrawingRibbon = ribbons["Drawing"];
            Part = new T4IPartRibbonTabs(PartRibbon);
        }

        public Ribbon PartRibbon { get; }
        public Ribbon AssemblyRibbon { get; }
        public Ribbon DrawingRibbon { get; }

        /// <summary>The host's own tabs on the part ribbon.</summary>
        public T4IPartRibbonTabs Part { get; }
    }

    public class T4IPartRibbonTabs
    {
        private readonly Ribbon partRibbon;

        internal T4IPartRibbonTabs(Ribbon partRibbon)
        {
            this.partRibbon = partRibbon;
        }

        /// <summary>The part ribbon's "3D Model" tab (id_TabModel).</summary>
        public RibbonTab TabModel => partRibbon.RibbonTabs["id_TabModel"];
    }
}
