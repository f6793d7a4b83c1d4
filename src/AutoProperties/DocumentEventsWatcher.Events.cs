/*
 * Hooks the drawing's OnChange event on construction and unhooks it in Dispose, one subscription
 * per watcher.
 */
using Inventor;

namespace Valrizo.T4I.Labs.AutoProperties
{
	internal partial class DocumentEventsWatcher
	{
		public DocumentEventsWatcher(DrawingDocument drawing)
		{
			this.drawing = drawing;
			drawing.DocumentEvents.OnChange += DocumentEvents_OnChange;
		}

		public void Dispose()
		{
			drawing.DocumentEvents.OnChange -= DocumentEvents_OnChange;
		}
	}
}
