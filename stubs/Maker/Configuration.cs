// Stand-in for the maker's configuration library (Valrizo.ArkDev.MfgCommon.Configuration), written from its callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;

namespace Valrizo.ArkDev.MfgCommon.Configuration
{
    /// <summary>
    /// Storage of named string settings grouped in sections. A null value means "not set".
    /// </summary>
    public interface IConfigManager
    {
        /// <summary>
        /// The stored value, or null when the setting is absent.
        /// </summary>
        string GetValue(string section, string key);

        /// <summary>
        /// Stores a value; null removes the setting.
        /// </summary>
        void SetValue(string section, string key, string value);

        /// <summary>
        /// Makes the stored values persistent.
        /// </summary>
        void Save();
    }

    public interface IConfiguration
    {
        string DisplayName { get; }

        /// <summary>
        /// Writes the pending edits to the storage.
        /// </summary>
        void Save();

        /// <summary>
        /// Drops the edits made since the last Save.
        /// </summary>
        void DiscardChanges();
    }

    public interface IConfigControl
    {
        IConfiguration Configuration { get; }

        void SetValuesFromConfigItemsToControls();

        void SetValuesFromControlsToConfigItems();
    }

    /// <summary>
    /// Base of a settings class: each property reads and writes one setting of the section. Edits
    /// stay in memory until Save.
    /// </summary>
    public abstract class ConfigurationBase : IConfiguration
    {
        private readonly IConfigManager configManager;
        private readonly string section;
        private readonly Dictionary<string, string> pendingValues = new Dictionary<string, string>();

        protected ConfigurationBase(IConfigManager configManager)
            : this(configManager, null)
        {
        }

        protected ConfigurationBase(IConfigManager configManager, string name)
        {
            this.configManager = configManager ?? throw new ArgumentNullException(nameof(configManager));
            section = string.IsNullOrEmpty(name) ? GetType().Name : name;
            DisplayName = section;
        }

        [Browsable(false)]
        public string DisplayName { get; protected set; }

        public void Save()
        {
            foreach (var pending in pendingValues)
            {
                configManager.SetValue(section, pending.Key, pending.Value);
            }

            configManager.Save();
            pendingValues.Clear();
        }

        public void DiscardChanges()
        {
            pendingValues.Clear();
        }

        protected T GetSetting<T>(string key, T defaultValue)
        {
            if (!pendingValues.TryGetValue(key, out var value))
            {
                value = configManager.GetValue(section, key);
            }

            if (value == null)
            {
                return defaultValue;
            }

            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        protected void SetSetting<T>(string key, T value)
        {
            pendingValues[key] = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Settings under HKEY_CURRENT_USER\Software\Valrizo\&lt;section&gt;, stored as strings.
    /// </summary>
    public class RegistryConfigurationManager : IConfigManager
    {
        private const string RootKeyPath = @"Software\Valrizo";

        private readonly HashSet<string> changedSections = new HashSet<string>();

        public string GetValue(string section, string key)
        {
            using (var sectionKey = Registry.CurrentUser.OpenSubKey(SectionPath(section)))
            {
                var value = sectionKey?.GetValue(key);
                return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public void SetValue(string section, string key, string value)
        {
            using (var sectionKey = Registry.CurrentUser.CreateSubKey(SectionPath(section)))
            {
                if (value == null)
                {
                    sectionKey.DeleteValue(key, false);
                }
                else
                {
                    sectionKey.SetValue(key, value, RegistryValueKind.String);
                }
            }

            changedSections.Add(section);
        }

        public void Save()
        {
            foreach (var section in changedSections)
            {
                using (var sectionKey = Registry.CurrentUser.OpenSubKey(SectionPath(section), true))
                {
                    sectionKey?.Flush();
                }
            }

            changedSections.Clear();
        }

        private static string SectionPath(string section)
        {
            return RootKeyPath + @"\" + section;
        }
    }

    /// <summary>
    /// Settings in an XML file:
    /// &lt;Configuration&gt;&lt;Section name="..."&gt;&lt;Setting key="..." value="..." /&gt;&lt;/Section&gt;&lt;/Configuration&gt;.
    /// </summary>
    public class XmlConfigurationManager : IConfigManager
    {
        private const string RootElement = "Configuration";
        private const string SectionElement = "Section";
        private const string SettingElement = "Setting";

        private readonly string xmlFile;
        private readonly XDocument document;

        public XmlConfigurationManager(string xmlFile)
        {
            if (!File.Exists(xmlFile))
            {
                throw new FileNotFoundException("The configuration file was not found.", xmlFile);
            }

            this.xmlFile = xmlFile;
            document = XDocument.Load(xmlFile);
            if (document.Root == null || document.Root.Name.LocalName != RootElement)
            {
                throw new InvalidDataException($"'{xmlFile}' has no <{RootElement}> root element.");
            }
        }

        public string GetValue(string section, string key)
        {
            return FindSetting(FindSection(section), key)?.Attribute("value")?.Value;
        }

        public void SetValue(string section, string key, string value)
        {
            var sectionElement = FindSection(section);
            var setting = FindSetting(sectionElement, key);

            if (value == null)
            {
                setting?.Remove();
                return;
            }

            if (sectionElement == null)
            {
                sectionElement = new XElement(SectionElement, new XAttribute("name", section));
                document.Root.Add(sectionElement);
            }

            if (setting == null)
            {
                setting = new XElement(SettingElement, new XAttribute("key", key));
                sectionElement.Add(setting);
            }

            setting.SetAttributeValue("value", value);
        }

        public void Save()
        {
            document.Save(xmlFile);
        }

        private XElement FindSection(string section)
        {
            return document.Root.Elements(SectionElement)
                .FirstOrDefault(e => (string)e.Attribute("name") == section);
        }

        private static XElement FindSetting(XElement sectionElement, string key)
        {
            return sectionElement?.Elements(SettingElement)
                .FirstOrDefault(e => (string)e.Attribute("key") == key);
        }
    }

    /// <summary>
    /// Holds nothing: every read gives the caller's default, and saving stores nothing.
    /// </summary>
    public class EmptyConfigurationManager : IConfigManager
    {
        public string GetValue(string section, string key)
        {
            return null;
        }

        public void SetValue(string section, string key, string value)
        {
        }

        public void Save()
        {
        }
    }

    public static class ConfigurationHelper
    {
        public static RegistryConfigurationManager GetRegistryConfigurationManager()
        {
            return new RegistryConfigurationManager();
        }

        /// <exception cref="FileNotFoundException">The file does not exist.</exception>
        public static IConfigManager InitializeXmlConfiguration(string xmlFile)
        {
            return new XmlConfigurationManager(xmlFile);
        }
    }

    /// <summary>
    /// A property grid over a configuration; OK saves it, Cancel (or closing) drops the edits.
    /// </summary>
    public class ConfigForm : Form
    {
        private readonly IConfiguration config;
        private readonly PropertyGrid propertyGrid;
        private readonly Button btnOk;
        private readonly Button btnCancel;

        public ConfigForm(IConfiguration config)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));

            propertyGrid = new PropertyGrid
            {
                Name = "propertyGrid",
                Dock = DockStyle.Fill,
                PropertySort = PropertySort.Categorized,
                HelpVisible = true,
                SelectedObject = config
            };

            btnOk = new Button
            {
                Name = "btnOk",
                Text = "OK",
                DialogResult = DialogResult.OK
            };
            btnOk.Click += (sender, e) => this.config.Save();

            btnCancel = new Button
            {
                Name = "btnCancel",
                Text = "Cancel",
                DialogResult = DialogResult.Cancel
            };

            var buttonPanel = new FlowLayoutPanel
            {
                Name = "buttonPanel",
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                AutoSize = true,
                Padding = new Padding(4)
            };
            buttonPanel.Controls.Add(btnCancel);
            buttonPanel.Controls.Add(btnOk);

            Controls.Add(propertyGrid);
            Controls.Add(buttonPanel);

            Text = config.DisplayName;
            ClientSize = new System.Drawing.Size(420, 480);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Anything not saved by OK (Cancel, the close box) is dropped.
            if (DialogResult != DialogResult.OK)
            {
                config.DiscardChanges();
            }

            base.OnFormClosed(e);
        }
    }

    /// <summary>
    /// Base of a control that edits a configuration; subclasses move values between their controls
    /// and the configuration.
    /// </summary>
    public class ConfigControl : UserControl, IConfigControl
    {
        public ConfigControl(IConfiguration config)
        {
            Configuration = config;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IConfiguration Configuration { get; }

        public virtual void SetValuesFromConfigItemsToControls()
        {
        }

        public virtual void SetValuesFromControlsToConfigItems()
        {
        }
    }
}
