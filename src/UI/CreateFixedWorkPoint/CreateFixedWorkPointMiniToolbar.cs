using Inventor;

namespace Valrizo.T4I.Labs.UI.CreateFixedWorkPoint
{
    /// <summary>
    /// The work point coordinates through the host's mini toolbar: value editors X, Y and Z in
    /// the document's length units, a "Fixed" check box and a label for errors.
    /// </summary>
    internal class CreateFixedWorkPointMiniToolbar : ICreateFixedWorkPointUI
    {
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

        public CreateFixedWorkPointMiniToolbar(Application application)
        {
            this.application = application;
            // The units come from the document being edited when the command started.
            document = application.ActiveEditDocument;
        }

        public event OnCloseHandler OnClose;
        public event OnCreateWorkpointHandler OnCreateWorkpoint;

        /// <summary>Set before ShowUI; read from the editor once shown.</summary>
        public string X
        {
            get { return editorX?.Expression ?? x; }
            set { x = value; }
        }

        public string Y
        {
            get { return editorY?.Expression ?? y; }
            set { y = value; }
        }

        public string Z
        {
            get { return editorZ?.Expression ?? z; }
            set { z = value; }
        }

        public void ShowUI()
        {
            toolbar = application.CommandManager.CreateMiniToolbar();

            var controls = toolbar.Controls;
            editorX = controls.AddValueEditor("X", "X coordinate", UnitsTypeEnum.kDefaultDisplayLengthUnits, x, "X");
            editorY = controls.AddValueEditor("Y", "Y coordinate", UnitsTypeEnum.kDefaultDisplayLengthUnits, y, "Y");
            editorZ = controls.AddValueEditor("Z", "Z coordinate", UnitsTypeEnum.kDefaultDisplayLengthUnits, z, "Z");
            checkBoxFixed = controls.AddCheckBox("Fixed", "Fixed", "Ground the work point", false);
            labelError = controls.AddLabel("Error", string.Empty, "Invalid value");

            toolbar.OnOK += Toolbar_OnOK;
            toolbar.OnApply += Toolbar_OnApply;
            toolbar.OnCancel += CloseUI;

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

        private void CloseUI()
        {
            toolbar.OnOK -= Toolbar_OnOK;
            toolbar.OnApply -= Toolbar_OnApply;
            toolbar.OnCancel -= CloseUI;
            toolbar.Delete();
            OnClose?.Invoke(this, new OnCloseHandlerArgs());
        }

        /// <summary>
        /// Raises OnCreateWorkpoint; false, with the reason in the error label, when a value is invalid.
        /// </summary>
        private bool RaiseCreateWorkpoint()
        {
            var args = WorkpointValues.Read(document, X, Y, Z, checkBoxFixed.Checked, out var error);
            labelError.DisplayName = error;
            if (args != null)
            {
                OnCreateWorkpoint?.Invoke(this, args);
            }

            return args != null;
        }
    }
}
