/*
 * Watches Inventor application events and attaches a DocumentEventsWatcher to each drawing once it
 * has been created, and also once opened if that check is enabled. Start subscribes and Stop
 * unsubscribes and disposes every tracked watcher; each does nothing when already in the requested
 * state. A watcher stays in the list until it raises OnDispose, when it is removed.
 */
using Inventor;
using System.Collections.Generic;

namespace Valrizo.T4I.Labs.AutoProperties
{
	internal class AppEventsWatcher
	{
		private readonly Inventor.Application inventor;
		private ApplicationEvents applicationEvents;
		private bool running;
		private List<DocumentEventsWatcher> watchedDocuments;

		private bool checkOnOpenDocument;
		/// <summary>
		/// New-document events are subscribed by default, open-document events only when
		/// checkOnOpenDocument is true, and both flags are read once in Start.
		/// </summary>
		private bool checkOnNewDocument = true;

		public AppEventsWatcher(Inventor.Application inventor)
		{
			this.inventor = inventor;

			watchedDocuments = new List<DocumentEventsWatcher>();
		}

		public void Start()
		{
			if(running) { return; }
			applicationEvents = inventor.ApplicationEvents;
			if(checkOnNewDocument) { applicationEvents.OnNewDocument += ApplicationEvents_OnNewDocument; }
			if(checkOnOpenDocument) { applicationEvents.OnOpenDocument += ApplicationEvents_OnOpenDocument; }
			running = true;
		}

		public void Stop()
		{
			if(!running) { return; }
			applicationEvents.OnNewDocument -= ApplicationEvents_OnNewDocument;
			applicationEvents.OnOpenDocument -= ApplicationEvents_OnOpenDocument;
			foreach(var watcher in watchedDocuments) { watcher.Dispose(); }
			watchedDocuments.Clear();
			running = false;
		}

		private void ApplicationEvents_OnNewDocument(_Document documentObject, EventTimingEnum beforeOrAfter, NameValueMap context, out HandlingCodeEnum handlingCode)
		{
			// The out parameter must be assigned before any early return.
			handlingCode = HandlingCodeEnum.kEventHandled;

			// Acts only in the after phase, once the document fully exists; before-phase calls and
			// non-drawing documents are ignored.
			if(beforeOrAfter != EventTimingEnum.kAfter) { return; }
			if(documentObject.DocumentType != DocumentTypeEnum.kDrawingDocumentObject) { return; }

			AddEventHandlers(documentObject);
		}

		private void AddEventHandlers(_Document documentObject)
		{
			var drawing = documentObject as DrawingDocument;
			if(drawing == null) { return; }

			var docWatcher = new DocumentEventsWatcher(drawing);
			// The duplicate check goes through List.Contains, so it depends on how
			// DocumentEventsWatcher defines equality.
			if(watchedDocuments.Contains(docWatcher)) { return; }
			docWatcher.OnDispose += DocumentEventsWatcher_OnDispose;
			watchedDocuments.Add(docWatcher);
		}

		private void DocumentEventsWatcher_OnDispose(object sender, DocumentEventsWatcher.OnDisposeHandlerArgs args)
		{
			watchedDocuments.Remove(sender as DocumentEventsWatcher);
		}

		private void ApplicationEvents_OnOpenDocument(_Document documentObject,
			string fullDocumentName, EventTimingEnum beforeOrAfter,
			NameValueMap context, out HandlingCodeEnum handlingCode)
		{
			handlingCode = HandlingCodeEnum.kEventHandled;

			if(beforeOrAfter != EventTimingEnum.kAfter) { return; }
			if(documentObject.DocumentType != DocumentTypeEnum.kDrawingDocumentObject) { return; }

			AddEventHandlers(documentObject);
		}
	}
}
