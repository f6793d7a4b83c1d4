/*
 * Remembers the sketch in edit just before any document save and, once the save is over, puts that
 * sketch back into edit if it is no longer the active edit object. The editedSketch field carries
 * the sketch from the before call to the after call of the same save and is cleared after it.
 */
using System;
using Inventor;

namespace Valrizo.T4I.Labs.EventHandlers
{
    /// <summary>
    /// The host leaves sketch editing when a document is saved; this enters the sketch again
    /// after the save.
    /// </summary>
    internal class AfterSaveSketchActivatorWrapper : IDisposable
    {
        private readonly Inventor.Application inventor;
        private PlanarSketch editedSketch;

        public AfterSaveSketchActivatorWrapper(Inventor.Application inventor)
        {
            this.inventor = inventor;
            inventor.ApplicationEvents.OnSaveDocument += ApplicationEvents_OnSaveDocument;
        }

        private void ApplicationEvents_OnSaveDocument(_Document documentObject, EventTimingEnum beforeOrAfter, NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventHandled;

            if (beforeOrAfter == EventTimingEnum.kBefore)
            {
                editedSketch = inventor.ActiveEditObject as PlanarSketch;
                return;
            }

            // The ReferenceEquals check skips Edit when the sketch stayed in edit through the
            // save.
            if (editedSketch != null && !ReferenceEquals(inventor.ActiveEditObject, editedSketch))
            {
                editedSketch.Edit();
            }

            editedSketch = null;
        }

        public void Dispose()
        {
            inventor.ApplicationEvents.OnSaveDocument -= ApplicationEvents_OnSaveDocument;
        }
    }
}
