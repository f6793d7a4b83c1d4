/*
 * Data for one command environment: internal name, command location and a pin index that defaults
 * to -1.
 */
namespace Valrizo.T4I.Labs.CommandSearch
{
    internal class CmdEnvironmentInfo : ViewModelBase
    {
        public string EnvInternalName { get; set; }

        public string CmdLocation { get; set; }

        public int PinnedIndex { get; set; } = -1;
    }
}
