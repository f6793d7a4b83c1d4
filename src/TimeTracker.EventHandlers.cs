/*
 * Subscribes and unsubscribes the tracker's three handlers on the shared applicationEvents object,
 * which has to be set before AttachEventHandlers runs.
 */
namespace Valrizo.T4I.Labs
{
    partial class TimeTracker
    {
        private void AttachEventHandlers()
        {
            applicationEvents.OnNewEditObject += ApplicationEvents_OnNewEditObject;
            applicationEvents.OnDocumentChange += ApplicationEvents_OnDocumentChange;
            applicationEvents.OnSaveDocument += ApplicationEvents_OnSaveDocument;
        }

        /// <summary>
        /// Deactivate calls this even when the tracker was never activated.
        /// </summary>
        private void DetachEventHandlers()
        {
            // A null applicationEvents means nothing was attached, so there is nothing to remove.
            if (applicationEvents == null)
            {
                return;
            }

            applicationEvents.OnNewEditObject -= ApplicationEvents_OnNewEditObject;
            applicationEvents.OnDocumentChange -= ApplicationEvents_OnDocumentChange;
            applicationEvents.OnSaveDocument -= ApplicationEvents_OnSaveDocument;
        }
    }
}
