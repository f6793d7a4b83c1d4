namespace Valrizo.T4I.Labs.Commands
{
    /// <summary>
    /// Hatch Information
    /// </summary>
    public class HatchInfo
    {
        /// <summary>
        ///     Gets or sets component name
        /// </summary>
        public string ComponentName { get; set; }

        /// <summary>
        ///     Gets or sets hatch angle
        /// </summary>
        public double Angle { get; set; }
    }
}
