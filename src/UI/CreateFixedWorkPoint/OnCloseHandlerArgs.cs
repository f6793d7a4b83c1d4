using System;

namespace Valrizo.T4I.Labs.UI.CreateFixedWorkPoint
{
    /// <summary>
    /// Arguments of OnClose: the work point UI has been closed.
    /// </summary>
    public class OnCloseHandlerArgs : EventArgs
    {
    }
}
