/*
 * Holds the add-in's user settings for work points, auto properties, the time tracker and command
 * search. Each setting is a property backed by the base class's GetSetting and SetSetting under
 * the property's own name. The attributes describe each setting for a property grid, while each
 * getter passes its own default to GetSetting. The two defaults are written separately and must be
 * kept equal by hand.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Valrizo.ArkDev.MfgCommon.Configuration;

namespace Valrizo.T4I.Labs.Configuration
{
    public class PrileLinConfig : ConfigurationBase
    {
        /// <summary>
        /// Both constructors assign this as DisplayName, so either construction path ends with the
        /// same DisplayName.
        /// </summary>
        private const string T4ILabsDisplayName = "T4I Labs";

        public PrileLinConfig(IConfigManager configurationManager) : base(configurationManager)
        {
            DisplayName = T4ILabsDisplayName;
        }

        /// <summary>
        /// Same as the first constructor, but also passes name to the base.
        /// </summary>
        public PrileLinConfig(IConfigManager configurationManager, string name) : base(configurationManager,
            name)
        {
            DisplayName = T4ILabsDisplayName;
        }

        /// <summary>
        /// Category groups the setting in a property grid. DefaultValue marks which value counts as
        /// unchanged there and is the value Reset restores. Description is the help text.
        /// </summary>
        [Category("WorkPoints")]
        [DefaultValue(true)]
        [Description("Use MiniToolbar for work point tools UI")]
        public bool UseMiniToolbar
        {
            // Keys come from nameof, so renaming a property also changes the key it is stored and
            // read under.
            get => GetSetting(nameof(UseMiniToolbar), true);
            set => SetSetting(nameof(UseMiniToolbar), value);
        }

        [Category("AutoProperties")]
        [DefaultValue(true)]
        [Description(
            "Enable property sync from model to drawing after new drawing with first view is created.\r\n" +
            "To apply changes restart of T4I Labs is required.")]
        public bool EnablePropertySyncOnNewDrawing
        {
            get => GetSetting(nameof(EnablePropertySyncOnNewDrawing), true);
            set => SetSetting(nameof(EnablePropertySyncOnNewDrawing), value);
        }

        [Category("TimeTracker")]
        [DefaultValue(false)]
        [Description("Activate or skip activating module")]
        public bool TimeTrackerActivated
        {
            get => GetSetting(nameof(TimeTrackerActivated), false);
            set => SetSetting(nameof(TimeTrackerActivated), value);
        }

        [Category("TimeTracker")]
        [DefaultValue(4)]
        [Description("Set time user can stay inactive while measuring")]
        public int IdleTime
        {
            get => GetSetting(nameof(IdleTime), 4);
            set => SetSetting(nameof(IdleTime), value);
        }

        [Category("TimeTracker")]
        [DefaultValue("")]
        [Description("Set a path where csv will be filled with reports")]
        public String PathToCSV
        {
            get => GetSetting(nameof(PathToCSV), "");
            set => SetSetting(nameof(PathToCSV), value);
        }

        [Category("TimeTracker")]
        [DefaultValue("PartNumber")]
        [Description("Set by which property the doc should be identified")]
        public String DocIdentificator
        {
            get => GetSetting(nameof(DocIdentificator), "PartNumber");
            set => SetSetting(nameof(DocIdentificator), value);
        }

        [Category("CommandSearch")]
        [DefaultValue(true)]
        [Description("Determine if icons should be displayed in dropdown")]
        public bool DisplayIconsInDropdown
        {
            get => GetSetting(nameof(DisplayIconsInDropdown), true);
            set => SetSetting(nameof(DisplayIconsInDropdown), value);
        }

        [Category("CommandSearch")]
        [DefaultValue("")]
        [Description("Define a shortcut through inv customization dialog, which will trigger the commandSearch dialog")]
        [ReadOnly(true)]
        public String CommandSearchShortcut
        {
            get => GetSetting(nameof(CommandSearchShortcut), "");
            set => SetSetting(nameof(CommandSearchShortcut), value);
        }

        [Category("CommandSearch")]
        [DefaultValue(false)]
        [Description("Set if commands with no assigned environment should be shown in filtered results")]
        public bool UseCommandsWithoutEnvironment
        {
            get => GetSetting(nameof(UseCommandsWithoutEnvironment), false);
            set => SetSetting(nameof(UseCommandsWithoutEnvironment), value);
        }
    }
}
