/*
 * Base for these commands that adds logging and an event call around the inherited success and
 * failure hooks. Each outcome calls T4ILabsExtension.SendEventToGa with 1 for success or 0 for
 * failure, and failures are also logged with the exception.
 */
using System;
using System.Linq;
using System.Reflection;
using Inventor;
using log4net;
using Valrizo.ArkDev.InventorCommon.CommandBase;

namespace Valrizo.T4I.Labs.Commands
{
    internal abstract class T4ICommand : Command
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public T4ICommand(Application inventor)
            : base(inventor)
        {
        }

        protected override void CommandSucessful()
        {
            base.CommandSucessful();
            T4ILabsExtension.SendEventToGa(CommandEventName, 1);
        }

        protected override void CommandFailed(Exception ex)
        {
            base.CommandFailed(ex);
            log.Error($"Failed: {ButtonDefinition?.InternalName }", ex);
            T4ILabsExtension.SendEventToGa(CommandEventName, 0);
        }

        /// <summary>
        /// The event name is the last dot-separated part of the button's internal name, or of the
        /// class name when there is no button; for example, "A.B.Cmd" gives "Cmd".
        /// </summary>
        private string CommandEventName => (ButtonDefinition?.InternalName ?? GetType().Name)
            .Split(".".ToCharArray()).Last();
    }
}
