/*
 * Opens the shared configuration form modally over the Inventor main window, editing the config
 * object passed in; the using block disposes the form once it closes.
 */
using Inventor;
using log4net;
using Valrizo.T4I.Labs.Configuration;
using Valrizo.ArkDev.InventorCommon.CommandBase;

namespace Valrizo.T4I.Labs.Commands
{
    internal class EditSettingsCmd : T4ICommand
    {
        private readonly PrileLinConfig config;

        public EditSettingsCmd(Application inventor, PrileLinConfig config)
            : base(inventor)
        {
            this.config = config;
        }

        protected override void ExecuteCommand(NameValueMap Context)
        {
            using (var form = new ArkDev.MfgCommon.Configuration.ConfigForm(config))
            {
                form.ShowDialog(InventorMainWindow);
            }
        }
    }
}
