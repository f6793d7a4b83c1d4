/*
 * Measures how long each saved Inventor document is actively worked on and appends the totals to a
 * CSV file when the document is saved. An activation event, when a document or a drawing sheet
 * becomes the edit target, starts or resumes a per-document record in the session registry and
 * charges the time since the previous document's last timestamp to that previous document. Change
 * events charge elapsed time to the most recently activated record. Save events turn the saved
 * document's record into a report row and reset its duration. Every step measures against
 * currentTime, which GetDocNameAndCurrentTime sets, and a gap at or above IdleTimeLimit is dropped
 * rather than counted.
 */
using Valrizo.T4I.Labs.Configuration;
using Inventor;
using log4net;
using stdole;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using Environment = System.Environment;

namespace Valrizo.T4I.Labs
{
    partial class TimeTracker
    {
        Inventor.Application inventor;
        static readonly ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private Inventor.ApplicationEvents applicationEvents;
        private Inventor.UserInputEvents userInputEvents;
        private TimeSpan _idleTimeLimit;
        /// <summary>
        /// Shared clock for one event: GetDocNameAndCurrentTime sets it at the start of each
        /// handler, and the increment helpers and the report then read it.
        /// </summary>
        private DateTime currentTime { get; set; }
        private TimeSpan elapsedTime { get; set; }
        InvAddIn.DateComparer dateComparer;
        /// <summary>
        /// One record per document object for the session; a record holds the last timestamp at
        /// which time was counted and the duration accumulated since the last report.
        /// </summary>
        private Dictionary<Inventor.Document, InvAddIn.Record> sessionRegistry;
        private List<InvAddIn.Report> fakeDatabase;
        public TimeSpan IdleTimeLimit
        {
            get { return _idleTimeLimit; }
            set
            {
                // Values from 1 to 10 minutes inclusive are kept; anything else, zero or negative
                // included, becomes 3 minutes: 10 stays 10, while 0 or 15 gives 3.
                if (value.TotalMinutes >= 1 && value.TotalMinutes <= 10)
                {
                    _idleTimeLimit = value;
                    return;
                }
                _idleTimeLimit = new TimeSpan(0, 3, 0); // default
            }
        }
        /// <summary>
        /// The document most recently made the edit target; change events charge time to its record
        /// through lastActiveRecord.
        /// </summary>
        private Inventor.Document lastActiveDoc { get; set; }
        private InvAddIn.Record lastActiveRecord { get; set; }
        private string UserName { get; set; }
        /// <summary>
        /// Overwritten by every activation and save, so it holds only the current event's document
        /// id; the save handler sets it just before building the report.
        /// </summary>
        public string DocIdentificator { get; set; }
        public DateTime RecordCompleted { get; set; }

        private PrileLinConfig config;



        public TimeTracker(Inventor.Application inventor, PrileLinConfig config)
        {
            this.inventor = inventor;
            this.config = config;
            log.Info("Start");

            sessionRegistry = new Dictionary<Inventor.Document, InvAddIn.Record>();
            fakeDatabase = new List<InvAddIn.Report>();
            dateComparer = new InvAddIn.DateComparer();


            // Goes through the property setter, so an out-of-range IdleTime in the config falls
            // back to 3 minutes.
            IdleTimeLimit = new TimeSpan(0, config.IdleTime, 0);
            log.Info("Successful");

            if (config.TimeTrackerActivated)
            {
                // When the tracker starts inactive, no handlers are attached until Activate is
                // called.
                Activate(inventor);
            }
        }

        public void Activate(Inventor.Application inventor)
        {
            this.inventor = inventor;
            StartEventHandlers();

            // The user name is captured once here and stamped on every report.
            UserName = inventor.UserName;

            log.Info("Successful");
        }
        


        private void StartEventHandlers()
        {

            applicationEvents = inventor.ApplicationEvents;
            userInputEvents = inventor.CommandManager.UserInputEvents;
            AttachEventHandlers();
        }
        public void Deactivate()
        {
            DetachEventHandlers();
        }
        private void ApplicationEvents_OnNewEditObject(object EditObject, Inventor.EventTimingEnum BeforeOrAfter, Inventor.NameValueMap Context, out Inventor.HandlingCodeEnum HandlingCode)
        {
            // An out parameter must be set before any early return, so the handling code is
            // assigned first.
            HandlingCode = Inventor.HandlingCodeEnum.kEventHandled;
            // Only the after phase is handled, so each activation is counted once.
            if (BeforeOrAfter != Inventor.EventTimingEnum.kAfter) return;
            if (!config.TimeTrackerActivated) return;


            // We alre only interested in activated documents that have been previously saved
            Inventor.Document doc;
            if (EditObject is Inventor.Document)
            {
                doc = EditObject as Inventor.Document;

                // Documents never saved (save counter 0) are not tracked.
                if (doc.File.FileSaveCounter == 0) return;
            }
            else if (EditObject is Inventor.Sheet)
            {
                Sheet sheet = EditObject as Sheet;
                // A drawing sheet counts as activity on its parent drawing document.
                DrawingDocument parentDrawing = (DrawingDocument)sheet.Parent;
                if (parentDrawing == null) return;
                doc = parentDrawing as Document;
                if (doc == null) return;
                if (doc.File.FileSaveCounter == 0) return;
            }
            else { return; }


            // Besides returning the name, this sets currentTime, which every branch below measures
            // against.
            string docName = GetDocNameAndCurrentTime(doc);
            SetDocIdentificator(doc, docName);



            InvAddIn.Record record = null;
            // Four cases, chosen by whether a document was active before and whether this one is
            // registered. Here it is the first activation of an unknown document: its record
            // starts at now with no time counted.
            if (lastActiveDoc == null && !sessionRegistry.TryGetValue(doc, out record))
            {
                record = new InvAddIn.Record(currentTime, TimeSpan.Zero);
                sessionRegistry.Add(doc, record);
            }
            // No lastActiveDoc, but the document is already in the session: the existing record is taken over
            else if ((lastActiveDoc == null) && sessionRegistry.TryGetValue(doc, out record))
            {
            }
            // from last time we have still a last active doc and we have opened a new doc that is not in the session yet
            else if ((lastActiveDoc != null) && !sessionRegistry.TryGetValue(doc, out record))
            {
                // Increment time of the last active doc
                sessionRegistry.TryGetValue(lastActiveDoc, out record);
                // The gap since the previous document's last timestamp is charged to the previous
                // document, and its stamp then moves to now so the same stretch is not counted
                // twice.
                IncrementTimeIfIdleLimitNotExceeded(record);
                record.DocsLastTimeStamp = currentTime;
                // Add the new record to the session
                record = new InvAddIn.Record(currentTime, TimeSpan.Zero);
                sessionRegistry.Add(doc, record);
            }
            else if ((lastActiveDoc != null) && sessionRegistry.TryGetValue(doc, out record))
            {
                // getting the record from the last active doc
                sessionRegistry.TryGetValue(lastActiveDoc, out InvAddIn.Record lastRecord);
                if (sessionRegistry == null) return;
                // If the same document is activated again, lastRecord and record are one object:
                // the gap is added once and the stamp is then set to now.
                IncrementTimeIfIdleLimitNotExceeded(lastRecord);
                lastRecord.DocsLastTimeStamp = currentTime;
                // The document activated again counts from now, as a new one does.
                record.DocsLastTimeStamp = currentTime;
            }

            // Remembered so the next activation knows which document to charge and change events
            // know which record to extend.
            lastActiveDoc = doc;
            lastActiveRecord = record;

            HandlingCode = Inventor.HandlingCodeEnum.kEventHandled;
        }

        private void ApplicationEvents_OnDocumentChange(_Document DocumentObject, EventTimingEnum BeforeOrAfter, CommandTypesEnum ReasonsForChange, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = Inventor.HandlingCodeEnum.kEventHandled;
            // Only these command types count as user activity, alone or combined with others; any
            // other reason leaves the timing untouched.
            if (!ReasonsForChange.HasFlag(Inventor.CommandTypesEnum.kEditMaskCmdType) &&
                !ReasonsForChange.HasFlag(Inventor.CommandTypesEnum.kViewingCmdType) &&
                !ReasonsForChange.HasFlag(Inventor.CommandTypesEnum.kNonShapeEditCmdType) &&
                !ReasonsForChange.HasFlag(Inventor.CommandTypesEnum.kShapeEditCmdType) &&
                !ReasonsForChange.HasFlag(Inventor.CommandTypesEnum.kUpdateWithReferencesCmdType))
                return;

            if (BeforeOrAfter != Inventor.EventTimingEnum.kAfter) return;
            if (!config.TimeTrackerActivated) return;

            Inventor.Document doc = DocumentObject;
            if (doc == null) return;

            if (doc.File.FileSaveCounter == 0) return;

            // Called for its effect of setting currentTime.
            string docName = GetDocNameAndCurrentTime(doc);

            if (lastActiveRecord == null) return;
            // Time goes to lastActiveRecord, the record of the most recently activated document,
            // not to a record looked up from DocumentObject.
            IncrementTimeIfIdleLimitNotExceeded_SpecialCase();


            HandlingCode = Inventor.HandlingCodeEnum.kEventHandled;
        }

        private void ApplicationEvents_OnSaveDocument(_Document DocumentObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = Inventor.HandlingCodeEnum.kEventHandled;


            if (BeforeOrAfter != Inventor.EventTimingEnum.kAfter) return;
            if (!config.TimeTrackerActivated) return;

            Inventor.Document doc = DocumentObject;
            if (doc == null) return;

            string docName = GetDocNameAndCurrentTime(doc);
            SetDocIdentificator(doc, docName);


            // A document with no record in the registry produces no report.
            sessionRegistry.TryGetValue(doc, out InvAddIn.Record record);
            if (record != null)
            {
                // Counts the stretch since the last timestamp before reporting, subject to the
                // idle limit.
                IncrementTimeIfIdleLimitNotExceeded(record);
                string fileExtension = GetFileExtension(doc);
                InvAddIn.Report newReport = new InvAddIn.Report(
                    DocIdentificator,
                    fileExtension,
                    UserName,
                    currentTime,
                    record.DocSessionDuration);

                PublishToCSV(newReport);

                // The stamp moves to now and the duration returns to zero, so the next save
                // reports only time worked after this one.
                record.DocsLastTimeStamp = currentTime;
                record.DocSessionDuration = TimeSpan.Zero;
            }

        }

        private string GetFileExtension(Document doc)
        {
            // Path.GetExtension returns the extension with its leading dot, or an empty string
            // when there is none; null arises only for a null name.
            string fileExtension = Path.GetExtension(doc.FullFileName);
            if (fileExtension != null) return fileExtension;
            return "";
        }

        private string GetDocNameAndCurrentTime(Document doc)
        {
            string docName = doc.DisplayName;
            // This side effect fixes the time of the current event for all later measurements.
            currentTime = DateTime.Now;
            return docName;
        }

        private void SetDocIdentificator(Document doc, string docName)
        {
            string partNumber = doc.PropertySets[Colorizer.PropertySetsWrapper.DesignTrackingProperties]["Part Number"].Value.ToString();
            // An empty Part Number falls back to the display name.
            if (String.IsNullOrEmpty(partNumber)) DocIdentificator = docName;
            else DocIdentificator = partNumber;
        }

        // this function calculates times and compares with the _idleTimeLimit to decide if it is
        // to update the current record duration or not at all
        private void IncrementTimeIfIdleLimitNotExceeded(InvAddIn.Record record)
        {
            elapsedTime = dateComparer.MeasureTimeSpan(record.DocsLastTimeStamp, currentTime);
            // With a 3-minute limit, a measured 2 minutes is added, while 5 minutes adds nothing:
            // an idle gap is dropped whole, not capped. Moving the timestamp is left to the
            // caller.
            if (elapsedTime < IdleTimeLimit)
            {
                record.DocSessionDuration += elapsedTime;
            }
        }

        private void IncrementTimeIfIdleLimitNotExceeded_SpecialCase()
        {
            // Unlike the general helper, this also moves the timestamp to now whether or not time
            // was added, so after an idle gap counting restarts from this change.
            elapsedTime = dateComparer.MeasureTimeSpan(lastActiveRecord.DocsLastTimeStamp, currentTime);
            if (elapsedTime < IdleTimeLimit)
            {
                lastActiveRecord.DocSessionDuration += elapsedTime;
            }
            else elapsedTime = TimeSpan.Zero;
            lastActiveRecord.DocsLastTimeStamp = currentTime;
        }

        private void PublishToCSV(InvAddIn.Report report)
        {
            // Checked again here because this is the only place that writes the file.
            if (!config.TimeTrackerActivated) return;

            // Verify if the directory provided exists
            string path = config.PathToCSV;
            if (String.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                // If not, set the default fallback path
                path = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Valrizo", "T4ILabs"
                );
                // Ensure that the directory exists
                Directory.CreateDirectory(path);
                // Update the configuration so it persists
                config.PathToCSV = path;
            }
    
            // Combine the final path by adding the file name.
            string filePath = Path.Combine(path, "TimeTrackerReports.csv");

            // Must be checked before the writer opens, because opening in append mode creates the
            // file.
            bool isNewFile = !File.Exists(filePath);

            
            // A field holding a comma or a quote is quoted, its quotes doubled.
            string Field(string value) => value?.IndexOfAny(new[] { ',', '"' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;

            // The true argument opens in append mode, so rows accumulate across saves and
            // sessions.
            using (StreamWriter file = new StreamWriter(filePath, true))
            {
                // Write header only if the file was just created
                if (isNewFile)
                {
                    file.WriteLine("Part number,Doc type,User,Record created,Time tracked");
                }

                // Text columns go through Field: 12,A is written as "12,A" and a"b as "a""b", and
                // a null value leaves the column empty. The date is written day-month-year with a
                // 24-hour clock.
                file.WriteLine(
                    $"{Field(report.DocIdentificator)}," +
                    $"{Field(report.DocType)}," +
                    $"{Field(report.UserName)}," +
                    $"{report.RecordCompleted:dd-MM-yyyy HH:mm}," +
                    $"{InvAddIn.DateComparer.FormatTimeSpan(report.ExpendedTime)}");
            }
        }



    }
}
