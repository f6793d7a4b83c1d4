/*
 * Core of the labs extension: the constructor loads settings from the registry and GA4 usage
 * settings from an XML file, Activate wires up the Inventor application, optional GA4 logging, the
 * command search model, the commands and the background helpers, and CreateRibbonUi then places
 * the command buttons on the assembly, part and drawing ribbons. Activate must run before
 * CreateRibbonUi, because the buttons wrap command instances that Activate creates. Deactivate
 * sends GA4 events, stops the helpers and stores the user's command search shortcut, which the
 * next activation restores. GA4 state lives in static fields so command code can log through
 * SendEventToGa without an instance.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Valrizo.ArkDev.InventorCommon.CommandBase;
using Valrizo.ArkDev.InventorCommon.InventorUI;
using Valrizo.ArkDev.MfgCommon.Configuration;
using Valrizo.T4I.Labs.Commands;
using Valrizo.T4I.Labs.Configuration;
using Valrizo.T4I.Labs.EventHandlers;
using Valrizo.T4I.Labs.Properties;
using Valrizo.T4I.Types.Impl;
using Valrizo.T4I.Types.Interfaces;
using Inventor;
using log4net;
using Icon = System.Drawing.Icon;
using Environment = System.Environment;
using Valrizo.T4I.Labs.Colorizer;
using Valrizo.T4I.Labs.CommandSearch;
using Valrizo.T4I.Labs.GA4;
using Valrizo.T4I.Labs.AutoProperties;
using Label = System.Windows.Controls.Label;
using IWin32Window = System.Windows.Forms.IWin32Window;
using Keyboard = System.Windows.Input.Keyboard;
using Key = System.Windows.Input.Key;


namespace Valrizo.T4I.Labs
{
    /// <summary>
    /// Implements both the extension and module contracts; the module path enters through
    /// Activate(IModuleServer) and the standalone add-in path calls the internal Activate directly.
    /// </summary>
    public class T4ILabsExtension : IExtension, IModule
    {
        #region Constants

        public const string ClientId = "{93d490e0-9729-40e3-a6a2-7198055f7154}";

        #endregion

        #region Private fields

        /// <summary>
        /// Static so SendEventToGa can reach it; it stays null when GA4 is disabled, which turns
        /// SendEventToGa into a no-op.
        /// </summary>
        private static Ga4EventsLogger ga4EventsLogger;

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Registry-backed settings created under the name T4ILabs and shared with the commands,
        /// the command search model and the time tracker.
        /// </summary>
        private readonly PrileLinConfig config;

        private AfterSaveSketchActivatorWrapper afterSaveSketchActivatorWrapper;

        private TimeTracker timeTracker;

        private CommandSearchVM commandSearch;

        /// <summary>
        /// Static so the LegendWindow property can expose it to other code; it is null until
        /// Activate runs.
        /// </summary>
        private static LegendWindow legendWindow;

        private AppEventsWatcher appEventsWatcher;

        private Inventor.Application inventor;

        private ApplicationEvents applicationEvents;

        /// <summary>
        /// Theme that was active when the extension was activated; it is read once and passed to
        /// the command search model.
        /// </summary>
        public Theme activeTheme;

        private CreateFixedWorkPointCmd createFixedWorkPointCmd;
        private EditFixedWorkPointCmd editFixedWorkPointCmd;
        private EditSettingsCmd editSettingsCmd;
        private ComponentsRandomColorCmd componentsRandomColorCmd;
        private ColorizerTestCmd colorizerTestCmd;
        private CommandSearchCmd commandSearchCmd;
        private ComponentsRandomColorByMaterialCmd componentsRandomColorByMaterialCmd;
        private ComponentsHeatmapColorByVolumeCmd componentsHeatmapColorByVolumeCmd;
        private ComponentsHeatmapColorByMassCmd componentsHeatmapColorByMassCmd;
        private CleanupAppearancesCmd cleanupAppearancesCmd;
        private SendFeedbackCmd sendFeedbackCmd;

        #endregion

        #region Properties

        /// <summary>
        /// Returns the window created in Activate, or null before activation.
        /// </summary>
        internal static LegendWindow LegendWindow
        {
            get
            {
                return legendWindow;
            }
        }

        #endregion

        #region Public constructors

        /// <summary>
        /// Builds both configurations before Activate can run: the registry settings always, and
        /// the GA4 settings from GA4.xml in the user's roaming application data folder.
        /// </summary>
        public T4ILabsExtension()
        {
            //Using registry
            RegistryConfigurationManager registryConfigManager =
                ConfigurationHelper.GetRegistryConfigurationManager();
            config = new PrileLinConfig(registryConfigManager, "T4ILabs");
            ConfigCtrl = new T4ILabsConfigCtrl(config);

            try
            {
                //Using xml file
                var xmlFile = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Valrizo", "Usage", "T4ILabs", "GA4.xml");
                IConfigManager xmlConfigManager =
                    ConfigurationHelper.InitializeXmlConfiguration(xmlFile);
                ga4Config = new Ga4Config(xmlConfigManager);
            }
            catch (Exception ex)
            {
                // If the XML file cannot be read, the GA4 config falls back to an empty
                // configuration manager and the error is logged, so construction still succeeds.
                ga4Config =
                    new Ga4Config(new EmptyConfigurationManager());
                log.Error("Initialization of GA4 config failed.", ex);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Order matters: the command search model is built before CreateCommands because the
        /// search command wraps it, and the commands must exist before CreateRibbonUi can add their
        /// buttons.
        /// </summary>
        internal void Activate(Inventor.Application inventorApp)
        {
            inventor = inventorApp;
            applicationEvents = inventor.ApplicationEvents;
            activeTheme = inventor.ThemeManager.ActiveTheme;

            // Everything GA4-related in activation is skipped when the setting is off, leaving the
            // static logger null.
            if (ga4Config.Ga4Enabled)
            {
                var ga4UserId = ga4Config.Ga4UserId;
                // A GA4 user id is generated once and saved, so later sessions report under the
                // same id; an empty or missing stored id yields a new GUID string that is written
                // back immediately.
                if (string.IsNullOrEmpty(ga4UserId))
                {
                    ga4UserId = Guid.NewGuid().ToString();
                    ga4Config.Ga4UserId = ga4UserId;
                    ga4Config.Save();
                }

                // Fills the static platform and application strings that every event sent through
                // SendEventToGa carries.
                SetupGa4(inventor);
                ga4EventsLogger = new Ga4EventsLogger(GA4_MeasurementId, GA4_ApiSecret, ga4Config.Ga4UserId);
            }

            ExtensionLicenseInfo = new T4IExtensionLicenseInfo();

            commandSearch = new CommandSearchVM(inventor, config, activeTheme);

            CreateCommands();

            timeTracker = new TimeTracker(inventor, config);

            legendWindow = new LegendWindow(inventor);

            afterSaveSketchActivatorWrapper = new AfterSaveSketchActivatorWrapper(inventor);

            // The watcher is always created but only started when property sync on new drawings is
            // enabled in the settings.
            appEventsWatcher = new AppEventsWatcher(inventor);

            if (config.EnablePropertySyncOnNewDrawing)
                appEventsWatcher.Start();
        }

        /// <summary>
        /// Module entry point: takes the application from the module server and runs the same
        /// activation as the standalone add-in.
        /// </summary>
        public void Activate(Types.Interfaces.IModuleServer mServer)
        {
            inventor = mServer.ThisApplication;

            Activate(inventor);
        }

        /// <summary>
        /// Must be called after Activate; the buttons are created first so their definitions exist
        /// when CreateGui adds them to panels.
        /// </summary>
        public void CreateRibbonUi(T4IRibbonUi ribbonUi)
        {
            CreateCommandButtons(ribbonUi);
            CreateGui(ribbonUi);
        }

        public void Deactivate()
        {
            // Queued GA4 events are sent only when GA4 is enabled, and the null-conditional call
            // skips sending if the logger was never created.
            if (ga4Config.Ga4Enabled)
            {
                ga4EventsLogger?.Send();
            }

            afterSaveSketchActivatorWrapper.Dispose();
            appEventsWatcher?.Stop();
            commandSearch.Deactivate();

            timeTracker.Deactivate();

            // The shortcut is stored before the application reference is cleared, because
            // DeleteCommandSearchShortcut reads the command manager through it.
            DeleteCommandSearchShortcut();

            inventor = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Saves the user's current command search shortcut to the settings and removes the
        /// override from Inventor, so SetCommandSearchShortcut can reapply it at the next
        /// activation; with no override an empty string is stored, which makes the next restore a
        /// no-op.
        /// </summary>
        private void DeleteCommandSearchShortcut()
        {
            // The control definition is looked up by the command type's full name, the same key
            // SetCommandSearchShortcut uses.
            var commandSearchCmdName = commandSearchCmd.GetType().FullName;
            var definition = inventor.CommandManager.ControlDefinitions[commandSearchCmdName];

            if (definition.IsShortcutOverridden)
            {
                // store the current OverrideShortcut before deleting
                try
                {
                    config.CommandSearchShortcut = definition.OverrideShortcut;
                    config.Save();

                    // The override is cleared only after the value has been saved, so an exception
                    // while saving leaves the shortcut in place.
                    definition.OverrideShortcut = null;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                config.CommandSearchShortcut = "";
                config.Save();
            }
        }

        /// <summary>
        /// Only reports the save event as handled; it performs no other work.
        /// </summary>
        public void OnSaveDocument(
            Document documentObject, EventTimingEnum beforeOrAfter, NameValueMap context,
            out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventHandled;
        }

        #endregion

        #region Properties and Events
        public IConfiguration Config
        {
            get
            {
                return config;
            }
        }

        public IConfigControl ConfigCtrl { get; }

        public string DisplayName
        {
            get
            {
                return "Be.Smart T4I Labs";
            }
        }

        public IExtensionLicenseInfo ExtensionLicenseInfo { get; private set; }

        #endregion

        #region Create command Instances

        /// <summary>
        /// Creates one instance per command; each gets the application, the workpoint and settings
        /// commands also get the settings, and the search command receives the shared command
        /// search model.
        /// </summary>
        private void CreateCommands()
        {
            createFixedWorkPointCmd = new CreateFixedWorkPointCmd(inventor, config);
            editFixedWorkPointCmd = new EditFixedWorkPointCmd(inventor, config);
            editSettingsCmd = new EditSettingsCmd(inventor, config);
            componentsRandomColorCmd = new ComponentsRandomColorCmd(inventor);
            commandSearchCmd = new CommandSearchCmd(inventor, commandSearch);
            colorizerTestCmd = new ColorizerTestCmd(inventor);
            componentsRandomColorByMaterialCmd = new ComponentsRandomColorByMaterialCmd(inventor);
            componentsHeatmapColorByVolumeCmd = new ComponentsHeatmapColorByVolumeCmd(inventor);
            componentsHeatmapColorByMassCmd = new ComponentsHeatmapColorByMassCmd(inventor);
            cleanupAppearancesCmd = new CleanupAppearancesCmd(inventor);
            sendFeedbackCmd = new SendFeedbackCmd(inventor);
        }

        /// <summary>
        /// Registers a button for every command; the settings and feedback buttons take separate
        /// light and dark icons, the others a single CommandIcon.
        /// </summary>
        private void CreateCommandButtons(T4IRibbonUi ribbonUi)
        {
            var createWorkPointIcon = new CommandIcon(Resources.HxCreateWorkPoint);
            ribbonUi.CreateCommandButton(createFixedWorkPointCmd, "Fixed Workpoint", createWorkPointIcon, "Create fixed workpoint",
                "Create fixed workpoint", CommandTypesEnum.kEditMaskCmdType);
            var editWorkPointIcon = new CommandIcon(Resources.HxEditWorkPoint);


            ribbonUi.CreateCommandButton(editFixedWorkPointCmd, "Edit Workpoint", editWorkPointIcon, "Edit fixed workpoint",
                "Edit fixed workpoint", CommandTypesEnum.kEditMaskCmdType);
            ribbonUi.CreateCommandButton(editSettingsCmd, "Edit Settings", Resources.EditSettingsCmd_Ico_Light,
                Resources.EditSettingsCmd_Ico_Dark, "Edit settings of T4I Labs", "Edit settings of T4I Labs",
                CommandTypesEnum.kQueryOnlyCmdType);
            ribbonUi.CreateCommandButton(componentsRandomColorCmd, "Random colors",
                new CommandIcon(Resources.SetColor_Random),
                "Set random colors to assembly components", "Set random colors to assembly components",
                CommandTypesEnum.kFileOperationsCmdType);
            ribbonUi.CreateCommandButton(commandSearchCmd, "Search a command", new CommandIcon(Resources.CommandSearch),
                "Search for a command in Inventor", "Search for a command in Inventor", CommandTypesEnum.kQueryOnlyCmdType);
            // The saved shortcut is applied right after the search button is created, since it
            // looks up that button's control definition.
            SetCommandSearchShortcut();
            ribbonUi.CreateCommandButton(colorizerTestCmd, "Set colors", new CommandIcon(Resources.SetColor_Settings),
                "Set colors to assembly components by property value",
                "Set colors to assembly components by property value", CommandTypesEnum.kFileOperationsCmdType);
            ribbonUi.CreateCommandButton(componentsRandomColorByMaterialCmd, "Set colors by Material",
                new CommandIcon(Resources.SetColor_Random),
                "Set colors to assembly components by material", "Set colors to assembly components by material",
                CommandTypesEnum.kFileOperationsCmdType);
            ribbonUi.CreateCommandButton(componentsHeatmapColorByVolumeCmd, "Highlight by Volume",
                new CommandIcon(Resources.SetColor_Heatmap),
                "Set colors to assembly components by volume", "Set colors to assembly components by volume",
                CommandTypesEnum.kFileOperationsCmdType);
            ribbonUi.CreateCommandButton(componentsHeatmapColorByMassCmd, "Highlight by Mass",
                new CommandIcon(Resources.SetColor_Heatmap),
                "Set colors to assembly components by mass", "Set colors to assembly components by mass",
                CommandTypesEnum.kFileOperationsCmdType);
            ribbonUi.CreateCommandButton(cleanupAppearancesCmd, "Cleanup colors", new CommandIcon(Resources.SetColor_Cleanup),
                "Cleanup appearances and reset occurrences appearance override", "Cleanup appearances and reset occurrences appearance override",
                CommandTypesEnum.kFileOperationsCmdType);
            ribbonUi.CreateCommandButton(sendFeedbackCmd, "Send feedback",
                Resources.Labs_send_feedback_LightUI,
                Resources.Labs_send_feedback_DarkUI,
                "Send feedback or ideas to T4I team.", "Send feedback or ideas to T4I team.",
                CommandTypesEnum.kFileOperationsCmdType);
        }

        /// <summary>
        /// Restores a shortcut saved by DeleteCommandSearchShortcut; a null or empty setting leaves
        /// the default shortcut, and an exception while applying it is caught so activation
        /// continues.
        /// </summary>
        private void SetCommandSearchShortcut()
        {
            var commandSearchCmdName = commandSearchCmd.GetType().FullName;
            var definition = inventor.CommandManager.ControlDefinitions[commandSearchCmdName];

            if (!string.IsNullOrEmpty(config.CommandSearchShortcut))
            {
                try
                {
                    definition.OverrideShortcut = config.CommandSearchShortcut;
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region Create GUI Instances

        /// <summary>
        /// Adds a tab with the same name to the assembly, part and drawing ribbons, each with one
        /// panel: the assembly panel gets the workpoint, colouring, search, settings and feedback
        /// buttons, the part panel the workpoint, search, settings and feedback buttons, and the
        /// drawing panel only search, settings and feedback.
        /// </summary>
        private void CreateGui(T4IRibbonUi ribbonUi)
        {
            var panelName = "Be.Smart T4I Labs";
            var tabName = "Be.Smart Labs";
            var guidWorkpointAsm = "Valrizo.T4ILabs.AsmPanel";
            var guidWorkpointPrt = "Valrizo.T4ILabs.PrtPanel";
            var guidWorkpointDrw = "Valrizo.T4ILabs.AsmPanel";
            var guidTabAsm = "Valrizo.T4I.AsmTab";
            var guidTabPrt = "Valrizo.T4I.PrtTab";
            var guidTabDrw = "Valrizo.T4I.DrwTab";

            var tab = ribbonUi.CreateRibbonTab(ribbonUi.Ribbons.AssemblyRibbon, tabName, guidTabAsm);
            var tabPrt = ribbonUi.CreateRibbonTab(ribbonUi.Ribbons.PartRibbon, tabName, guidTabPrt);
            var tabDrw = ribbonUi.CreateRibbonTab(ribbonUi.Ribbons.DrawingRibbon, tabName, guidTabDrw);

            var panelAsm = ribbonUi.CreateRibbonPanel(tab, panelName, guidWorkpointAsm);
            var panelPrt = ribbonUi.CreateRibbonPanel(tabPrt, panelName, guidWorkpointPrt);
            var panelDrw = ribbonUi.CreateRibbonPanel(tabDrw, panelName, guidWorkpointDrw);

            // The workpoint buttons are also placed on the built-in work features panel of the
            // part model tab.
            var tabModel = ribbonUi.Ribbons.Part.TabModel;
            var workFeaturesPanel = tabModel.RibbonPanels["id_PanelA_ModelWorkFeatures"];

            // The two true arguments request a large icon shown with text; buttons added without
            // them use the panel's defaults.
            panelAsm.CommandControls.AddButton(createFixedWorkPointCmd.ButtonDefinition, true, true);
            panelAsm.CommandControls.AddButton(editFixedWorkPointCmd.ButtonDefinition, true, true);
            panelAsm.CommandControls.AddSeparator();
            panelAsm.CommandControls.AddButton(componentsRandomColorCmd.ButtonDefinition);
            panelAsm.CommandControls.AddButton(componentsRandomColorByMaterialCmd.ButtonDefinition);
            panelAsm.CommandControls.AddButton(componentsHeatmapColorByMassCmd.ButtonDefinition);

            panelAsm.CommandControls.AddButton(colorizerTestCmd.ButtonDefinition, true, true);
            panelAsm.CommandControls.AddButton(cleanupAppearancesCmd.ButtonDefinition, true, true);
            panelAsm.CommandControls.AddSeparator();
            panelAsm.CommandControls.AddButton(commandSearchCmd.ButtonDefinition, true, true);
            panelAsm.CommandControls.AddSeparator();
            panelAsm.CommandControls.AddButton(editSettingsCmd.ButtonDefinition, true, true);
            panelAsm.CommandControls.AddButton(sendFeedbackCmd.ButtonDefinition, true, true);

            panelPrt.CommandControls.AddButton(createFixedWorkPointCmd.ButtonDefinition, true, true);
            panelPrt.CommandControls.AddButton(editFixedWorkPointCmd.ButtonDefinition, true, true);
            panelPrt.CommandControls.AddSeparator();
            panelPrt.CommandControls.AddButton(commandSearchCmd.ButtonDefinition, true, true);
            panelPrt.CommandControls.AddSeparator();
            panelPrt.CommandControls.AddButton(editSettingsCmd.ButtonDefinition, true, true);
            panelPrt.CommandControls.AddButton(sendFeedbackCmd.ButtonDefinition, true, true);

            workFeaturesPanel.CommandControls.AddButton(createFixedWorkPointCmd.ButtonDefinition);
            workFeaturesPanel.CommandControls.AddButton(editFixedWorkPointCmd.ButtonDefinition);

            panelDrw.CommandControls.AddButton(commandSearchCmd.ButtonDefinition, true, true);
            panelDrw.CommandControls.AddSeparator();
            panelDrw.CommandControls.AddButton(editSettingsCmd.ButtonDefinition, true, true);
            panelDrw.CommandControls.AddButton(sendFeedbackCmd.ButtonDefinition, true, true);
        }

        private static void SetupGa4(Inventor.Application inventor)
        {
            platformName = "INV";
            platformVersion = $"{inventor.SoftwareVersion.Major}.{inventor.SoftwareVersion.Minor}";

            var currentAssemblyName = Assembly.GetExecutingAssembly().GetName();
            applicationName = "T4ILabs";
            Version currentAssemblyVersion = currentAssemblyName.Version;
            applicationVersion = string.Format("{0}.{1}", currentAssemblyVersion.Major, currentAssemblyVersion.Minor);
        }
        #endregion

        #region GA4
        private static string platformName;
        private static string platformVersion;
        private static string applicationName;
        private static string applicationVersion;

        /// <summary>
        /// Queues an event with the platform and application details captured by SetupGa4; it
        /// returns without effect when the logger was not created, such as when GA4 is disabled.
        /// </summary>
        internal static void SendEventToGa(string eventName, int status)
        {
            if (ga4EventsLogger == null)
                return;

            ga4EventsLogger.AddEvent(new Ga4EventsLogger.Ga4Event(eventName,
                platformName,
                platformVersion,
                applicationName,
                applicationVersion,
                status));
        }

        /// <summary>
        /// Created in the constructor from GA4.xml, or from an empty configuration when that fails;
        /// Activate and Deactivate both check its enabled flag.
        /// </summary>
        private readonly Ga4Config ga4Config;

        /// <summary>
        /// Passed together with the stored user id to the events logger when GA4 is enabled.
        /// </summary>
        private const string GA4_MeasurementId = "G-XXXXXXXXXX";
        private const string GA4_ApiSecret = "YOUR_GA4_API_SECRET";
        #endregion
    }
}
