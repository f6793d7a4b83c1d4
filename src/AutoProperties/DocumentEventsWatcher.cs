/*
 * Watches one drawing for changes. On the first after-change once any sheet holds a drawing view,
 * it executes the model-to-drawing property sync command, disposes itself and raises OnDispose so
 * its owner drops it. Command failures are shown in a message box rather than thrown.
 */
using Inventor;

namespace Valrizo.T4I.Labs.AutoProperties
{
	internal partial class DocumentEventsWatcher : System.IDisposable
	{
		private readonly DrawingDocument drawing;

		void DocumentEvents_OnChange(CommandTypesEnum reasonsForChange, EventTimingEnum beforeOrAfter, NameValueMap context, out HandlingCodeEnum handlingCode)
		{
			handlingCode = HandlingCodeEnum.kEventHandled;

			// The sync command edits the document, which raises OnChange again; this flag stops
			// that nested call from syncing a second time.
			if(syncInProgress) { return; }
			if(beforeOrAfter != EventTimingEnum.kAfter) { return; }
			if(!DrawingHasViews()) { return; }

			SyncProperties();
			Dispose();
			OnDispose?.Invoke(this, new OnDisposeHandlerArgs());
		}

		private bool DrawingHasViews()
		{
			foreach(Sheet sheet in drawing.Sheets)
			{
				if(sheet.DrawingViews.Count > 0) { return true; }
			}

			return false;
		}

        private bool syncInProgress;
		private void SyncProperties()
		{
			syncInProgress = true;

			const string strControlDef = "Valrizo.T4I.AutoProperties.Commands.SyncPropertiesModelToDrawingCmd";
			try
			{
				var inventor = drawing?.DocumentEvents?.Application 
					as Inventor.Application;
				inventor?.CommandManager?.ControlDefinitions[strControlDef]
					?.Execute();
			}
			catch(System.Exception ex)
			{
				System.Windows.Forms.MessageBox.Show($"Error:\r\n{ex}");
			}
			finally
			{
				syncInProgress = false;
			}
		}

		internal delegate void OnDisposeHandler(
			object sender, OnDisposeHandlerArgs args);
		internal class OnDisposeHandlerArgs
		{
		}

		public event OnDisposeHandler OnDispose;
	}
}
