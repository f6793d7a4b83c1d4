using Inventor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Environment = Inventor.Environment;
using Valrizo.T4I.Labs.Configuration;
using Newtonsoft.Json;
using System.Windows.Interop;


namespace Valrizo.T4I.Labs.CommandSearch
{
    /// <summary>
    /// ViewModel for creating searchable commands 
    /// </summary>
    internal class CommandSearchVM : ViewModelBase
    {
        /// <summary>
        /// Environment dictionary
        /// </summary>
        public Dictionary<string, string> Environments;

        /// <summary>
        /// Counters for different command types (built-in, additional, without location)
        /// </summary>
        private int controlDefinitionsCount, builtInCmds, additionalCmds, cmdsWithLocations, cmdsWithoutLocations, totalCommands;

        /// <summary>
        /// Inventor-specific references and settings
        /// </summary>
        private Inventor.Application inventor;
        private PrileLinConfig config;
        public Inventor.Theme activeTheme;
        private UserInterfaceManager userInterfaceManager;
        private Environment activeEnvironment;

        /// <summary>
        /// Flag to prevent multiple window closings
        /// </summary>
        public bool closedCalled = false;

        /// <summary>
        /// Backing field for the currently selected command
        /// </summary>
        private CmdItem selectedCommand;

        /// <summary>
        /// Backing field for the current search text
        /// </summary>
        private string searchText;

        /// <summary>
        /// Backing field for the popup open state
        /// </summary>
        private bool isPopupOpen;

        /// <summary>
        /// Backing field for the icon loading state
        /// </summary>
        private bool iconsFullyLoaded;

        /// <summary>
        /// Theme brushes
        /// </summary>
        public System.Windows.Media.Brush BorderColor;
        public System.Windows.Media.Brush BackgroundColor;
        public System.Windows.Media.Brush FillColor;
        public System.Windows.Media.Brush TextColor;

        /// <summary>
        /// Gets or sets the collection of pinned commands
        /// </summary>
        public ObservableCollection<CmdItem> PinnedCommands { get; set; }

        /// <summary>
        /// Gets or sets the collection of filtered commands
        /// </summary>
        public ObservableCollection<CmdItem> FilteredCommands { get; set; }

        /// <summary>
        /// Gets or sets the master dictionary of all commands
        /// </summary>
        public Dictionary<string, CmdItem> CommandsDictionary { get; set; }

        /// <summary>
        /// Gets or sets the dictionary of environment-specific command collections
        /// </summary>
        public Dictionary<string, ObservableCollection<CmdItem>> EnvironmentCollectionsDictionary { get; set; }

        /// <summary>
        /// Gets or sets the collection of commands without environment restrictions
        /// </summary>
        public ObservableCollection<CmdItem> CommandsWithoutEnvironment { get; set; }

        /// <summary>
        /// Gets or sets the collection of currently available commands
        /// </summary>
        public ObservableCollection<CmdItem> CurrentlyAvailableCommands { get; set; }

        /// <summary>
        /// Commands referencess
        /// </summary>
        public CommandBase ClearSearch
        {
            get { return new CommandBase(ClearBtnPressed, null); }
        }
        public CommandBase WrappanelItemPress
        {
            get { return new CommandBase(HandleWrappanelItemAction, null); }
        }
        public CommandBase HandlePinPress
        {
            get { return new CommandBase(HandlePinnedCmdAction, null); }
        }
        public CommandBase CloseWindowCommand
        {
            get { return new CommandBase(execute => CloseWindow(), null); }
        }

        /// <summary>
        /// Command search view model constructor
        /// </summary>
        /// <param name="inventor"> Inventor instance </param>
        /// <param name="config"> Config for this module </param>
        /// <param name="activeTheme"> Currently set Inventor active theme </param>
        public CommandSearchVM(Inventor.Application inventor, PrileLinConfig config, Theme activeTheme)
        {
            // Set params
            this.inventor = inventor;
            this.config = config;
            this.activeTheme = activeTheme;

            // Set user interface manager
            userInterfaceManager = inventor.UserInterfaceManager;

            // Setup collections
            CommandsDictionary = new Dictionary<string, CmdItem>();
            FilteredCommands = new ObservableCollection<CmdItem>();
            PinnedCommands = new ObservableCollection<CmdItem>();
            CommandsWithoutEnvironment = new ObservableCollection<CmdItem>();
            CurrentlyAvailableCommands = new ObservableCollection<CmdItem>();


            // Create environment collections 
            CreateEnvironmentCollections();



            // Create cmd cache for searching
            ManageCommandsCache();

            // Only start showing cmd load windows when it is certain that windows were taken appart
            closedCalled = false;
        }

        /// <summary>
        /// Active environment of Inventor application
        /// </summary>
        public Environment ActiveEnvironment
        {
            get { return activeEnvironment; }
            set
            {
                activeEnvironment = value;

                UpdateCommands(activeEnvironment);

                OnPropertyChanged("CurrentlyAvailableCommands");
                OnPropertyChanged("PinnedCommands");
            }
        }


        /// <summary>
        /// Does nothing when no theme is given, and only the names "LightTheme" and "DarkTheme" are
        /// recognised; any other theme name leaves the brushes as they were.
        /// </summary>
        private void SetThemeColors()
        {
            if (activeTheme == null) { return; }

            switch (activeTheme.Name)
            {
                case "LightTheme":
                {
                    SetLightTheme();
                    break;
                }
                case "DarkTheme":
                {
                    SetDarkTheme();
                    break;
                }
            }
        }

        private void SetLightTheme()
        {
            BorderColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(27, 66, 116));
            BackgroundColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
            FillColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(240, 248, 255));
            TextColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0));

            OnPropertyChanged("BorderColor");
            OnPropertyChanged("BackgroundColor");
            OnPropertyChanged("FillColor");
            OnPropertyChanged("TextColor");
        }

        private void SetDarkTheme()
        {
            BorderColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(44, 52, 64));
            BackgroundColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(59, 68, 83));
            FillColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(69, 79, 97));
            TextColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
        }

        public void Deactivate()
        {
            // Check if file exists on defined path
            string filePath = GetFilePath();

            // Ensure directory exists
            if (!System.IO.File.Exists(filePath))
            {
                string directory = System.IO.Path.GetDirectoryName(filePath);
                System.IO.Directory.CreateDirectory(directory);
            }

            // Save cache of commands
            SaveJSON(filePath);
        }

        /// <summary>
        /// Clear search text box
        /// </summary>
        /// <param name="parameter"></param>
        private void ClearBtnPressed(object parameter)
        {
            if (parameter != null)
            {
                System.Windows.Controls.TextBox tb = parameter as System.Windows.Controls.TextBox;
                if (tb != null)
                {
                    SearchText = string.Empty;
                    tb.Focus();
                    OnPropertyChanged("SearchText");
                }
            }
        }

        /// <summary>
        /// Handles the command execution based on user selection
        /// </summary>
        /// <param name="parameter"></param>
        private void HandleWrappanelItemAction(object parameter)
        {
            // Button that was clicked
            Button btn = parameter as Button;
            if (btn != null)
            {
                // Get command instance
                CmdItem cmd = (CmdItem)btn.DataContext;

                ControlDefinition control;

                // Get control definition based on passed internalName
                control = inventor.CommandManager.ControlDefinitions[cmd.InternalName];
                if (control != null)
                {
                    // Close Command Search
                    CloseWindow();
                    T4ILabsExtension.SendEventToGa(string.Format("Executed: {0} — {1}", cmd.InternalName, activeEnvironment), 1);
                    control.Execute();
                };
            }
        }

        /// <summary>
        /// Handles the action when a pinned command is clicked
        /// </summary>
        /// <param name="parameter"></param>
        private void HandlePinnedCmdAction(object parameter)
        {
            // Button that was clicked
            Button btn = parameter as Button;
            if (btn != null)
            {
                // Get command instance
                CmdItem cmd = (CmdItem)btn.DataContext;

                // The pin button toggles: -1 means "not pinned", so it pins; any other value
                // unpins. This relies on CurrentEnvironment having been set by UpdateCommands for
                // the active environment.
                if (cmd.CurrentEnvironment.PinnedIndex == -1)
                {
                    AddToPinned(cmd);
                }
                else
                {
                    RemoveFromPinned(cmd);
                }
            }
        }

        /// <summary>
        /// Close both dark and light windows instances if they are open. 
        /// </summary>
        private void CloseWindow()
        {
            // Prevent multiple closings
            if (closedCalled) return;
            closedCalled = true;

            // Clean the search
            SearchText = string.Empty;

            // Close appropriate window based on theme
            if (activeTheme.Name == "DarkTheme")
            {
                CommandSearchViewDark darkWindow = System.Windows.Application.Current.Windows.OfType<CommandSearchViewDark>().FirstOrDefault();
                if (darkWindow != null)
                {
                    darkWindow.Close();
                }
            }
            else
            {
                CommandSearchViewLight lightWindow = System.Windows.Application.Current.Windows.OfType<CommandSearchViewLight>().FirstOrDefault();
                if (lightWindow != null)
                {
                    lightWindow.Close();
                }
            }
        }

        /// <summary>
        /// Currently selected command
        /// </summary>
        public CmdItem SelectedCommand
        {
            get { return selectedCommand; }
            set
            {
                // Null only clears the selection and executes nothing. This lets the list reset
                // its selection without running a command.
                if (value == null)
                {
                    selectedCommand = null;
                    return;
                }
                // Selecting the same item again does not execute it a second time.
                if (Equals(value, selectedCommand))
                {
                    return;
                }

                selectedCommand = value;

                //Execute the command by internal name
                ControlDefinition control = inventor.CommandManager.ControlDefinitions[selectedCommand.InternalName];
                if (control == null)
                {
                    return;
                }

                // Close Command Search
                CloseWindow();
                T4ILabsExtension.SendEventToGa(string.Format("Executed: {0} — {1}", selectedCommand.InternalName, activeEnvironment), 1);
                control.Execute();

                OnPropertyChanged("SelectedCommand");
            }
        }

        //--------------- Searching and jump buttons ---------------

        /// <summary>
        /// Currently typed text into search
        /// </summary>
        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value;
                // Icons are marked as not loaded before filtering so the view knows the new
                // results still need their icons.
                IconsFullyLoaded = false;

                OnPropertyChanged("SearchText");
                OnPropertyChanged("PlaceholderVisibility");
                OnPropertyChanged("IconsFullyLoaded");

                FilterCommands(value);

                // The popup opens only for text that is not just whitespace. Whitespace still
                // passes through FilterCommands.
                IsPopupOpen = !string.IsNullOrWhiteSpace(searchText);
            }
        }

        /// <summary>
        /// Informs us when the page has  loaded
        /// </summary>
        public bool IconsFullyLoaded
        {
            get { return iconsFullyLoaded; }
            set
            {
                iconsFullyLoaded = value;
                OnPropertyChanged(nameof(IconsFullyLoaded));
            }
        }

        /// <summary>
        /// Show or collapse placeholder in search box
        /// </summary>
        public Visibility PlaceholderVisibility
        {
            get
            {
                if (!string.IsNullOrEmpty(SearchText))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Show the list of results when there are any, collapse it otherwise
        /// </summary>
        public Visibility NoFilteredItemsListBoxVisiblity
        {
            get
            {
                if (FilteredCommands.Count != 0)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Show or collapse text that in case of no search results contains text
        /// that no items were found
        /// </summary>
        public Visibility NoFilteredItemsTextBlockVisiblity
        {
            get
            {
                if (FilteredCommands.Count != 0)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Indicates whether the popup containing filtered commands is open.
        /// </summary>
        public bool IsPopupOpen
        {
            get
            {
                return isPopupOpen;
            }
            set
            {
                if (isPopupOpen != value)
                {
                    isPopupOpen = value;
                    OnPropertyChanged("IsPopupOpen");
                }
            }
        }
        /// <summary>
        /// Create collections for each individual environment for quick filtering
        /// </summary>
        private void CreateEnvironmentCollections()
        {
            Environments = new Dictionary<string, string>
            {
                ["AMxAssemblyEnvironment"] = "Assembly",
                ["AMxAssemblySketchEnvironment"] = "Assembly Sketch",
                ["AMxWeldmentEnvironment"] = "Weldment Assembly",
                ["AMxWeldmentFeatureEnvironment"] = "Weldment Feature",
                ["DLxDrawingCustomViewEnvironment"] = "Drawing Custom View",
                ["DLxDrawingEnvironment"] = "Drawing",
                ["DLxDrawingSketchEnvironment"] = "Drawing Sketch",
                ["FEA Environment Internal Name"] = "Analysis",
                ["FrameAnalysisEnvironment"] = "Frame Analysis",
                ["FWxMainFrameEnvironment"] = "Inventor",
                ["MBxSheetMetalEnvironment"] = "Sheet Metal",
                ["PMxPartEnvironment"] = "Part",
                ["PMxPartFlatPatternEditEnvironment"] = "Flat Pattern",
                ["PMxPartSketch3dEnvironment"] = "3D Sketch",
                ["PMxPartSketchEnvironment"] = "2D Sketch",
                ["PMxPartSolidEditEnvironment"] = "Explicit",
                ["PMxPartTSplineEnvironment"] = "Freeform"
            };

            EnvironmentCollectionsDictionary = new Dictionary<string, ObservableCollection<CmdItem>>();

            foreach (var env in Environments)
            {
                EnvironmentCollectionsDictionary[env.Key] = new ObservableCollection<CmdItem>();
            }
        }

        /// <summary>
        /// Manage caching logic for commands
        /// </summary>
        private void ManageCommandsCache()
        {
            // Check if file exists on defined path
            string filePath = GetFilePath();

            // The cache is built from Inventor only when the file is missing. After that it is
            // always loaded from the file, so commands added to Inventor later are not picked up
            // until the file is deleted.
            if (!System.IO.File.Exists(filePath))
            {
                // Ensure directory exists
                string directory = System.IO.Path.GetDirectoryName(filePath);
                System.IO.Directory.CreateDirectory(directory);

                // Gather commands from Inventor
                GatherCommands();

                // Save cache of commands
                SaveJSON(filePath);
            }
            else
            {
                // Load commands and their data from file
                LoadJSON(filePath);
            }
        }
        private string GetFilePath()
        {
            // Get filepath to cache
            return System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                "Valrizo",
                "T4ILabs",
                "CommandsCache.json");
        }

        /// <summary>
        /// Gather commands from Inventor
        /// </summary>
        private void GatherCommands()
        {
            ControlDefinitions controlDefinitions = inventor.CommandManager.ControlDefinitions;
            controlDefinitionsCount = controlDefinitions.Count;

            foreach (ControlDefinition definition in controlDefinitions) 
            {
                string cmdDefDisplayName = definition.DisplayName;
                if (!string.IsNullOrEmpty(cmdDefDisplayName)) 
                {
                    // Trim leading & from command names
                    cmdDefDisplayName = cmdDefDisplayName.TrimStart(new char[] { '&' });

                    string definitionInternalName = definition.InternalName;

                    string definitionDescription = definition.DescriptionText;
                    // Commands without a description get a fixed placeholder, so the description
                    // is never empty.
                    if (string.IsNullOrEmpty(definitionDescription)) 
                    { definitionDescription = "No description"; }

                    /* Check type of command */
                    bool builtIn = definition.BuiltIn;
                    if (builtIn)
                    {
                        builtInCmds++;
                    }
                    else
                    {
                        additionalCmds++;
                    }

                    // Manage CmdItem instance
                    CmdItem cmdItem = new CmdItem(
                        cmdDefDisplayName,
                        definitionInternalName,
                        definitionDescription,
                        builtIn
                    );

                    // Indexing by key means a repeated InternalName replaces the earlier item
                    // instead of throwing. The counters still count both.
                    CommandsDictionary[definitionInternalName] = cmdItem;


                    // An empty path means the command has no location in the user interface. It
                    // goes to CommandsWithoutEnvironment, and ProcessCommandEnvironments then
                    // returns straight away.
                    string commandPaths = userInterfaceManager.GetCommandPaths(definitionInternalName);
                    if (string.IsNullOrEmpty(commandPaths)) 
                    {
                        // If cmd does not have a path
                        cmdsWithoutLocations++;
                        CommandsWithoutEnvironment.Add(cmdItem);
                    } else 
                    {
                        cmdsWithLocations++;
                    }

                    totalCommands++;

                    ProcessCommandEnvironments(cmdItem, commandPaths);
                }
            }
        }

        /// <summary>
        /// Process environments for each command
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="locations"></param>
        private void ProcessCommandEnvironments(CmdItem cmd, string locations)
        {
            if (string.IsNullOrEmpty(locations)) return;

            // The command paths string holds comma-separated locations, and each one starts with
            // the environment display name before the first '>'. For example, "Part > Sketch >
            // Line" maps to the "Part" environment.
            string[] commaSeparatedLocations = locations.Split(',');
            foreach (string cmdLocation in commaSeparatedLocations)
            {
                string location = cmdLocation.Trim();

                string displayName = location.Split('>').FirstOrDefault()?.Trim();
                if (string.IsNullOrEmpty(displayName)) continue;

                // Get internal environment name from display name
                string internalName = Environments.FirstOrDefault(env => env.Value == displayName).Key;
                if (string.IsNullOrEmpty(internalName)) continue;

                // Get environment if it exists on cmd
                CmdEnvironmentInfo existingEnv = cmd.Environments.FirstOrDefault(env => env.EnvInternalName == internalName);
                // A command can appear several times in one environment. Only the first location
                // creates a CmdEnvironmentInfo and adds the command to that environment's
                // collection, so each collection holds a command at most once. Later locations are
                // appended to CmdLocation, separated by ", ".
                if(existingEnv != null)
                {
                    // If it exists add path to it
                    existingEnv.CmdLocation += ", " + location;
                }
                else 
                {
                    //If environment is not defined on cmd
                    cmd.Environments.Add(new CmdEnvironmentInfo() { EnvInternalName = internalName, CmdLocation = location, PinnedIndex = -1 });

                    // It means less error checking later, since we know it is for sure added to the Dict
                    EnvironmentCollectionsDictionary[internalName].Add(cmd);
                }

            }
        }

        /// <summary>
        /// Save commands to JSON file to be loaded when needed for faster performance
        /// </summary>
        /// <param name="filePath">File path to cache</param>
        public void SaveJSON(string filePath)
        {
            // Get values of the dictionary into a List
            List<CmdItem> commandsList = CommandsDictionary.Values.ToList();

            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            // Serialize List<CmdItem> into JSON
            string json = JsonConvert.SerializeObject(new { Commands = commandsList }, settings);
            System.IO.File.WriteAllText(filePath, json);
        }

        /// <summary>
        /// Load commands from JSON file, for faster performance
        /// </summary>
        /// <param name="filePath">File path to cache</param>
        private void LoadJSON(string filePath)
        {
            // Read JSON from file
            string jsonContent = System.IO.File.ReadAllText(filePath);

            // Deserialize JSON into a dictionary of commands
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            RootObject rootObject = JsonConvert.DeserializeObject<RootObject>(jsonContent, settings);

            // Convert List<CmdItem> back into Dictionary<string, CmdItem>
            CommandsDictionary = rootObject.Commands.ToDictionary(cmd => cmd.InternalName, cmd => cmd);

            // Updated EnvironmentCollections & CmdsWithoutEnv
            foreach (CmdItem cmd in rootObject.Commands)
            {
                if(cmd.Environments.Count == 0)
                {
                    CommandsWithoutEnvironment.Add(cmd);
                }
                else
                {
                    foreach (CmdEnvironmentInfo env in cmd.Environments)
                    {
                        // An environment name in the cache that is no longer in Environments is
                        // skipped silently. The command keeps that entry, but it is not listed in
                        // any collection.
                        if (EnvironmentCollectionsDictionary.TryGetValue(env.EnvInternalName, out ObservableCollection<CmdItem> collection))
                        {
                            collection.Add(cmd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when environment gets changed
        /// It clears command collection
        /// </summary>
        /// <param name="activeEnvironment"></param>
        private void UpdateCommands(Environment activeEnvironment)
        {
            // 1. Clear older observable collection
            CurrentlyAvailableCommands.Clear();

            // 2. Get new observable collection by active environment + update
            if (!EnvironmentCollectionsDictionary.TryGetValue(activeEnvironment.InternalName, out var envCollection))
            {
                // Both branches assign a new collection instance rather than refilling the old
                // one. The ActiveEnvironment setter raises property change afterwards so that
                // bindings pick up the replacement.
                CurrentlyAvailableCommands = config.UseCommandsWithoutEnvironment
                    ? new ObservableCollection<CmdItem>(CommandsWithoutEnvironment)
                    : new ObservableCollection<CmdItem>(Enumerable.Empty<CmdItem>());
            } else
            {
                CurrentlyAvailableCommands = config.UseCommandsWithoutEnvironment
                    ? new ObservableCollection<CmdItem>(envCollection.Concat(CommandsWithoutEnvironment))
                    : new ObservableCollection<CmdItem>(envCollection);
            }

            // 3. Get currently pinned commands for the active environment
            PinnedCommands.Clear();
            foreach (CmdItem cmd in CurrentlyAvailableCommands)
            {
                // Get CurrentEnvironment
                CmdEnvironmentInfo currentEnv = cmd.Environments.FirstOrDefault(env => env.EnvInternalName == activeEnvironment.InternalName);
                if (currentEnv != null)
                {
                    cmd.CurrentEnvironment = currentEnv;
                    if (currentEnv.PinnedIndex != -1)
                    {
                        // Add to pinned list
                        PinnedCommands.Add(cmd);
                        cmd.PinIcon = ConvertersProvider.ConvertBitmapToImageSource(Properties.Resources.cancel);

                        // Check if icon is loaded
                        // Load icon if it is not
                        if (cmd.CmdIcon == null)
                        {
                            LoadIcon(cmd);
                        }
                    }
                    else
                    {
                        cmd.PinIcon = ConvertersProvider.ConvertBitmapToImageSource(Properties.Resources.pin);
                    }
                }
            }

            // Orders pinned commands by pinned index in current environment
            PinnedCommands = new ObservableCollection<CmdItem>(
                PinnedCommands.OrderBy(cmd =>
                    cmd.Environments.FirstOrDefault(env => env.EnvInternalName == activeEnvironment.InternalName)?.PinnedIndex ?? int.MaxValue));
        }

        /// <summary>
        /// Filter commands in the observable collection by the entered text
        /// </summary>
        /// <param name="searchedText">Search text</param>
        public void FilterCommands(string searchedText)
        {
            // A null or empty search returns early and leaves the previous FilteredCommands in
            // place. It does not clear the list; the popup is hidden by the SearchText setter
            // instead.
            if (string.IsNullOrEmpty(searchedText)) return;

            // This reads the SearchText property rather than the parameter. The two are equal when
            // FilterCommands is called from the SearchText setter.
            string searchText = SearchText.ToLower();

            // Separate logic for search text is longer than 2 characters
            if (searchText.Length > 2)
            {
                var results = CurrentlyAvailableCommands
                    .Select(cmd =>
                    {
                        string displayNameLower = cmd.DisplayName.ToLower();
                        int score = 0;

                        // Exact match
                        if (displayNameLower == searchText)
                            score = 3;
                        // Display name starts with search text
                        else if (displayNameLower.StartsWith(searchText))
                            score = 2;
                        // Display name contains search text
                        else if (displayNameLower.Contains(searchText))
                            score = 1;

                        return new { Command = cmd, Score = score };
                    })
                    .Where(result => result.Score > 0) // Exclude commands with score 0
                    .OrderByDescending(result => result.Score) // Order by score in descending order
                    .Select(result => result.Command) // Select only the commands
                    .ToList(); // Materialize results into a list

                FilteredCommands = new ObservableCollection<CmdItem>(results);
            }
            // Separate logic for quick commands where search text is under 3 chars long
            else
            {
                FilteredCommands = new ObservableCollection<CmdItem>(
                    CurrentlyAvailableCommands
                        .Select(cmd => new { Command = cmd, Score = cmd.DisplayName.ToLower() == searchText ? 3 : (cmd.DisplayName.ToLower().StartsWith(searchText) ? 2 : 0) })
                        .Where(result => result.Score > 0) // Exclude commands with score 0
                        .OrderByDescending(result => result.Score) // Order by score in descending order
                        .Select(result => result.Command)
                        .ToList());
            }

            // Load commands only if it is enabled in user config
            if (config.DisplayIconsInDropdown)
            {

                // Only first 12 are visible in the dropdown, the rest we can always load, 
                //      when we have below 12 commands load all of them to save time
                if (FilteredCommands.Count > 12)
                {
                    LoadFirst12();
                }
                else
                {
                    LoadAll();
                }
            }

            // FilteredCommands was replaced, not changed in place, so the change notification here
            // is what refreshes the list and both visibility properties.
            OnPropertyChanged("FilteredCommands");
            OnPropertyChanged("NoFilteredItemsListBoxVisiblity");
            OnPropertyChanged("NoFilteredItemsTextBlockVisiblity");
        }

        private void LoadFirst12()
        {
            for (int i = 0; i < 12; i++)
            {
                if (FilteredCommands[i].CmdIcon == null)
                {
                    LoadIcon(FilteredCommands[i]);
                }
            }
        }

        private void LoadAll()
        {
            foreach (CmdItem cmd in FilteredCommands)
            {
                // Skip if it has icon
                if (cmd.CmdIcon != null) continue;

                // Get icon
                LoadIcon(cmd);
            }
        }

        /// <summary>
        /// This continues from index 12, after what LoadFirst12 covered. Items that already have an
        /// icon are skipped, so calling it more than once is harmless.
        /// </summary>
        public void LoadAdditionalIcons()
        {
            // Load commands only if it is enabled in user config
            if (!config.DisplayIconsInDropdown)
            {
                return;
            }

            for (int i = 12; i < FilteredCommands.Count; i++)
            {
                // Skip if it has icon
                if (FilteredCommands[i].CmdIcon != null) continue;

                // Get icon
                LoadIcon(FilteredCommands[i]);
            }
        }

        private void LoadIcon(CmdItem cmdItem)
        {
            ControlDefinition control = inventor.CommandManager.ControlDefinitions[cmdItem.InternalName];

            // No icon is set when the control no longer exists, so CmdIcon stays null and a later
            // call will try again.
            if (control == null)
            { return; }

            stdole.IPictureDisp standardIconIpicture = null;

            // Reading StandardIcon can throw for some controls. Any exception is swallowed and the
            // generic cmd1 icon is used instead, so every command that reaches this point ends up
            // with an icon.
            try
            {
                standardIconIpicture = control.StandardIcon;
            }
            catch
            {
                // Do nothing
            }

            if (standardIconIpicture != null)
            {
                using (var bitmap = ConvertersProvider.ConvertIPictureDispToBitmap(standardIconIpicture))
                {
                    cmdItem.CmdIcon = ConvertersProvider.ConvertBitmapToImageSource(bitmap);
                }
            }
            else
            {
                cmdItem.CmdIcon = ConvertersProvider.ConvertBitmapToImageSource(Properties.Resources.cmd1);
            }
        }

        /// <summary>
        /// Add command to pinned
        /// </summary>
        /// <param name="cmdItem"></param>
        public void AddToPinned(CmdItem cmdItem)
        {
            // The guard makes pinning idempotent. A command with no environments cannot be pinned,
            // because it has no CmdEnvironmentInfo to hold the index.
            if (!PinnedCommands.Contains(cmdItem))
            {
                if (cmdItem.Environments.Count == 0) { return; }
                // The check happens before the insert, so at most 28 commands can be pinned in one
                // environment.
                if (PinnedCommands.Count() > 27) { return; }

                // Check if icon is loaded
                // Load icon if it is not
                if (cmdItem.CmdIcon == null)
                {
                    LoadIcon(cmdItem);
                }

                // The new item is inserted first and then every item, including the new one, is
                // shifted up by one. The new item is then reset to 0. For example, indexes 0,1,2
                // become 1,2,3 and the new item takes 0.
                PinnedCommands.Insert(0, cmdItem);
                foreach (CmdItem command in PinnedCommands)
                {
                    command.CurrentEnvironment.PinnedIndex += 1;
                }

                cmdItem.CurrentEnvironment.PinnedIndex = 0;
                cmdItem.PinIcon = ConvertersProvider.ConvertBitmapToImageSource(Properties.Resources.cancel);

                OnPropertyChanged("PinnedCommands");
            }
        }

        /// <summary>
        /// Remove command from pinned
        /// </summary>
        /// <param name="cmdItem"></param>
        public void RemoveFromPinned(CmdItem cmdItem)
        {
            if (PinnedCommands.Contains(cmdItem))
            {
                PinnedCommands.Remove(cmdItem);
                foreach (CmdItem command in PinnedCommands)
                {
                    // Only items after the removed one are shifted down, which keeps the indexes
                    // contiguous from 0. For example, removing index 1 from 0,1,2,3 leaves 0,1,2.
                    if (cmdItem.CurrentEnvironment.PinnedIndex < command.CurrentEnvironment.PinnedIndex)
                    {
                        command.CurrentEnvironment.PinnedIndex -= 1;
                    }
                }
                // The removed command goes back to -1, the "not pinned" value that
                // HandlePinnedCmdAction checks.
                cmdItem.CurrentEnvironment.PinnedIndex = -1;
                cmdItem.PinIcon = ConvertersProvider.ConvertBitmapToImageSource(Properties.Resources.pin);

                OnPropertyChanged("PinnedCommands");
            }
        }

        /// <summary>
        /// Class for better deserialization of data
        /// </summary>
        private class RootObject
        {
            public List<CmdItem> Commands { get; set; }
        }
    }

    /// <summary>
    /// Static helper class for converting System.Drawing.Bitmaps to System.Windows.ImageSources
    /// </summary>
    public static class ConvertersProvider
    {
        public static ImageSource ConvertBitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                // Save Bitmap to MemoryStream
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);

                // Reset the position of MemoryStream to the beginning
                memory.Position = 0;

                // Create BitmapImage
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad decodes the image during EndInit, which allows the MemoryStream to be
                // disposed when the using block ends.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                // Freeze the BitmapImage to make it thread-safe
                bitmapImage.Freeze();

                return bitmapImage;
            }
        }

        /// <summary>
        /// Converts an IPictureDisp object to a Bitmap
        /// </summary>
        /// <param name="picture"></param>
        /// <returns></returns>
        public static Bitmap ConvertIPictureDispToBitmap(stdole.IPictureDisp picture)
        {
            // The Handle of the IPictureDisp is a bitmap handle for a bitmap picture (type 1), else an icon handle.
            if (picture.Type == 1)
            {
                return System.Drawing.Image.FromHbitmap(new IntPtr(picture.Handle));
            }

            return System.Drawing.Icon.FromHandle(new IntPtr(picture.Handle)).ToBitmap();
        }
    }
}
