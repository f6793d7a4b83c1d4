// Host example: stands in for the CAD host program. It loads the add-in as the host does and runs
// typed commands against the in-memory host model (stubs/Inventor); it does the host's part and no more.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Inventor;
using Valrizo.T4I.Labs;
using Valrizo.T4I.Types.Impl;
using Valrizo.T4I.Types.Interfaces;
using Application = Inventor.Application;

namespace T4IHost
{
    public class HostShell : IModuleServer
    {
        private const string DesignTracking = "{32853F0F-3444-11D1-9E93-0060B03C1CA6}";
        private const string SyncCommand = "Valrizo.T4I.AutoProperties.Commands.SyncPropertiesModelToDrawingCmd";

        private readonly TextWriter output;
        private readonly bool module;
        private StandaloneAddInServer addInServer;
        private T4ILabsExtension extension;
        private T4IRibbonUi ribbonUi;
        private Document lastModel;

        public HostShell(Application application, bool module, TextWriter output)
        {
            ThisApplication = application;
            this.module = module;
            this.output = output;
            RegisterHostCommands();
        }

        public Application ThisApplication { get; }

        public T4ILabsExtension Extension => extension;

        /// <summary>Loads the add-in as the host does, or with module as the extension host does.</summary>
        public void Load()
        {
            if (module)
            {
                extension = new T4ILabsExtension();
                extension.Activate(this);
                ribbonUi = new T4IRibbonUi(ThisApplication, T4ILabsExtension.ClientId, "Be.Smart T4I", "Be.Smart T4I",
                    "T4I Extensions", "T4I Extensions");
                extension.CreateRibbonUi(ribbonUi);
            }
            else
            {
                addInServer = new StandaloneAddInServer();
                // Passes true for firstTime on every load, so the add-in is always told it is
                // being loaded for the first time, while Inventor passes true only on the add-in's
                // first load.
                addInServer.Activate(new ApplicationAddInSite(ThisApplication), true);
            }

            PrintRibbons();
        }

        public void Unload()
        {
            if (module)
            {
                extension.Deactivate();
                ribbonUi.Dispose();
            }
            else
            {
                addInServer.Deactivate();
            }

            output.WriteLine("Add-in unloaded");
        }

        /// <summary>Runs one typed command; returns false for quit.</summary>
        public bool Run(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }

            var rest = line.Trim().Substring(words[0].Length).Trim();
            try
            {
                switch (words[0])
                {
                    case "new":
                        New(words[1], words[2]);
                        break;
                    case "add":
                        Add(words);
                        break;
                    case "view":
                        var drawing = (DrawingDocument)ThisApplication.ActiveDocument;
                        drawing.Sheets[0].DrawingViews.AddBaseView(lastModel);
                        break;
                    case "sketch":
                        var definition = Definition(ThisApplication.ActiveDocument);
                        definition.Sketches.Add(definition.WorkPlanes[3]).Edit();
                        break;
                    case "save":
                        ThisApplication.ActiveDocument.Save(words.Length > 1 ? rest : null);
                        break;
                    case "activate":
                        ThisApplication.Documents.First(d => d.DisplayName == rest).Activate();
                        break;
                    case "shortcut":
                        ControlDefinition(words[1]).OverrideShortcut = words[2];
                        break;
                    case "click":
                        ControlDefinition(rest).Execute();
                        break;
                    case "show":
                        Show(ThisApplication.ActiveDocument);
                        break;
                    case "settings":
                        ShowSettings();
                        break;
                    case "license":
                        extension.ExtensionLicenseInfo.ShowLicenseUi();
                        break;
                    case "quit":
                        return false;
                    default:
                        output.WriteLine($"Unknown command: {words[0]}");
                        break;
                }
            }
            catch (Exception ex) when (ex is IndexOutOfRangeException || ex is InvalidOperationException ||
                                       ex is InvalidCastException || ex is NullReferenceException ||
                                       ex is ArgumentException)
            {
                output.WriteLine($"Cannot run '{line.Trim()}': {ex.Message}");
            }

            return true;
        }

        private void New(string kind, string name)
        {
            var type = kind switch
            {
                "assembly" => DocumentTypeEnum.kAssemblyDocumentObject,
                "part" => DocumentTypeEnum.kPartDocumentObject,
                "drawing" => DocumentTypeEnum.kDrawingDocumentObject,
                _ => throw new ArgumentException($"Unknown document kind '{kind}'")
            };
            var document = ThisApplication.Documents.Add(type, name);
            if (type != DocumentTypeEnum.kDrawingDocumentObject)
            {
                lastModel = document;
            }
        }

        /// <summary>add PART [partnumber=..] [material=..] [mass=..] [volume=..]</summary>
        private void Add(string[] words)
        {
            var assembly = (AssemblyDocument)ThisApplication.ActiveDocument;
            var part = ThisApplication.Documents.OfType<PartDocument>().FirstOrDefault(d => d.DisplayName == words[1])
                       ?? (PartDocument)ThisApplication.Documents.Add(DocumentTypeEnum.kPartDocumentObject, words[1], false);
            foreach (var option in words.Skip(2).Select(w => w.Split(new[] { '=' }, 2)))
            {
                switch (option[0])
                {
                    case "partnumber":
                        part.PropertySets[DesignTracking]["Part Number"].Value = option[1];
                        break;
                    case "material":
                        part.ActiveMaterial = new Material { Name = option[1] };
                        break;
                    case "mass":
                        part.ComponentDefinition.MassProperties.Mass = double.Parse(option[1], System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case "volume":
                        part.ComponentDefinition.MassProperties.Volume = double.Parse(option[1], System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    default:
                        throw new ArgumentException($"Unknown option '{option[0]}'");
                }
            }

            assembly.ComponentDefinition.Occurrences.Add(part);
        }

        private static ComponentDefinition Definition(Document document) => document switch
        {
            PartDocument part => part.ComponentDefinition,
            AssemblyDocument assembly => assembly.ComponentDefinition,
            _ => throw new InvalidOperationException("No part or assembly is active")
        };

        /// <summary>By display name (without a leading '&amp;') or internal name.</summary>
        private ControlDefinition ControlDefinition(string name) =>
            ThisApplication.CommandManager.ControlDefinitions.Cast<ControlDefinition>()
                .FirstOrDefault(d => d.InternalName == name || d.DisplayName.TrimStart('&') == name)
            ?? throw new ArgumentException($"No command '{name}'");

        /// <summary>A few of the host's own commands on its ribbons, and the other add-in's sync command.</summary>
        private void RegisterHostCommands()
        {
            var definitions = ThisApplication.CommandManager.ControlDefinitions;
            var ribbons = ThisApplication.UserInterfaceManager.Ribbons;
            var workFeatures = ribbons["Part"].RibbonTabs["id_TabModel"].RibbonPanels["id_PanelA_ModelWorkFeatures"];
            workFeatures.CommandControls.AddButton(definitions.AddButtonDefinition("Work &Point", "PartWorkPointCmd",
                CommandTypesEnum.kShapeEditCmdType, null, "Creates a work point", "Work Point", null, null));
            var sketchTab = ribbons["Part"].RibbonTabs.Add("Sketch", "id_TabSketch", null);
            sketchTab.RibbonPanels.Add("Create", "id_PanelP_2DSketchDraw", null).CommandControls.AddButton(
                definitions.AddButtonDefinition("&Line", "SketchLineCmd", CommandTypesEnum.kShapeEditCmdType, null,
                    "", "Line", null, null));
            var assembleTab = ribbons["Assembly"].RibbonTabs.Add("Assemble", "id_TabAssemble", null);
            assembleTab.RibbonPanels.Add("Component", "id_PanelA_AssembleComponent", null).CommandControls.AddButton(
                definitions.AddButtonDefinition("Place", "AssemblyPlaceComponentCmd", CommandTypesEnum.kShapeEditCmdType,
                    null, "Places a component", "Place", null, null));

            var sync = definitions.AddButtonDefinition("Sync properties", SyncCommand, CommandTypesEnum.kFilePropertyEditCmdType,
                null, "Copies the model's properties into the drawing", "Sync properties", null, null);
            sync.OnExecute += context => SyncPropertiesModelToDrawing();
        }

        /// <summary>The other add-in's command: the Design Tracking properties of the model in the first view go into the drawing.</summary>
        private void SyncPropertiesModelToDrawing()
        {
            var drawing = (DrawingDocument)ThisApplication.ActiveDocument;
            var model = drawing.Sheets.SelectMany(s => s.DrawingViews).First().ReferencedDocument;
            foreach (var property in model.PropertySets[DesignTracking])
            {
                drawing.PropertySets[DesignTracking][property.Name].Value = property.Value;
            }

            output.WriteLine($"Synced properties of {model.DisplayName} into {drawing.DisplayName}");
        }

        private void ShowSettings()
        {
            var control = (Control)extension.ConfigCtrl;
            using (var dialog = new Form { Text = extension.DisplayName, Name = "SettingsDialog" })
            {
                var ok = new Button { Name = "btnOk", Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                dialog.ClientSize = new System.Drawing.Size(control.Width, control.Height + ok.Height);
                control.Dock = DockStyle.Fill;
                dialog.Controls.Add(control);
                dialog.Controls.Add(ok);
                dialog.AcceptButton = ok;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    extension.ConfigCtrl.SetValuesFromControlsToConfigItems();
                    extension.Config.Save();
                }

                dialog.Controls.Remove(control);
            }
        }

        private void PrintRibbons()
        {
            foreach (var ribbonName in new[] { "ZeroDoc", "Part", "Assembly", "Drawing" })
            {
                foreach (RibbonTab tab in ThisApplication.UserInterfaceManager.Ribbons[ribbonName].RibbonTabs)
                {
                    foreach (RibbonPanel panel in tab.RibbonPanels)
                    {
                        var buttons = panel.CommandControls.Cast<CommandControl>()
                            .Select(c => c.ControlDefinition?.DisplayName ?? "|");
                        output.WriteLine($"{ribbonName} > {tab.DisplayName} > {panel.DisplayName}: {string.Join(", ", buttons)}");
                    }
                }
            }
        }

        private void Show(Document document)
        {
            if (document == null)
            {
                output.WriteLine("No document");
                return;
            }

            output.WriteLine($"{document.DisplayName} ({document.DocumentType}) {document.FullFileName}");
            var editing = ThisApplication.ActiveEditObject;
            output.WriteLine($"  Editing: {(editing as PlanarSketch)?.Name ?? (editing as Document)?.DisplayName}");
            foreach (var property in document.PropertySets[DesignTracking])
            {
                output.WriteLine($"  {property.Name}: {property.Value}");
            }

            if (document is PartDocument part)
            {
                output.WriteLine($"  Material: {part.ActiveMaterial.Name}");
            }

            if (document is AssemblyDocument assembly)
            {
                foreach (ComponentOccurrence occurrence in assembly.ComponentDefinition.Occurrences)
                {
                    var appearance = occurrence.Appearance == null
                        ? "part appearance"
                        : $"{occurrence.Appearance.Name} {((ColorAssetValue)occurrence.Appearance["generic_diffuse"]).Value}";
                    output.WriteLine($"  Occurrence {occurrence.Name}: appearance {appearance}");
                }

                foreach (var highlightSet in assembly.HighlightSets)
                {
                    var names = highlightSet.Items.OfType<ComponentOccurrence>().Select(o => o.Name);
                    output.WriteLine($"  Highlight set {highlightSet.Color}: {string.Join(", ", names)}");
                }
            }

            if (document is PartDocument || document is AssemblyDocument)
            {
                var units = document.UnitsOfMeasure;
                foreach (var workPoint in Definition(document).WorkPoints)
                {
                    var point = workPoint.Point;
                    var mates = workPoint.Dependents.OfType<MateConstraint>()
                        .Select(m => $"{(m.EntityOne as WorkPlane)?.Name} offset {m.Offset.Expression}");
                    output.WriteLine($"  {workPoint.Name}: ({units.GetStringFromValue(point.X)}, {units.GetStringFromValue(point.Y)}, " +
                                     $"{units.GetStringFromValue(point.Z)}){(workPoint.Grounded ? " grounded" : "")}" +
                                     $"{string.Concat(mates.Select(m => $"; mate {m}"))}");
                }
            }
        }
    }
}
