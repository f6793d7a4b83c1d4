// Stand-in for the CAD host's command and user-interface API (namespace Inventor): command manager, control
// definitions, ribbons, environments, dockable windows, mini toolbars, themes and picking, written from the
// add-in's calls: an in-memory model shown with plain WinForms forms, no real host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Inventor
{
    public partial class Application
    {
        private CommandManager commandManager;
        private UserInterfaceManager userInterfaceManager;
        private ThemeManager themeManager;

        public CommandManager CommandManager => commandManager ??= new CommandManager(this);

        public UserInterfaceManager UserInterfaceManager => userInterfaceManager ??= new UserInterfaceManager(this);

        public ThemeManager ThemeManager => themeManager ??= new ThemeManager();
    }

    /// <summary>Finds the WinForms control behind the host's main frame handle, if there is one.</summary>
    internal static class MainFrameLookup
    {
        public static Form Of(Application application)
        {
            if (application == null || application.MainFrameHWND == 0)
            {
                return null;
            }

            return Control.FromHandle(new IntPtr(application.MainFrameHWND))?.FindForm();
        }
    }

    #region Themes

    /// <summary>
    /// ActiveTheme here is always a theme named LightTheme, whatever the user has chosen, while the
    /// host reports the theme actually in use.
    /// </summary>
    public class ThemeManager
    {
        /// <summary>The theme in use; the host may switch it (e.g. to "DarkTheme").</summary>
        public Theme ActiveTheme { get; } = new Theme("LightTheme");
    }

    public class Theme
    {
        public Theme(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    #endregion

    #region Commands

    public delegate void ButtonDefinitionSink_OnExecuteEventHandler(NameValueMap Context);

    /// <summary>Only held by the add-in; the host raises no user input events here.</summary>
    public class UserInputEvents
    {
    }

    public class CommandManager
    {
        private readonly Application application;

        internal CommandManager(Application application)
        {
            this.application = application;
            ControlDefinitions = new ControlDefinitions(application);
        }

        public ControlDefinitions ControlDefinitions { get; }

        public UserInputEvents UserInputEvents { get; } = new UserInputEvents();

        public MiniToolbar CreateMiniToolbar()
        {
            return new MiniToolbar(MainFrameLookup.Of(application));
        }

        /// <summary>
        /// Asks for one entity of the active edit document matching the filter (work points, listed by
        /// name), in a small modal list. Returns the chosen entity, or null when cancelled or none chosen.
        /// </summary>
        public object Pick(SelectionFilterEnum filter, string prompt)
        {
            // The host lets the user pick in the graphics window under any selection filter; this
            // stub offers only the work points of the active edit document, as named entries in a
            // list, so every other filter leaves the list empty.
            var entities = new List<KeyValuePair<string, object>>();
            if (filter == SelectionFilterEnum.kWorkPointFilter)
            {
                ComponentDefinition definition = null;
                if (application.ActiveEditDocument is PartDocument part)
                {
                    definition = part.ComponentDefinition;
                }
                else if (application.ActiveEditDocument is AssemblyDocument assembly)
                {
                    definition = assembly.ComponentDefinition;
                }

                if (definition != null)
                {
                    foreach (WorkPoint workPoint in definition.WorkPoints)
                    {
                        entities.Add(new KeyValuePair<string, object>(workPoint.Name, workPoint));
                    }
                }
            }

            using (var form = new PickForm(prompt, entities))
            {
                var result = form.ShowDialog(MainFrameLookup.Of(application));
                return result == DialogResult.OK ? form.Picked : null;
            }
        }

        private class PickForm : Form
        {
            private readonly ListBox lbItems;
            private readonly List<KeyValuePair<string, object>> entities;

            public PickForm(string prompt, List<KeyValuePair<string, object>> entities)
            {
                this.entities = entities;
                Name = "PickForm";
                Text = prompt;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterParent;
                MinimizeBox = false;
                MaximizeBox = false;
                ShowInTaskbar = false;
                ClientSize = new System.Drawing.Size(260, 220);

                lbItems = new ListBox { Name = "lbItems", Location = new System.Drawing.Point(10, 10), Size = new System.Drawing.Size(240, 160) };
                foreach (var entity in entities)
                {
                    lbItems.Items.Add(entity.Key);
                }

                lbItems.DoubleClick += (s, e) =>
                {
                    if (lbItems.SelectedIndex >= 0)
                    {
                        DialogResult = DialogResult.OK;
                    }
                };

                var btnOk = new Button { Name = "btnOk", Text = "OK", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(94, 182), Size = new System.Drawing.Size(75, 26) };
                var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(175, 182), Size = new System.Drawing.Size(75, 26) };
                Controls.Add(lbItems);
                Controls.Add(btnOk);
                Controls.Add(btnCancel);
                AcceptButton = btnOk;
                CancelButton = btnCancel;
            }

            public object Picked => lbItems.SelectedIndex >= 0 ? entities[lbItems.SelectedIndex].Value : null;
        }
    }

    public class ControlDefinitions : IEnumerable
    {
        private readonly Application application;
        private readonly List<ControlDefinition> definitions = new List<ControlDefinition>();

        internal ControlDefinitions(Application application)
        {
            this.application = application;
        }

        public int Count => definitions.Count;

        /// <summary>Throws ArgumentException for an unknown internal name.</summary>
        public ControlDefinition this[string internalName] =>
            definitions.FirstOrDefault(d => d.InternalName == internalName)
            ?? throw new ArgumentException($"No control definition named '{internalName}'.", nameof(internalName));

        /// <summary>
        /// Adds a button. A definition made without a client id belongs to the host itself (BuiltIn);
        /// an internal name already in use throws ArgumentException.
        /// </summary>
        public ButtonDefinition AddButtonDefinition(string displayName, string internalName, CommandTypesEnum classification,
            string clientId = null, string descriptionText = "", string toolTipText = "",
            stdole.IPictureDisp standardIcon = null, stdole.IPictureDisp largeIcon = null)
        {
            if (string.IsNullOrEmpty(internalName))
            {
                throw new ArgumentException("An internal name is required.", nameof(internalName));
            }

            if (definitions.Any(d => d.InternalName == internalName))
            {
                throw new ArgumentException($"A control definition named '{internalName}' already exists.", nameof(internalName));
            }

            // The classification, tool tip text and large icon arguments are dropped here and only
            // the small icon is kept, while the host keeps the tool tip and the large icon on the
            // definition.
            var definition = new ButtonDefinition(this)
            {
                DisplayName = displayName,
                InternalName = internalName,
                DescriptionText = descriptionText,
                BuiltIn = string.IsNullOrEmpty(clientId),
                standardIcon = standardIcon
            };
            definitions.Add(definition);
            return definition;
        }

        public IEnumerator GetEnumerator() => definitions.ToList().GetEnumerator();

        internal IEnumerable<ControlDefinition> All => definitions;

        /// <summary>Removes the definition and every ribbon control that uses it.</summary>
        internal void Remove(ControlDefinition definition)
        {
            if (definitions.Remove(definition))
            {
                application.UserInterfaceManager.Ribbons.RemoveControlsOf(definition);
            }
        }
    }

    public abstract class ControlDefinition
    {
        private readonly ControlDefinitions owner;
        private string overrideShortcut;
        internal stdole.IPictureDisp standardIcon;

        internal ControlDefinition(ControlDefinitions owner)
        {
            this.owner = owner;
        }

        public string DisplayName { get; internal set; }
        public string InternalName { get; internal set; }
        public string DescriptionText { get; internal set; }
        public bool BuiltIn { get; internal set; }

        /// <summary>
        /// The small icon; null when there is none, or when its picture has no handle on this host
        /// (Handle 0: bitmaps cannot be handed over as 32-bit handles here).
        /// </summary>
        public stdole.IPictureDisp StandardIcon => standardIcon != null && standardIcon.Handle != 0 ? standardIcon : null;

        /// <summary>
        /// The user's shortcut; null or "" clears it. A shortcut another command already overrides
        /// throws ArgumentException.
        /// </summary>
        public string OverrideShortcut
        {
            get => overrideShortcut ?? "";
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    overrideShortcut = null;
                    return;
                }

                var shortcut = value.Trim();
                var other = owner.All.FirstOrDefault(d => d != this
                    && string.Equals(d.overrideShortcut, shortcut, StringComparison.OrdinalIgnoreCase));
                if (other != null)
                {
                    throw new ArgumentException($"The shortcut '{shortcut}' is already used by '{other.InternalName}'.");
                }

                overrideShortcut = shortcut;
            }
        }

        public bool IsShortcutOverridden => overrideShortcut != null;

        /// <summary>Runs the command.</summary>
        public abstract void Execute();

        /// <summary>Removes the definition from the host, with its ribbon controls.</summary>
        public void Delete() => owner.Remove(this);
    }

    public class ButtonDefinition : ControlDefinition
    {
        internal ButtonDefinition(ControlDefinitions owner) : base(owner)
        {
        }

        public event ButtonDefinitionSink_OnExecuteEventHandler OnExecute;

        public override void Execute() => OnExecute?.Invoke(new NameValueMap());
    }

    #endregion

    #region Environments and user interface manager

    public class Environment
    {
        internal Environment(string internalName, string displayName)
        {
            InternalName = internalName;
            DisplayName = displayName;
        }

        public string InternalName { get; }
        public string DisplayName { get; }
    }

    public class UserInterfaceManager
    {
        private readonly Application application;
        private readonly Dictionary<string, Environment> environments = new Dictionary<string, Environment>();

        internal UserInterfaceManager(Application application)
        {
            this.application = application;
            DockableWindows = new DockableWindows(application);
            Ribbons = new Ribbons();
        }

        public DockableWindows DockableWindows { get; }

        public Ribbons Ribbons { get; }

        /// <summary>Follows the active document and sketch editing.</summary>
        public Environment ActiveEnvironment
        {
            get
            {
                var document = application.ActiveEditDocument ?? application.ActiveDocument;
                var sketch = application.ActiveEditObject is PlanarSketch;
                switch (document?.DocumentType)
                {
                    case DocumentTypeEnum.kPartDocumentObject:
                        return sketch ? GetEnvironment("PMxPartSketchEnvironment", "2D Sketch") : GetEnvironment("PMxPartEnvironment", "Part");
                    case DocumentTypeEnum.kAssemblyDocumentObject:
                        return sketch ? GetEnvironment("AMxAssemblySketchEnvironment", "Assembly Sketch") : GetEnvironment("AMxAssemblyEnvironment", "Assembly");
                    case DocumentTypeEnum.kDrawingDocumentObject:
                        return sketch ? GetEnvironment("DLxDrawingSketchEnvironment", "Drawing Sketch") : GetEnvironment("DLxDrawingEnvironment", "Drawing");
                    default:
                        return GetEnvironment("FWxMainFrameEnvironment", "Inventor");
                }
            }
        }

        /// <summary>
        /// "Environment > Tab > Panel" for each ribbon place of the command, comma-separated; "" when it
        /// sits on no ribbon.
        /// </summary>
        public string GetCommandPaths(string internalName)
        {
            var paths = new List<string>();
            foreach (Ribbon ribbon in Ribbons)
            {
                foreach (RibbonTab tab in ribbon.RibbonTabs)
                {
                    foreach (RibbonPanel panel in tab.RibbonPanels)
                    {
                        foreach (CommandControl control in panel.CommandControls)
                        {
                            if (control.ControlDefinition != null && control.ControlDefinition.InternalName == internalName)
                            {
                                paths.Add($"{ribbon.EnvironmentDisplayName} > {tab.DisplayName} > {panel.DisplayName}");
                            }
                        }
                    }
                }
            }

            return string.Join(", ", paths);
        }

        private Environment GetEnvironment(string internalName, string displayName)
        {
            if (!environments.TryGetValue(internalName, out var environment))
            {
                environment = new Environment(internalName, displayName);
                environments[internalName] = environment;
            }

            return environment;
        }
    }

    #endregion

    #region Dockable windows

    public class DockableWindows : IEnumerable
    {
        private readonly Application application;
        private readonly List<DockableWindow> windows = new List<DockableWindow>();

        internal DockableWindows(Application application)
        {
            this.application = application;
        }

        /// <summary>Throws ArgumentException for an unknown internal name.</summary>
        public DockableWindow this[string internalName] =>
            windows.FirstOrDefault(w => w.InternalName == internalName)
            ?? throw new ArgumentException($"No dockable window named '{internalName}'.", nameof(internalName));

        /// <summary>Adds a hidden window; an internal name already in use throws ArgumentException.</summary>
        public DockableWindow Add(string clientId, string internalName, string title)
        {
            if (windows.Any(w => w.InternalName == internalName))
            {
                throw new ArgumentException($"A dockable window named '{internalName}' already exists.", nameof(internalName));
            }

            // The client id is ignored here, and the window becomes a free-floating form rather
            // than one docked into the host's frame.
            var window = new DockableWindow(application, internalName, title);
            windows.Add(window);
            return window;
        }

        public IEnumerator GetEnumerator() => windows.ToList().GetEnumerator();
    }

    /// <summary>Shown as a top-level form (Name = internal name, Text = title) holding its child.</summary>
    public class DockableWindow
    {
        private readonly Application application;
        private readonly List<Control> children = new List<Control>();
        private Form form;
        private string title;

        internal DockableWindow(Application application, string internalName, string title)
        {
            this.application = application;
            InternalName = internalName;
            this.title = title;
        }

        public string InternalName { get; }

        public bool Visible
        {
            get => form != null && !form.IsDisposed && form.Visible;
            set
            {
                if (value)
                {
                    EnsureForm();
                    if (!form.Visible)
                    {
                        var owner = MainFrameLookup.Of(application);
                        if (owner != null)
                        {
                            form.Show(owner);
                        }
                        else
                        {
                            form.Show();
                        }
                    }
                }
                else if (form != null && !form.IsDisposed)
                {
                    form.Hide();
                }
            }
        }

        /// <summary>Puts the WinForms control with that handle into the window.</summary>
        public void AddChild(IntPtr hwnd)
        {
            var child = Control.FromHandle(hwnd)
                ?? throw new ArgumentException("No window with that handle.", nameof(hwnd));
            children.Add(child);
            if (form != null && !form.IsDisposed)
            {
                AddToForm(child);
            }
        }

        private void EnsureForm()
        {
            if (form != null && !form.IsDisposed)
            {
                return;
            }

            form = new Form
            {
                Name = InternalName,
                Text = title,
                ShowInTaskbar = false,
                ClientSize = new System.Drawing.Size(300, 300)
            };

            // Closing by the user only hides it, as with a docked window; the child stays.
            form.FormClosing += (s, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    form.Hide();
                }
            };

            foreach (var child in children)
            {
                AddToForm(child);
            }
        }

        private void AddToForm(Control child)
        {
            child.Dock = DockStyle.Fill;
            form.Controls.Add(child);
        }
    }

    #endregion

    #region Ribbons

    public class Ribbons : IEnumerable
    {
        private readonly List<Ribbon> ribbons;

        internal Ribbons()
        {
            // The host's ribbons come filled with its own tabs and panels. This stub starts with
            // only these four ribbons, which are empty apart from the single part tab and panel
            // added below.
            ribbons = new List<Ribbon>
            {
                new Ribbon("ZeroDoc", "Inventor"),
                new Ribbon("Part", "Part"),
                new Ribbon("Assembly", "Assembly"),
                new Ribbon("Drawing", "Drawing")
            };

            // The host's own place for work features on the part ribbon.
            var tabModel = this["Part"].RibbonTabs.Add("3D Model", "id_TabModel", null);
            tabModel.RibbonPanels.Add("Work Features", "id_PanelA_ModelWorkFeatures", null);
        }

        /// <summary>"ZeroDoc", "Part", "Assembly" or "Drawing"; throws ArgumentException for others.</summary>
        public Ribbon this[string internalName] =>
            ribbons.FirstOrDefault(r => r.InternalName == internalName)
            ?? throw new ArgumentException($"No ribbon named '{internalName}'.", nameof(internalName));

        public IEnumerator GetEnumerator() => ribbons.GetEnumerator();

        internal void RemoveControlsOf(ControlDefinition definition)
        {
            foreach (var ribbon in ribbons)
            {
                foreach (RibbonTab tab in ribbon.RibbonTabs)
                {
                    foreach (RibbonPanel panel in tab.RibbonPanels)
                    {
                        foreach (CommandControl control in panel.CommandControls)
                        {
                            if (control.ControlDefinition == definition)
                            {
                                control.Delete();
                            }
                        }
                    }
                }
            }
        }
    }

    public class Ribbon
    {
        internal Ribbon(string internalName, string environmentDisplayName)
        {
            InternalName = internalName;
            EnvironmentDisplayName = environmentDisplayName;
            RibbonTabs = new RibbonTabs();
        }

        public string InternalName { get; }
        public RibbonTabs RibbonTabs { get; }

        /// <summary>The display name of the ribbon's main environment, which starts its command paths.</summary>
        internal string EnvironmentDisplayName { get; }
    }

    public class RibbonTabs : IEnumerable
    {
        private readonly List<RibbonTab> tabs = new List<RibbonTab>();

        internal RibbonTabs()
        {
        }

        /// <summary>Throws ArgumentException for an unknown internal name.</summary>
        public RibbonTab this[string internalName] =>
            tabs.FirstOrDefault(t => t.InternalName == internalName)
            ?? throw new ArgumentException($"No ribbon tab named '{internalName}'.", nameof(internalName));

        /// <summary>Adds a tab at the end; an internal name already on this ribbon throws ArgumentException.</summary>
        public RibbonTab Add(string displayName, string internalName, string clientId)
        {
            if (tabs.Any(t => t.InternalName == internalName))
            {
                throw new ArgumentException($"A ribbon tab named '{internalName}' already exists.", nameof(internalName));
            }

            // The client id is ignored here and the new tab always goes at the end. The host also
            // takes optional arguments that place a tab beside a target tab.
            var tab = new RibbonTab(this, displayName, internalName);
            tabs.Add(tab);
            return tab;
        }

        public IEnumerator GetEnumerator() => tabs.ToList().GetEnumerator();

        internal void Remove(RibbonTab tab) => tabs.Remove(tab);
    }

    public class RibbonTab
    {
        private readonly RibbonTabs owner;

        internal RibbonTab(RibbonTabs owner, string displayName, string internalName)
        {
            this.owner = owner;
            DisplayName = displayName;
            InternalName = internalName;
            RibbonPanels = new RibbonPanels();
        }

        public string DisplayName { get; }
        public string InternalName { get; }
        public RibbonPanels RibbonPanels { get; }
        public void Delete() => owner.Remove(this);
    }

    public class RibbonPanels : IEnumerable
    {
        private readonly List<RibbonPanel> panels = new List<RibbonPanel>();

        internal RibbonPanels()
        {
        }

        /// <summary>Throws ArgumentException for an unknown internal name.</summary>
        public RibbonPanel this[string internalName] =>
            panels.FirstOrDefault(p => p.InternalName == internalName)
            ?? throw new ArgumentException($"No ribbon panel named '{internalName}'.", nameof(internalName));

        /// <summary>Adds a panel at the end; an internal name already on this tab throws ArgumentException.</summary>
        public RibbonPanel Add(string displayName, string internalName, string clientId)
        {
            if (panels.Any(p => p.InternalName == internalName))
            {
                throw new ArgumentException($"A ribbon panel named '{internalName}' already exists.", nameof(internalName));
            }

            // The client id is ignored here.
            var panel = new RibbonPanel(this, displayName, internalName);
            panels.Add(panel);
            return panel;
        }

        public IEnumerator GetEnumerator() => panels.ToList().GetEnumerator();

        internal void Remove(RibbonPanel panel) => panels.Remove(panel);
    }

    public class RibbonPanel
    {
        private readonly RibbonPanels owner;

        internal RibbonPanel(RibbonPanels owner, string displayName, string internalName)
        {
            this.owner = owner;
            DisplayName = displayName;
            InternalName = internalName;
            CommandControls = new CommandControls();
        }

        public string DisplayName { get; }
        public string InternalName { get; }
        public CommandControls CommandControls { get; }
        public void Delete() => owner.Remove(this);
    }

    public class CommandControls : IEnumerable
    {
        private readonly List<CommandControl> controls = new List<CommandControl>();

        internal CommandControls()
        {
        }

        public CommandControl AddButton(ButtonDefinition buttonDefinition, bool useLargeIcon = false, bool showText = false)
        {
            if (buttonDefinition == null)
            {
                throw new ArgumentNullException(nameof(buttonDefinition));
            }

            // useLargeIcon and showText are ignored here, while the host uses them to choose the
            // button's size and whether its text is shown.
            var control = new CommandControl(this, buttonDefinition);
            controls.Add(control);
            return control;
        }

        public CommandControl AddSeparator()
        {
            var control = new CommandControl(this, null);
            controls.Add(control);
            return control;
        }

        public IEnumerator GetEnumerator() => controls.ToList().GetEnumerator();

        internal void Remove(CommandControl control) => controls.Remove(control);
    }

    /// <summary>A button on a panel, or a separator (no control definition).</summary>
    public class CommandControl
    {
        private readonly CommandControls owner;

        internal CommandControl(CommandControls owner, ControlDefinition definition)
        {
            this.owner = owner;
            ControlDefinition = definition;
        }

        public ControlDefinition ControlDefinition { get; }
        public void Delete() => owner.Remove(this);
    }

    #endregion

    #region Mini toolbar

    public delegate void MiniToolbarEventHandler();

    /// <summary>
    /// Shown as a small top-level form (Name "MiniToolbar") with one control per added item and the
    /// buttons "OK", "Apply" and "Cancel", which only raise the events. Closing it by hand raises OnCancel.
    /// </summary>
    public class MiniToolbar
    {
        private readonly Form owner;
        private readonly Form form;
        private bool deleted;

        internal MiniToolbar(Form owner)
        {
            this.owner = owner;
            // The host shows its mini toolbar inside its own window; here it is a separate tool
            // window.
            form = new Form
            {
                Name = "MiniToolbar",
                Text = "",
                FormBorderStyle = FormBorderStyle.FixedToolWindow,
                ShowInTaskbar = false,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                StartPosition = FormStartPosition.CenterParent
            };

            var layout = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Fill,
                WrapContents = false
            };
            var items = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = false
            };
            var buttons = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.LeftToRight,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = false
            };

            buttons.Controls.Add(MakeButton("OK", () => OnOK?.Invoke()));
            buttons.Controls.Add(MakeButton("Apply", () => OnApply?.Invoke()));
            buttons.Controls.Add(MakeButton("Cancel", () => OnCancel?.Invoke()));
            layout.Controls.Add(items);
            layout.Controls.Add(buttons);
            form.Controls.Add(layout);

            form.FormClosing += (s, e) =>
            {
                if (!deleted && e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    OnCancel?.Invoke();
                }
            };

            Controls = new MiniToolbarControls(items, new ToolTip());
        }

        public event MiniToolbarEventHandler OnOK;
        public event MiniToolbarEventHandler OnApply;
        public event MiniToolbarEventHandler OnCancel;

        public MiniToolbarControls Controls { get; }

        public bool Visible
        {
            get => !deleted && form.Visible;
            set
            {
                if (deleted)
                {
                    throw new InvalidOperationException("The mini toolbar was deleted.");
                }

                if (value && !form.Visible)
                {
                    if (owner != null)
                    {
                        form.Show(owner);
                    }
                    else
                    {
                        form.Show();
                    }
                }
                else if (!value && form.Visible)
                {
                    form.Hide();
                }
            }
        }

        /// <summary>Closes the toolbar for good.</summary>
        public void Delete()
        {
            if (deleted)
            {
                return;
            }

            deleted = true;
            form.Close();
            form.Dispose();
        }

        private static Button MakeButton(string name, Action click)
        {
            var button = new Button { Name = name, Text = name, AutoSize = true };
            button.Click += (s, e) => click();
            return button;
        }
    }

    public class MiniToolbarControls
    {
        private readonly FlowLayoutPanel items;
        private readonly ToolTip toolTip;

        internal MiniToolbarControls(FlowLayoutPanel items, ToolTip toolTip)
        {
            this.items = items;
            this.toolTip = toolTip;
        }

        /// <summary>A TextBox named by the internal name, after a caption label named internal name + "_Label".</summary>
        public MiniToolbarValueEditor AddValueEditor(string internalName, string toolTipText, UnitsTypeEnum valueUnitsType,
            string expression, string label)
        {
            var row = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false };
            var caption = new Label { Name = internalName + "_Label", Text = label ?? "", AutoSize = true };
            // The units type is ignored here, so the box holds plain text with no unit handling,
            // while the host's value editor works in the given units.
            var textBox = new TextBox { Name = internalName, Text = expression ?? "", Width = 120 };
            toolTip.SetToolTip(textBox, toolTipText);
            row.Controls.Add(caption);
            row.Controls.Add(textBox);
            items.Controls.Add(row);
            return new MiniToolbarValueEditor(textBox);
        }

        public MiniToolbarCheckBox AddCheckBox(string internalName, string displayName, string toolTipText, bool @checked)
        {
            var checkBox = new CheckBox { Name = internalName, Text = displayName, Checked = @checked, AutoSize = true };
            toolTip.SetToolTip(checkBox, toolTipText);
            items.Controls.Add(checkBox);
            return new MiniToolbarCheckBox(checkBox);
        }

        public MiniToolbarLabel AddLabel(string internalName, string displayName, string toolTipText)
        {
            var label = new Label { Name = internalName, Text = displayName, AutoSize = true };
            toolTip.SetToolTip(label, toolTipText);
            items.Controls.Add(label);
            return new MiniToolbarLabel(label);
        }
    }

    public class MiniToolbarValueEditor
    {
        private readonly TextBox textBox;

        internal MiniToolbarValueEditor(TextBox textBox)
        {
            this.textBox = textBox;
        }

        public string Expression => textBox.Text;
    }

    public class MiniToolbarCheckBox
    {
        private readonly CheckBox checkBox;

        internal MiniToolbarCheckBox(CheckBox checkBox)
        {
            this.checkBox = checkBox;
        }

        public bool Checked => checkBox.Checked;
    }

    public class MiniToolbarLabel
    {
        private readonly Label label;

        internal MiniToolbarLabel(Label label)
        {
            this.label = label;
        }

        public string DisplayName
        {
            set => label.Text = value ?? "";
        }
    }

    #endregion
}
