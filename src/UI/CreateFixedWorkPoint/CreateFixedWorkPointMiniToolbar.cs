using System;
using System.Reflection;
using Inventor;
using log4net;

namespace Valrizo.T4I.Labs.UI.CreateFixedWorkPoint
{
    /// <summary>
    /// The work point coordinates through the host's mini toolbar: value editors X, Y and Z in
    /// the document's length units, a "Fixed" check box and a label for errors.
    /// </summary>
    internal class CreateFixedWorkPointMiniToolbar : ICreateFixedWorkPointUI
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Application application;
        private readonly Document document;

        private MiniToolbar toolbar;
        private MiniToolbarValueEditor editorX;
        private MiniToolbarValueEditor editorY;
        private MiniToolbarValueEditor editorZ;
        private MiniToolbarCheckBox checkBoxFixed;
        private MiniToolbarLabel labelError;

        private string x = "0";
        private string y = "0";
        private string z = "0";
        private bool closeRaised;

        public CreateFixedWorkPointMiniToolbar(Application application)
        {
            this.application = application;
            // The units come from the document being edited when the command started.
            document = application.ActiveEditDocument;
        }

        public event OnCloseHandler OnClose;
        public event OnCreateWorkpointHandler OnCreateWorkpoint;

        public string X
        {
            get { return editorX != null ? editorX.Expression : x; }
            set
            {
                x = value;
                if (editorX != null)
                {
                    editorX.Expression = value;
                }
            }
        }

        public string Y
        {
            get { return editorY != null ? editorY.Expression : y; }
            set
            {
                y = value;
                if (editorY != null)
                {
                    editorY.Expression = value;
                }
            }
        }

        public string Z
        {
            get { return editorZ != null ? editorZ.Expression : z; }
            set
            {
                z = value;
                if (editorZ != null)
                {
                    editorZ.Expression = value;
                }
            }
        }

        public void ShowUI()
        {
            if (toolbar != null)
            {
                return;
            }

            toolbar = application.CommandManager.CreateMiniToolbar();

            var controls = toolbar.Controls;
            editorX = controls.AddValueEditor("X", "X coordinate", UnitsTypeEnum.kDefaultDisplayLengthUnits, x, "X");
            editorY = controls.AddValueEditor("Y", "Y coordinate", UnitsTypeEnum.kDefaultDisplayLengthUnits, y, "Y");
            editorZ = controls.AddValueEditor("Z", "Z coordinate", UnitsTypeEnum.kDefaultDisplayLengthUnits, z, "Z");
            checkBoxFixed = controls.AddCheckBox("Fixed", "Fixed", "Ground the work point", false);
            labelError = controls.AddLabel("Error", string.Empty, "Invalid value");

            toolbar.OnOK += Toolbar_OnOK;
            toolbar.OnApply += Toolbar_OnApply;
            toolbar.OnCancel += Toolbar_OnCancel;

            toolbar.Visible = true;
        }

        private void Toolbar_OnOK()
        {
            if (RaiseCreateWorkpoint())
            {
                CloseUI();
            }
        }

        private void Toolbar_OnApply()
        {
            RaiseCreateWorkpoint();
        }

        private void Toolbar_OnCancel()
        {
            CloseUI();
        }

        /// <summary>
        /// Unhooks and deletes the toolbar, keeping the last expressions, and raises OnClose once.
        /// </summary>
        private void CloseUI()
        {
            if (toolbar != null)
            {
                toolbar.OnOK -= Toolbar_OnOK;
                toolbar.OnApply -= Toolbar_OnApply;
                toolbar.OnCancel -= Toolbar_OnCancel;

                x = editorX.Expression;
                y = editorY.Expression;
                z = editorZ.Expression;
                editorX = null;
                editorY = null;
                editorZ = null;
                checkBoxFixed = null;
                labelError = null;

                toolbar.Delete();
                toolbar = null;
            }

            if (closeRaised)
            {
                return;
            }

            closeRaised = true;
            OnClose?.Invoke(this, new OnCloseHandlerArgs());
        }

        /// <summary>
        /// Evaluates the three expressions and raises OnCreateWorkpoint. Returns false, with the
        /// reason shown in the error label, when a value is invalid or creating the point failed.
        /// </summary>
        private bool RaiseCreateWorkpoint()
        {
            if (!TryGetValue("X", editorX.Expression, out var valueX)
                || !TryGetValue("Y", editorY.Expression, out var valueY)
                || !TryGetValue("Z", editorZ.Expression, out var valueZ))
            {
                return false;
            }

            labelError.DisplayName = string.Empty;

            try
            {
                OnCreateWorkpoint?.Invoke(this, new OnCreateWorkpointHandlerArgs
                {
                    X = valueX,
                    Y = valueY,
                    Z = valueZ,
                    CreateFixed = checkBoxFixed.Checked
                });
            }
            catch (Exception ex)
            {
                log.Error("Creating the work point failed", ex);
                if (labelError != null)
                {
                    labelError.DisplayName = ex.Message;
                }
                return false;
            }

            return true;
        }

        private bool TryGetValue(string name, string expression, out double value)
        {
            value = 0;

            var unitsOfMeasure = document?.UnitsOfMeasure;
            if (unitsOfMeasure == null)
            {
                labelError.DisplayName = "No document to take the units from.";
                return false;
            }

            if (string.IsNullOrWhiteSpace(expression)
                || !unitsOfMeasure.IsExpressionValid(expression, UnitsTypeEnum.kDefaultDisplayLengthUnits))
            {
                labelError.DisplayName = $"{name}: invalid value \"{expression}\"";
                return false;
            }

            try
            {
                value = unitsOfMeasure.GetValueFromExpression(expression, UnitsTypeEnum.kDefaultDisplayLengthUnits);
                return true;
            }
            catch (ArgumentException)
            {
                labelError.DisplayName = $"{name}: invalid value \"{expression}\"";
                return false;
            }
        }
    }
}
