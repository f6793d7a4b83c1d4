// Stand-in for the CAD host's document model (namespace Inventor), written from the add-in's calls:
// documents, property sets, component definitions, occurrences, work features, constraints,
// appearance assets, highlight sets, units and drawings, all in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Inventor
{
    public class Documents : IEnumerable<Document>
    {
        private readonly Application application;
        private readonly List<Document> documents = new List<Document>();

        internal Documents(Application application)
        {
            this.application = application;
        }

        /// <summary>Makes a new document, raises OnNewDocument around it and, when visible, activates it.</summary>
        public Document Add(DocumentTypeEnum documentType, string name, bool createVisible = true)
        {
            // The second argument is taken as the document's name here, unlike Inventor's
            // Documents.Add, which takes a template file name in that place.
            _Document document = documentType switch
            {
                DocumentTypeEnum.kPartDocumentObject => new PartDocument(application, name),
                DocumentTypeEnum.kAssemblyDocumentObject => new AssemblyDocument(application, name),
                DocumentTypeEnum.kDrawingDocumentObject => new DrawingDocument(application, name),
                _ => throw new ArgumentException("Unknown document type", nameof(documentType))
            };
            application.ApplicationEvents.RaiseNewDocument(document, EventTimingEnum.kBefore);
            documents.Add(document);
            application.ApplicationEvents.RaiseNewDocument(document, EventTimingEnum.kAfter);
            if (createVisible)
            {
                document.Activate();
            }

            return document;
        }

        public IEnumerator<Document> GetEnumerator() => documents.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Document
    {
        private readonly string extension;

        internal Document(Application application, DocumentTypeEnum documentType, string name, string extension)
        {
            Application = application;
            DocumentType = documentType;
            DisplayName = name;
            this.extension = extension;
            UnitsOfMeasure = new UnitsOfMeasure();
            DocumentEvents = new DocumentEvents(application);
            PropertySets = new PropertySets(name);
        }

        public Application Application { get; }
        public DocumentTypeEnum DocumentType { get; }
        public string DisplayName { get; }
        public string FullFileName => File.FullFileName;
        public DocumentFile File { get; } = new DocumentFile();
        public UnitsOfMeasure UnitsOfMeasure { get; }
        public DocumentEvents DocumentEvents { get; }
        public PropertySets PropertySets { get; }

        public void Activate() => Application.Activate(this);

        /// <summary>
        /// Empty in this stub, so nothing is recomputed, unlike Inventor, where Update rebuilds the
        /// document after changes.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// Saves under the folder given, or where it was saved before (the working folder the first
        /// time). The host leaves sketch editing when a document is saved.
        /// </summary>
        public void Save(string folder = null)
        {
            // Inventor's Save takes no folder, and a new location is given with SaveAs. Here a
            // folder, or a first save, builds the path from the display name and the type's
            // extension.
            if (folder != null || string.IsNullOrEmpty(File.FullFileName))
            {
                File.FullFileName = System.IO.Path.Combine(
                    folder ?? System.IO.Directory.GetCurrentDirectory(), DisplayName + extension);
            }

            var document = (_Document)this;
            Application.ApplicationEvents.RaiseSaveDocument(document, EventTimingEnum.kBefore);
            if (Application.ActiveEditObject is PlanarSketch sketch && sketch.Parent.Document == this)
            {
                Application.SetEditObject(this);
            }

            File.FileSaveCounter++;
            Application.ApplicationEvents.RaiseSaveDocument(document, EventTimingEnum.kAfter);
        }

        /// <summary>Raises the document's and the application's change events around a change.</summary>
        internal void Change(CommandTypesEnum reason, Action change)
        {
            var document = (_Document)this;
            DocumentEvents.RaiseChange(reason, EventTimingEnum.kBefore);
            Application.ApplicationEvents.RaiseDocumentChange(document, EventTimingEnum.kBefore, reason);
            change();
            DocumentEvents.RaiseChange(reason, EventTimingEnum.kAfter);
            Application.ApplicationEvents.RaiseDocumentChange(document, EventTimingEnum.kAfter, reason);
        }
    }

    public class _Document : Document
    {
        internal _Document(Application application, DocumentTypeEnum documentType, string name, string extension)
            : base(application, documentType, name, extension)
        {
        }
    }

    public class DocumentFile
    {
        public string FullFileName { get; internal set; } = "";
        public int FileSaveCounter { get; internal set; }
    }

    public class PartDocument : _Document
    {
        internal PartDocument(Application application, string name)
            : base(application, DocumentTypeEnum.kPartDocumentObject, name, ".ipt")
        {
            ComponentDefinition = new PartComponentDefinition(this);
        }

        public PartComponentDefinition ComponentDefinition { get; }
        public Material ActiveMaterial { get; set; } = new Material { Name = "Generic" };
    }

    public class AssemblyDocument : _Document
    {
        private readonly List<HighlightSet> highlightSets = new List<HighlightSet>();

        internal AssemblyDocument(Application application, string name)
            : base(application, DocumentTypeEnum.kAssemblyDocumentObject, name, ".iam")
        {
            ComponentDefinition = new AssemblyComponentDefinition(this);
            Assets = new Assets(this);
            Assets.Add(new Asset(this, "Default", new Color { Red = 128, Green = 128, Blue = 128 }));
        }

        public AssemblyComponentDefinition ComponentDefinition { get; }

        /// <summary>All assets of the document; here only appearances exist.</summary>
        public Assets Assets { get; }
        public Assets AppearanceAssets => Assets;

        /// <summary>Enumerates a copy, so sets can be deleted while enumerating.</summary>
        public IEnumerable<HighlightSet> HighlightSets => highlightSets.ToList();

        public HighlightSet CreateHighlightSet()
        {
            var highlightSet = new HighlightSet(highlightSets);
            highlightSets.Add(highlightSet);
            return highlightSet;
        }
    }

    public class DrawingDocument : _Document
    {
        internal DrawingDocument(Application application, string name)
            : base(application, DocumentTypeEnum.kDrawingDocumentObject, name, ".idw")
        {
            Sheets = new List<Sheet> { new Sheet(this) };
        }

        public List<Sheet> Sheets { get; }
    }

    public class Sheet
    {
        internal Sheet(DrawingDocument parent)
        {
            Parent = parent;
            DrawingViews = new DrawingViews(this);
        }

        public DrawingDocument Parent { get; }
        public DrawingViews DrawingViews { get; }
    }

    public class DrawingViews : IEnumerable<DrawingView>
    {
        private readonly Sheet sheet;
        private readonly List<DrawingView> views = new List<DrawingView>();

        internal DrawingViews(Sheet sheet)
        {
            this.sheet = sheet;
        }

        public int Count => views.Count;

        /// <summary>
        /// Takes only the model here, and the view holds no geometry, while Inventor's AddBaseView
        /// also takes a position, a scale, an orientation and a style.
        /// </summary>
        public DrawingView AddBaseView(Document model)
        {
            var view = new DrawingView { Parent = sheet, ReferencedDocument = model };
            sheet.Parent.Change(CommandTypesEnum.kShapeEditCmdType, () => views.Add(view));
            return view;
        }

        public IEnumerator<DrawingView> GetEnumerator() => views.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DrawingView
    {
        public Sheet Parent { get; internal set; }
        public Document ReferencedDocument { get; internal set; }
    }

    public class Material
    {
        public string Name { get; set; }
    }

    public class PropertySets : IEnumerable<PropertySet>
    {
        private readonly List<PropertySet> sets;

        /// <summary>The four standard sets; "Part Number" starts as the document name.</summary>
        internal PropertySets(string documentName)
        {
            sets = new List<PropertySet>
            {
                new PropertySet("{F29F85E0-4FF9-1068-AB91-08002B27B3D9}", "Summary Information", "Title", "Author"),
                new PropertySet("{D5CDD502-2E9C-101B-9397-08002B2CF9AE}", "Document Summary Information", "Company"),
                new PropertySet("{32853F0F-3444-11D1-9E93-0060B03C1CA6}", "Design Tracking Properties",
                    "Part Number", "Description", "Designer", "Project"),
                new PropertySet("{D5CDD505-2E9C-101B-9397-08002B2CF9AE}", "User Defined Properties")
            };
            sets[2]["Part Number"].Value = documentName;
        }

        /// <summary>By internal or display name; an unknown name throws.</summary>
        public PropertySet this[string name] =>
            sets.FirstOrDefault(s => s.InternalName == name || s.Name == name)
            ?? throw new ArgumentException($"No property set '{name}'");

        public IEnumerator<PropertySet> GetEnumerator() => sets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PropertySet : IEnumerable<Property>
    {
        private readonly List<Property> properties;

        internal PropertySet(string internalName, string name, params string[] propertyNames)
        {
            InternalName = internalName;
            Name = name;
            properties = propertyNames.Select(p => new Property { Name = p }).ToList();
        }

        public string InternalName { get; }
        public string Name { get; }

        /// <summary>An unknown name throws.</summary>
        public Property this[string name] =>
            properties.FirstOrDefault(p => p.Name == name) ?? throw new ArgumentException($"No property '{name}'");

        public Property Add(object value, string name)
        {
            var property = new Property { Name = name, Value = value };
            properties.Add(property);
            return property;
        }

        public IEnumerator<Property> GetEnumerator() => properties.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Property
    {
        public string Name { get; internal set; }
        public object Value { get; set; } = "";
    }

    public class ComponentDefinition
    {
        internal ComponentDefinition(Document document)
        {
            Document = document;
            WorkPlanes = new WorkPlanes(this);
            WorkPoints = new WorkPoints(this);
            Sketches = new PlanarSketches(this);
        }

        public Document Document { get; }
        public WorkPlanes WorkPlanes { get; }
        public WorkPoints WorkPoints { get; }
        public PlanarSketches Sketches { get; }
    }

    public class PartComponentDefinition : ComponentDefinition
    {
        internal PartComponentDefinition(PartDocument document) : base(document)
        {
        }

        /// <summary>
        /// Plain stored values here, zero until set, unlike Inventor, which computes a part's mass
        /// properties from its geometry and material.
        /// </summary>
        public MassProperties MassProperties { get; } = new MassProperties();
    }

    public class AssemblyComponentDefinition : ComponentDefinition
    {
        internal AssemblyComponentDefinition(AssemblyDocument document) : base(document)
        {
            Occurrences = new ComponentOccurrences(this);
            Constraints = new AssemblyConstraints(this);
        }

        public ComponentOccurrences Occurrences { get; }
        public AssemblyConstraints Constraints { get; }

        /// <summary>The sums over the occurrences.</summary>
        public MassProperties MassProperties => new MassProperties
        {
            Mass = Occurrences.Sum(o => MassOf(o.Definition).Mass),
            Volume = Occurrences.Sum(o => MassOf(o.Definition).Volume)
        };

        private static MassProperties MassOf(ComponentDefinition definition) => definition switch
        {
            PartComponentDefinition part => part.MassProperties,
            AssemblyComponentDefinition assembly => assembly.MassProperties,
            _ => new MassProperties()
        };
    }

    /// <summary>Mass in kg, volume in cm3.</summary>
    public class MassProperties
    {
        public double Mass { get; set; }
        public double Volume { get; set; }
    }

    public class ComponentOccurrences : IEnumerable<ComponentOccurrence>
    {
        private readonly AssemblyComponentDefinition parent;
        private readonly List<ComponentOccurrence> occurrences = new List<ComponentOccurrence>();

        internal ComponentOccurrences(AssemblyComponentDefinition parent)
        {
            this.parent = parent;
        }

        /// <summary>Places the model as a new occurrence, named "NAME:n".</summary>
        public ComponentOccurrence Add(Document model)
        {
            // This Add takes the document and no position, unlike Inventor's Occurrences.Add,
            // which takes a file name and a placement matrix.
            var definition = model switch
            {
                PartDocument part => (ComponentDefinition)part.ComponentDefinition,
                AssemblyDocument assembly => assembly.ComponentDefinition,
                _ => throw new ArgumentException("Only parts and assemblies can be placed", nameof(model))
            };
            var number = occurrences.Count(o => o.DefinitionOrNull?.Document == model) + 1;
            var occurrence = new ComponentOccurrence(parent, definition, $"{model.DisplayName}:{number}");
            parent.Document.Change(CommandTypesEnum.kShapeEditCmdType, () => occurrences.Add(occurrence));
            return occurrence;
        }

        /// <summary>The part occurrences at every depth.</summary>
        public IEnumerable<ComponentOccurrence> AllLeafOccurrences => get_AllLeafOccurrences();

        public IEnumerable<ComponentOccurrence> get_AllLeafOccurrences(object filter = null) =>
            occurrences.SelectMany(o => o.DefinitionOrNull is AssemblyComponentDefinition sub
                ? sub.Occurrences.get_AllLeafOccurrences(filter)
                : new[] { o });

        public IEnumerator<ComponentOccurrence> GetEnumerator() => occurrences.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ComponentOccurrence
    {
        private readonly ComponentDefinition definition;
        private Asset appearance;

        internal ComponentOccurrence(AssemblyComponentDefinition parent, ComponentDefinition definition, string name)
        {
            Parent = parent;
            this.definition = definition;
            Name = name;
        }

        public string Name { get; }
        public AssemblyComponentDefinition Parent { get; }
        public AssemblyComponentDefinition ContextDefinition => Parent;
        public object Application => Parent.Document.Application;

        /// <summary>A suppressed occurrence's definition can't be read: reading it throws.</summary>
        public bool Suppressed { get; set; }

        public ComponentDefinition Definition =>
            Suppressed ? throw new InvalidOperationException($"{Name} is suppressed") : definition;

        internal ComponentDefinition DefinitionOrNull => Suppressed ? null : definition;

        /// <summary>The override asset; null when the occurrence shows its part's own appearance.</summary>
        public Asset Appearance
        {
            get => appearance;
            set
            {
                if (value.Document != Parent.Document)
                {
                    throw new ArgumentException("The asset is not in the assembly");
                }

                Parent.Document.Change(CommandTypesEnum.kNonShapeEditCmdType, () => appearance = value);
            }
        }

        public AppearanceSourceTypeEnum AppearanceSourceType
        {
            // Write-only here, and only the clear-all value acts: any other value is ignored.
            // Inventor's property can also be read and accepts other appearance sources.
            set
            {
                if (value == AppearanceSourceTypeEnum.kClearAllAppearancesSourceType)
                {
                    Parent.Document.Change(CommandTypesEnum.kNonShapeEditCmdType, () => appearance = null);
                }
            }
        }
    }

    public class Assets : IEnumerable<Asset>
    {
        private readonly Document document;
        private readonly List<Asset> assets = new List<Asset>();

        internal Assets(Document document)
        {
            this.document = document;
        }

        /// <summary>1-based.</summary>
        public Asset this[int index] => assets[index - 1];

        /// <summary>An unknown name throws.</summary>
        public Asset this[string name] =>
            assets.FirstOrDefault(a => a.Name == name) ?? throw new ArgumentException($"No asset '{name}'");

        internal void Add(Asset asset) => assets.Add(asset);

        internal void Remove(Asset asset) => assets.Remove(asset);

        /// <summary>Enumerates a copy, so assets can be deleted while enumerating.</summary>
        public IEnumerator<Asset> GetEnumerator() => assets.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Asset
    {
        private readonly ColorAssetValue diffuse;

        internal Asset(AssemblyDocument document, string name, Color color)
        {
            Document = document;
            Name = name;
            diffuse = new ColorAssetValue { Value = color };
        }

        public AssemblyDocument Document { get; }
        public string Name { get; }

        /// <summary>Only the generic diffuse colour exists here; another name throws.</summary>
        public AssetValue this[string name] =>
            name == "generic_diffuse" ? diffuse : throw new ArgumentException($"No asset value '{name}'");

        /// <summary>The document's own "Default" appearance always counts as used, so it is never deleted.</summary>
        public bool IsUsed => Name == "Default" || Document.ComponentDefinition.Occurrences
            .Concat(Document.ComponentDefinition.Occurrences.AllLeafOccurrences)
            .Any(o => o.Appearance == this);

        public Asset Duplicate(string name) => CopyTo(Document, name);

        /// <summary>
        /// The replaceExisting argument is ignored, so a new asset of the same name is always added
        /// beside any existing one, unlike Inventor, which uses that argument to decide whether to
        /// replace it.
        /// </summary>
        public Asset CopyTo(AssemblyDocument document, object replaceExisting) =>
            CopyTo(document, Name);

        private Asset CopyTo(AssemblyDocument document, string name)
        {
            var copy = new Asset(document, name, new Color
            {
                Red = diffuse.Value.Red, Green = diffuse.Value.Green, Blue = diffuse.Value.Blue,
                Opacity = diffuse.Value.Opacity
            });
            document.Assets.Add(copy);
            return copy;
        }

        public void Delete()
        {
            if (IsUsed)
            {
                throw new InvalidOperationException($"Asset '{Name}' is in use");
            }

            Document.Assets.Remove(this);
        }
    }

    public class AssetValue
    {
    }

    public class ColorAssetValue : AssetValue
    {
        public Color Value { get; set; }
    }

    public class HighlightSet
    {
        private readonly List<HighlightSet> owner;
        private readonly List<object> items = new List<object>();

        internal HighlightSet(List<HighlightSet> owner)
        {
            this.owner = owner;
        }

        public Color Color { get; set; }
        public IEnumerable<object> Items => items;

        public void AddMultipleItems(ObjectCollection collection) => items.AddRange(collection.Cast<object>());

        public void Clear() => items.Clear();

        public void Delete() => owner.Remove(this);
    }

    public class WorkPlanes : IEnumerable<WorkPlane>
    {
        private readonly List<WorkPlane> planes;

        /// <summary>The three origin planes, normal to X, Y and Z.</summary>
        internal WorkPlanes(ComponentDefinition parent)
        {
            planes = new[] { "YZ Plane", "XZ Plane", "XY Plane" }
                .Select(name => new WorkPlane { Name = name, Parent = parent }).ToList();
        }

        /// <summary>1-based.</summary>
        public WorkPlane this[int index] => planes[index - 1];

        public IEnumerator<WorkPlane> GetEnumerator() => planes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class WorkPlane
    {
        public string Name { get; internal set; }
        public ComponentDefinition Parent { get; internal set; }
    }

    public class WorkPoints : IEnumerable<WorkPoint>
    {
        private readonly ComponentDefinition parent;
        private readonly List<WorkPoint> points = new List<WorkPoint>();

        internal WorkPoints(ComponentDefinition parent)
        {
            this.parent = parent;
        }

        public WorkPoint AddFixed(Point point)
        {
            var workPoint = new WorkPoint(parent, $"Work Point{points.Count + 1}");
            parent.Document.Change(CommandTypesEnum.kShapeEditCmdType, () =>
            {
                workPoint.Point = new Point { X = point.X, Y = point.Y, Z = point.Z };
                points.Add(workPoint);
            });
            return workPoint;
        }

        public IEnumerator<WorkPoint> GetEnumerator() => points.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class WorkPoint
    {
        internal WorkPoint(ComponentDefinition parent, string name)
        {
            Parent = parent;
            Name = name;
        }

        public string Name { get; }
        public ComponentDefinition Parent { get; }
        public bool Grounded { get; set; }

        /// <summary>A copy of the position, in database units (cm).</summary>
        public Point Point
        {
            get => new Point { X = position.X, Y = position.Y, Z = position.Z };
            internal set => position = value;
        }

        /// <summary>The constraints that use this point.</summary>
        public List<object> Dependents { get; } = new List<object>();

        private Point position;

        public void SetFixed(Point point) =>
            Parent.Document.Change(CommandTypesEnum.kShapeEditCmdType,
                () => position = new Point { X = point.X, Y = point.Y, Z = point.Z });
    }

    public class AssemblyConstraints : IEnumerable<MateConstraint>
    {
        private readonly List<MateConstraint> constraints = new List<MateConstraint>();

        internal AssemblyConstraints(AssemblyComponentDefinition parent)
        {
            Parent = parent;
        }

        public AssemblyComponentDefinition Parent { get; }

        /// <summary>The offset is in database units; its expression reads in the document's units.</summary>
        public MateConstraint AddMateConstraint(object entityOne, object entityTwo, double offset,
            InferredTypeEnum entityOneInferredType, InferredTypeEnum entityTwoInferredType)
        {
            // The offset is a number only and the inferred types are not used, unlike Inventor,
            // which also accepts the offset as an expression string and uses the inferred types to
            // pick geometry from the entities.
            var units = Parent.Document.UnitsOfMeasure;
            var constraint = new MateConstraint
            {
                EntityOne = entityOne,
                EntityTwo = entityTwo,
                Offset = new Parameter { Units = units, Value = offset }
            };
            Parent.Document.Change(CommandTypesEnum.kShapeEditCmdType, () =>
            {
                constraints.Add(constraint);
                (entityOne as WorkPoint)?.Dependents.Add(constraint);
                (entityTwo as WorkPoint)?.Dependents.Add(constraint);
            });
            return constraint;
        }

        public IEnumerator<MateConstraint> GetEnumerator() => constraints.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MateConstraint
    {
        public object EntityOne { get; internal set; }
        public object EntityTwo { get; internal set; }
        public Parameter Offset { get; internal set; }
    }

    public class Parameter
    {
        internal UnitsOfMeasure Units;
        private double value;

        /// <summary>
        /// Can't be set from outside this stub, unlike Inventor, where setting a parameter's
        /// Expression also changes its value.
        /// </summary>
        public string Expression { get; private set; }

        /// <summary>In database units; setting it writes the expression in the document's units.</summary>
        public double Value
        {
            get => value;
            set
            {
                this.value = value;
                Expression = Units.GetStringFromValue(value);
            }
        }
    }

    public class PlanarSketches : IEnumerable<PlanarSketch>
    {
        private readonly ComponentDefinition parent;
        private readonly List<PlanarSketch> sketches = new List<PlanarSketch>();

        internal PlanarSketches(ComponentDefinition parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// The plane is not stored and the sketch has no geometry, unlike Inventor, which creates
        /// the sketch on the given plane.
        /// </summary>
        public PlanarSketch Add(WorkPlane plane)
        {
            var sketch = new PlanarSketch(parent, $"Sketch{sketches.Count + 1}");
            parent.Document.Change(CommandTypesEnum.kShapeEditCmdType, () => sketches.Add(sketch));
            return sketch;
        }

        public IEnumerator<PlanarSketch> GetEnumerator() => sketches.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PlanarSketch
    {
        internal PlanarSketch(ComponentDefinition parent, string name)
        {
            Parent = parent;
            Name = name;
        }

        public string Name { get; }
        public ComponentDefinition Parent { get; }

        public void Edit() => Parent.Document.Application.SetEditObject(this);
    }

    /// <summary>
    /// Length units only. Database length units are centimetres; expressions are a number with an
    /// optional unit (mm, cm, m, in), a bare number being in the units asked for.
    /// </summary>
    public class UnitsOfMeasure
    {
        private static readonly Dictionary<string, UnitsTypeEnum> Abbreviations = new Dictionary<string, UnitsTypeEnum>
        {
            ["mm"] = UnitsTypeEnum.kMillimeterLengthUnits,
            ["cm"] = UnitsTypeEnum.kCentimeterLengthUnits,
            ["m"] = UnitsTypeEnum.kMeterLengthUnits,
            ["in"] = UnitsTypeEnum.kInchLengthUnits
        };

        private static readonly Regex ExpressionPattern =
            new Regex(@"^\s*([-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?)\s*([a-z]*)\s*$");

        public UnitsTypeEnum LengthUnits { get; set; } = UnitsTypeEnum.kMillimeterLengthUnits;

        public double ConvertUnits(double value, UnitsTypeEnum from, UnitsTypeEnum to) =>
            value * Centimetres(from) / Centimetres(to);

        /// <summary>Adds the unit when the expression has none: "15" becomes "15 mm".</summary>
        public string GetLocaleCorrectedExpression(string expression, UnitsTypeEnum unitsType)
        {
            var match = Match(expression);
            return match.Groups[2].Value.Length > 0
                ? expression.Trim()
                : $"{match.Groups[1].Value} {Abbreviation(unitsType)}";
        }

        /// <summary>The value in database units; an empty, invalid or non-length expression throws.</summary>
        public double GetValueFromExpression(string expression, UnitsTypeEnum unitsType)
        {
            var match = Match(expression);
            var units = match.Groups[2].Value.Length > 0 ? Abbreviations[match.Groups[2].Value] : unitsType;
            return ConvertUnits(double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), units,
                UnitsTypeEnum.kDatabaseLengthUnits);
        }

        /// <summary>A database-unit value as an expression in the document's length units.</summary>
        public string GetStringFromValue(double value)
        {
            // Takes only the value here and writes the document's length units, while Inventor's
            // GetStringFromValue also takes the units to write the string in.
            var converted = ConvertUnits(value, UnitsTypeEnum.kDatabaseLengthUnits, LengthUnits);
            return $"{Math.Round(converted, 6).ToString(CultureInfo.InvariantCulture)} {Abbreviation(LengthUnits)}";
        }

        private static Match Match(string expression)
        {
            var match = ExpressionPattern.Match(expression ?? "");
            if (!match.Success || (match.Groups[2].Value.Length > 0 && !Abbreviations.ContainsKey(match.Groups[2].Value)))
            {
                throw new ArgumentException($"'{expression}' is not a length");
            }

            return match;
        }

        private UnitsTypeEnum Resolve(UnitsTypeEnum unitsType) =>
            unitsType == UnitsTypeEnum.kDefaultDisplayLengthUnits ? LengthUnits : unitsType;

        private string Abbreviation(UnitsTypeEnum unitsType)
        {
            var resolved = Resolve(unitsType) == UnitsTypeEnum.kDatabaseLengthUnits
                ? UnitsTypeEnum.kCentimeterLengthUnits
                : Resolve(unitsType);
            return Abbreviations.First(a => a.Value == resolved).Key;
        }

        private double Centimetres(UnitsTypeEnum unitsType) => Resolve(unitsType) switch
        {
            UnitsTypeEnum.kMillimeterLengthUnits => 0.1,
            UnitsTypeEnum.kMeterLengthUnits => 100,
            UnitsTypeEnum.kInchLengthUnits => 2.54,
            _ => 1
        };
    }
}
