// Stand-in for the CAD host's application object, its add-in interface, events, transient objects and
// enums (namespace Inventor), written from the add-in's calls: an in-memory model, no real host.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Inventor
{
    public interface ApplicationAddInServer
    {
        void Activate(ApplicationAddInSite addInSiteObject, bool firstTime);
        void Deactivate();
        void ExecuteCommand(int commandID);
        object Automation { get; }
    }

    public class ApplicationAddInSite
    {
        public ApplicationAddInSite(Application application)
        {
            Application = application;
        }

        public Application Application { get; }
    }

    public partial class Application
    {
        public Application()
        {
            Documents = new Documents(this);
        }

        public ApplicationEvents ApplicationEvents { get; } = new ApplicationEvents();
        public Documents Documents { get; }
        public TransientGeometry TransientGeometry { get; } = new TransientGeometry();
        public TransientObjects TransientObjects { get; } = new TransientObjects();
        public SoftwareVersion SoftwareVersion { get; } = new SoftwareVersion();
        public string UserName { get; } = System.Environment.UserName;
        public int MainFrameHWND { get; set; }

        public Document ActiveDocument { get; private set; }

        /// <summary>No in-place editing here: the document being edited is the active one.</summary>
        public Document ActiveEditDocument => ActiveDocument;

        /// <summary>The active document, or a sketch of it while the sketch is edited.</summary>
        public object ActiveEditObject { get; private set; }

        internal void Activate(Document document)
        {
            ActiveDocument = document;
            SetEditObject(document);
        }

        internal void SetEditObject(object editObject)
        {
            ApplicationEvents.RaiseNewEditObject(editObject, EventTimingEnum.kBefore);
            ActiveEditObject = editObject;
            ApplicationEvents.RaiseNewEditObject(editObject, EventTimingEnum.kAfter);
        }
    }

    public class SoftwareVersion
    {
        /// <summary>
        /// Fixed at 1 and 0 in this stub, unlike Inventor, where Major and Minor report the version
        /// of the running program.
        /// </summary>
        public int Major => 1;
        public int Minor => 0;
    }

    public delegate void DocumentEventHandler(_Document DocumentObject, EventTimingEnum BeforeOrAfter,
        NameValueMap Context, out HandlingCodeEnum HandlingCode);

    public delegate void OpenDocumentEventHandler(_Document DocumentObject, string FullDocumentName,
        EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);

    public delegate void NewEditObjectEventHandler(object EditObject, EventTimingEnum BeforeOrAfter,
        NameValueMap Context, out HandlingCodeEnum HandlingCode);

    public delegate void DocumentChangeEventHandler(_Document DocumentObject, EventTimingEnum BeforeOrAfter,
        CommandTypesEnum ReasonsForChange, NameValueMap Context, out HandlingCodeEnum HandlingCode);

    public delegate void ChangeEventHandler(CommandTypesEnum ReasonsForChange, EventTimingEnum BeforeOrAfter,
        NameValueMap Context, out HandlingCodeEnum HandlingCode);

    public class ApplicationEvents
    {
        public event DocumentEventHandler OnNewDocument;
        public event OpenDocumentEventHandler OnOpenDocument;
        public event NewEditObjectEventHandler OnNewEditObject;
        public event DocumentChangeEventHandler OnDocumentChange;
        public event DocumentEventHandler OnSaveDocument;

        /// <summary>
        /// Each Raise method discards the HandlingCode the handlers set, so no handler can cancel
        /// or take over the operation, unlike Inventor, where kEventCanceled at kBefore cancels
        /// events that allow it.
        /// </summary>
        internal void RaiseNewDocument(_Document document, EventTimingEnum timing) =>
            OnNewDocument?.Invoke(document, timing, new NameValueMap(), out _);

        internal void RaiseOpenDocument(_Document document, EventTimingEnum timing) =>
            OnOpenDocument?.Invoke(document, document.FullFileName, timing, new NameValueMap(), out _);

        internal void RaiseNewEditObject(object editObject, EventTimingEnum timing) =>
            OnNewEditObject?.Invoke(editObject, timing, new NameValueMap(), out _);

        internal void RaiseDocumentChange(_Document document, EventTimingEnum timing, CommandTypesEnum reason) =>
            OnDocumentChange?.Invoke(document, timing, reason, new NameValueMap(), out _);

        internal void RaiseSaveDocument(_Document document, EventTimingEnum timing) =>
            OnSaveDocument?.Invoke(document, timing, new NameValueMap(), out _);
    }

    public class DocumentEvents
    {
        internal DocumentEvents(Application application)
        {
            Application = application;
        }

        public object Application { get; }

        public event ChangeEventHandler OnChange;

        internal void RaiseChange(CommandTypesEnum reason, EventTimingEnum timing) =>
            OnChange?.Invoke(reason, timing, new NameValueMap(), out _);
    }

    /// <summary>
    /// Empty in this stub, so every handler gets a map with no entries, unlike Inventor's
    /// NameValueMap, which is a collection of named values that can carry context.
    /// </summary>
    public class NameValueMap
    {
    }

    public class Color
    {
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
        public double Opacity { get; set; } = 1;

        public override string ToString() => $"[{Red:000},{Green:000},{Blue:000}]";
    }

    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class TransientGeometry
    {
        public Point CreatePoint(double x = 0, double y = 0, double z = 0) => new Point { X = x, Y = y, Z = z };
    }

    public class ObjectCollection : IEnumerable
    {
        private readonly List<object> items = new List<object>();

        public void Add(object item) => items.Add(item);

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class TransientObjects
    {
        public Color CreateColor(byte red, byte green, byte blue, double opacity = 1) =>
            new Color { Red = red, Green = green, Blue = blue, Opacity = opacity };

        public ObjectCollection CreateObjectCollection() => new ObjectCollection();
    }

    /// <summary>
    /// Only three members here, numbered from 0, unlike Inventor's enum, which has further document
    /// types and other numeric values.
    /// </summary>
    public enum DocumentTypeEnum
    {
        kPartDocumentObject,
        kAssemblyDocumentObject,
        kDrawingDocumentObject
    }

    public enum EventTimingEnum
    {
        kBefore,
        kAfter
    }

    public enum HandlingCodeEnum
    {
        kEventHandled
    }

    // Bit flags: a change can report several command types combined.
    [Flags]
    public enum CommandTypesEnum
    {
        kShapeEditCmdType = 1,
        kQueryOnlyCmdType = 2,
        kFileOperationsCmdType = 4,
        kFilePropertyEditCmdType = 8,
        kUpdateWithReferencesCmdType = 16,
        kNonShapeEditCmdType = 32,
        kViewingCmdType = 256,
        kEditMaskCmdType = kShapeEditCmdType | kFilePropertyEditCmdType | kUpdateWithReferencesCmdType | kNonShapeEditCmdType
    }

    public enum SelectionFilterEnum
    {
        kWorkPointFilter
    }

    public enum InferredTypeEnum
    {
        kNoInference
    }

    public enum AppearanceSourceTypeEnum
    {
        kClearAllAppearancesSourceType
    }

    public enum UnitsTypeEnum
    {
        kDatabaseLengthUnits,
        kDefaultDisplayLengthUnits,
        kMillimeterLengthUnits,
        kCentimeterLengthUnits,
        kMeterLengthUnits,
        kInchLengthUnits
    }
}
