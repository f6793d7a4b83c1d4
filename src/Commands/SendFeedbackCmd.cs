/*
 * Shows the feedback dockable window registered under a fixed name if the host has one; otherwise
 * it opens the feedback URL from HelpNavigator in the default browser.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Inventor;
using log4net;
using Valrizo.T4I.Types.Impl;
using Valrizo.ArkDev.InventorCommon.CommandBase;

namespace Valrizo.T4I.Labs.Commands
{
    internal class SendFeedbackCmd : T4ICommand
    {
        public SendFeedbackCmd(Application inventor)
            : base(inventor)
        {
        }

        /// <summary>
        ///     Starts flow of execution
        /// </summary>
        /// <param name="context"></param>
        protected override void ExecuteCommand(NameValueMap context)
        {
            if (TryOpenExistingFeedbackWindow())
            {
                return;
            }

            OpenFeedbackInWebBrowser();
        }

        private static void OpenFeedbackInWebBrowser()
        {
            var resUrl = HelpNavigator.HelpUrl("feedback-url", CultureInfo.InvariantCulture);
            
            try
            {
                // UseShellExecute lets the operating system open the URL with its default handler;
                // a start failure is rethrown with a message, with the original exception inside.
                var process = new ProcessStartInfo
                {
                    FileName = resUrl,
                    UseShellExecute = true
                };

                Process.Start(process);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to start your web browser application.", ex);
            }
        }

        private bool TryOpenExistingFeedbackWindow()
        {
            try
            {
                const string windowName = "ValrizoT4I_Helpdesk_FeedbackDockableWindow";
                // Any exception here, such as no window under that name, makes this return false
                // so the browser is used instead.
                var wnd = ThisApplication.UserInterfaceManager.DockableWindows[windowName];
                wnd.Visible = true;
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
