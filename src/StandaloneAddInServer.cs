/*
 * Hosts the labs extension as a standalone Inventor add-in: Activate takes the application from
 * the add-in site, activates the extension and then builds its ribbon commands, and Deactivate
 * tears both down.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Inventor;

using Valrizo.T4I.Labs;
using Valrizo.T4I.Types.Impl;

namespace Valrizo.T4I.Labs {

    [Guid("93d490e0-9729-40e3-a6a2-7198055f7155")]
    public class StandaloneAddInServer : ApplicationAddInServer {
        private const string ClientId = "{93d490e0-9729-40e3-a6a2-7198055f7155}";
        private const string T4IClientId = "{0e77709f-2dfa-4e12-960d-836f654a3f78}";

        private Inventor.Application inventor;
        private T4ILabsExtension labsExtension;
        private T4IRibbonUi ribbonUi;

        public StandaloneAddInServer()
        {
        }

        public void Activate(ApplicationAddInSite addInSiteObject, bool firstTime)
        {
            inventor = addInSiteObject.Application;

            labsExtension = new T4ILabsExtension();
            labsExtension.Activate(inventor);

            // The ribbon object is created after the extension is activated because CreateRibbonUi
            // needs the command instances that activation builds.
            ribbonUi = new T4IRibbonUi(inventor, ClientId, "Be.Smart T4I", "Be.Smart T4I", "T4I Extensions", "T4I Extensions");

            labsExtension.CreateRibbonUi(ribbonUi);
        }

        public void Deactivate()
        {
            // The extension is deactivated before the ribbon is disposed, and only then is the
            // application reference released.
            labsExtension.Deactivate();
            ribbonUi.Dispose();

            inventor = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        // This method is not used.
        public void ExecuteCommand(int commandID) { }

        // This object is intended to enable the automation.
        public object Automation { get { return null; } }
    }
}
