/*
 * Opens the modal command search window for the active Inventor environment, using one view model
 * shared across calls. Nothing happens unless the view model lists that environment under its
 * internal name. Otherwise the command points the model at the environment, clears the previous
 * selection and makes sure a WPF Application exists. It then picks the dark or light view from the
 * active theme's name.
 */
using System.Linq;
using Inventor;
using Valrizo.T4I.Labs.CommandSearch;
using System;
namespace Valrizo.T4I.Labs.Commands
{
    internal class CommandSearchCmd : T4ICommand
    {
        CommandSearchVM commandSearch;
        UserInterfaceManager userInterfaceManager;
        public CommandSearchCmd(Inventor.Application inventor, CommandSearchVM commandSearch) : base(inventor)
        {
            this.commandSearch = commandSearch;
            this.userInterfaceManager = inventor.UserInterfaceManager;
        }
        protected override void ExecuteCommand(NameValueMap context)
        {
            Inventor.Environment activeEnv = this.userInterfaceManager.ActiveEnvironment;
            if (!this.commandSearch.Environments.Any(x => x.Key == activeEnv.InternalName))
            {
                return;
            }
            this.commandSearch.ActiveEnvironment = activeEnv;
            this.commandSearch.SelectedCommand = null;
            // CloseWindow reads Application.Current, which a host that is no WPF program doesn't create.
            if (System.Windows.Application.Current == null)
            {
                // With the default shutdown mode, closing the search window, the only WPF window,
                // would shut this Application down. OnExplicitShutdown keeps it running for later
                // calls.
                new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
            }
            if (this.commandSearch.activeTheme.Name == "DarkTheme")
            {
                var commandSearchWinDark = new CommandSearchViewDark();
                commandSearchWinDark.DataContext = this.commandSearch;
                commandSearch.closedCalled = false;
                commandSearchWinDark.ShowDialog();
            }
            else
            {
                var commandSearchWinLight = new CommandSearchViewLight();
                commandSearchWinLight.DataContext = this.commandSearch;
                commandSearch.closedCalled = false;
                commandSearchWinLight.ShowDialog();
            }
        }
    }
}
