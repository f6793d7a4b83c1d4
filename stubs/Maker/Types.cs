// Stand-in for the maker's extension host types (Valrizo.T4I.Types), written from their callers.
using System;
using System.Globalization;
using Valrizo.ArkDev.MfgCommon.Configuration;
using Valrizo.T4I.Types.Impl;

namespace Valrizo.T4I.Types.Interfaces
{
    /// <summary>
    /// What the extension host hands to a module when it activates it.
    /// </summary>
    public interface IModuleServer
    {
        Inventor.Application ThisApplication { get; }
    }

    /// <summary>
    /// A module the extension host loads: activated with the host's server, deactivated at unload.
    /// </summary>
    public interface IModule
    {
        string DisplayName { get; }

        void Activate(IModuleServer mServer);

        void Deactivate();
    }

    /// <summary>
    /// What the extension host asks of an extension: its ribbon, its settings and its licence.
    /// </summary>
    public interface IExtension
    {
        IConfiguration Config { get; }

        IConfigControl ConfigCtrl { get; }

        IExtensionLicenseInfo ExtensionLicenseInfo { get; }

        void CreateRibbonUi(T4IRibbonUi ribbonUi);
    }

    public enum LicenceState
    {
        T4I_LICENCE_STATE_VALID
    }

    public interface IExtensionLicenseInfo
    {
        LicenceState LicenseState { get; }

        int FeatureCode { get; }

        DateTime ExpirationDate { get; }

        string Version { get; }

        void ShowLicenseUi();
    }
}

namespace Valrizo.T4I.Types.Impl
{
    /// <summary>
    /// Stands in for the maker's help site: a topic's address under the base given by the
    /// environment variable T4I_HELP_BASE (default http://localhost/help/).
    /// </summary>
    public static class HelpNavigator
    {
        private const string HelpBaseVariable = "T4I_HELP_BASE";
        private const string DefaultHelpBase = "http://localhost/help/";

        /// <summary>
        /// The address of a help topic. The stand-in site has one language, so the culture does
        /// not change the address.
        /// </summary>
        public static string HelpUrl(string topic, CultureInfo culture)
        {
            var helpBase = System.Environment.GetEnvironmentVariable(HelpBaseVariable);
            if (string.IsNullOrEmpty(helpBase))
            {
                helpBase = DefaultHelpBase;
            }

            if (!helpBase.EndsWith("/", StringComparison.Ordinal))
            {
                helpBase += "/";
            }

            return helpBase + topic;
        }
    }
}
