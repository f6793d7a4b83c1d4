using System;

namespace Valrizo.T4I.Labs.UI.CreateFixedWorkPoint
{
    /// <summary>
    /// Arguments of OnCreateWorkpoint: the coordinates in database length units (cm) and whether
    /// the point is to be grounded.
    /// </summary>
    public class OnCreateWorkpointHandlerArgs : EventArgs
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public bool CreateFixed { get; set; }
    }
}
