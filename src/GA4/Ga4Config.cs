using System;
using System.ComponentModel;
using Valrizo.ArkDev.MfgCommon.Configuration;

namespace Valrizo.T4I.Labs.GA4
{
    /// <summary>
    /// Usage statistics settings, stored in the section "Ga4Config"; each property reads and writes
    /// one stored setting keyed by its own name.
    /// </summary>
    public class Ga4Config : ConfigurationBase
    {
        public Ga4Config(IConfigManager configurationManager) : base(configurationManager)
        {
        }

        [Category("GA4")]
        [DefaultValue(false)]
        [Description("Send anonymous usage statistics")]
        public bool Ga4Enabled
        {
            get => GetSetting(nameof(Ga4Enabled), false);
            set => SetSetting(nameof(Ga4Enabled), value);
        }

        [Category("GA4")]
        [DefaultValue("")]
        [Description("Anonymous id the statistics are sent under; made once when empty")]
        public String Ga4UserId
        {
            // An empty string means no id has been made yet.
            get => GetSetting(nameof(Ga4UserId), "");
            set => SetSetting(nameof(Ga4UserId), value);
        }
    }
}
