/*
 * View-model entry for one searchable command, with its display name, internal name, description
 * and built-in flag fixed at construction, plus a list of environments. The UI-only members
 * (current environment, pin button visibility and both icons) carry JsonIgnore, so Newtonsoft JSON
 * handling leaves them out. Setting CurrentEnvironment recalculates PinBtnVisibility and raises
 * change notifications, so the pin button follows the selected environment.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;

namespace Valrizo.T4I.Labs.CommandSearch
{
    internal class CmdItem : ViewModelBase
    {
        [JsonIgnore]private CmdEnvironmentInfo currentEnvironment;

        [JsonIgnore]private System.Windows.Visibility pinBtnVisibility = System.Windows.Visibility.Hidden;

        [JsonIgnore] public ImageSource pinIcon;

        [JsonIgnore] private ImageSource cmdIcon;

        public CmdItem(string displayName, string internalName, string description, bool builtIn)
        {
            DisplayName = displayName;
            InternalName = internalName;
            Description = description;
            BuiltIn = builtIn;

            // Environments starts as an empty list, so PinBtnVisibility can read Count right after
            // construction.
            Environments = new List<CmdEnvironmentInfo>();
            // The CmdIcon setter ignores null, so this leaves cmdIcon at its default null and
            // raises no notification.
            CmdIcon = null;
        }

        public string DisplayName { get; }

        public string InternalName { get; }

        public string Description { get; }

        public bool BuiltIn { get; }

        public List<CmdEnvironmentInfo> Environments { get; set; }

        // Needed by WPF, but not serialized, because JsonIgnoreAttribute.
        [JsonIgnore]
        public CmdEnvironmentInfo CurrentEnvironment
        {
            get => currentEnvironment;
            set
            {
                currentEnvironment = value;
                // This must come after the field assignment above, because the recalculation reads
                // currentEnvironment: Visible when the new value is non-null, Collapsed when it is
                // null.
                PinBtnVisibility = System.Windows.Visibility.Visible;
                OnPropertyChanged(nameof(CurrentEnvironment));
            }
        }

        // Needed by WPF, but not serialized, because JsonIgnoreAttribute.
        [JsonIgnore]
        public Visibility PinBtnVisibility
        {
            get => pinBtnVisibility;
            set
            {
                // The incoming value only triggers a recalculation; the stored value comes from
                // Environments and currentEnvironment, and a change is notified.
                var previous = pinBtnVisibility;

                if (Environments.Count == 0)
                {
                    pinBtnVisibility = System.Windows.Visibility.Collapsed;
                }

                // The visibility that is kept depends on currentEnvironment: selecting an
                // environment gives Visible, and clearing it to null gives Collapsed.
                if (currentEnvironment != null)
                {
                    pinBtnVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    pinBtnVisibility = System.Windows.Visibility.Collapsed;
                }

                // A notification is raised only on an actual change, so a second recalculation
                // that still gives Visible raises no second event.
                if (pinBtnVisibility != previous)
                {
                    OnPropertyChanged(nameof(PinBtnVisibility));
                }
            }
        }

        [JsonIgnore]
        public ImageSource PinIcon
        {
            get => pinIcon;
            set
            {
                // The same value returns early; a new image is stored without raising
                // PropertyChanged.
                if (value == pinIcon)
                {
                    return;
                }

                pinIcon = value;
            }
        }

        [JsonIgnore]
        public ImageSource CmdIcon
        {
            get => cmdIcon;
            set
            {
                // Null is ignored, so once an icon has been set it cannot be cleared through this
                // property.
                if (value == null)
                {
                    return;
                }

                cmdIcon = value;
                OnPropertyChanged(nameof(CmdIcon));
            }
        }
    }
}
