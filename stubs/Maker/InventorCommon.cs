// Stand-in for the maker's add-in helper library (Valrizo.ArkDev.InventorCommon): the command base class, command
// icons and the prompt box, written from the add-in's calls; plain WinForms, no real host.
using System;
using System.Drawing;
using System.Windows.Forms;
using Inventor;

namespace Valrizo.ArkDev.InventorCommon.CommandBase
{
    /// <summary>
    /// A command behind a ribbon button: when the button executes it runs ExecuteCommand, then
    /// CommandSucessful, or CommandFailed with the exception ExecuteCommand threw.
    /// </summary>
    public abstract class Command
    {
        private ButtonDefinition buttonDefinition;

        protected Command(Inventor.Application inventor)
        {
            ThisApplication = inventor;
        }

        protected Inventor.Application ThisApplication { get; }

        /// <summary>The button that runs the command; setting it wires the button's OnExecute.</summary>
        public ButtonDefinition ButtonDefinition
        {
            get => buttonDefinition;
            internal set
            {
                if (buttonDefinition != null)
                {
                    buttonDefinition.OnExecute -= OnButtonExecute;
                }

                buttonDefinition = value;
                if (buttonDefinition != null)
                {
                    buttonDefinition.OnExecute += OnButtonExecute;
                }
            }
        }

        /// <summary>The host's main frame, as an owner for dialogs; null when the host has none.</summary>
        protected IWin32Window InventorMainWindow
        {
            get
            {
                var hwnd = new IntPtr(ThisApplication.MainFrameHWND);
                if (hwnd == IntPtr.Zero)
                {
                    return null;
                }

                return (IWin32Window)Control.FromHandle(hwnd) ?? new WindowHandle(hwnd);
            }
        }

        protected abstract void ExecuteCommand(NameValueMap context);

        protected virtual void CommandSucessful()
        {
        }

        protected virtual void CommandFailed(Exception ex)
        {
            Console.Error.WriteLine($"Command {GetType().FullName} failed: {ex}");
        }

        private void OnButtonExecute(NameValueMap context)
        {
            try
            {
                ExecuteCommand(context);
            }
            catch (Exception ex)
            {
                CommandFailed(ex);
                return;
            }

            CommandSucessful();
        }

        private class WindowHandle : IWin32Window
        {
            public WindowHandle(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }

    /// <summary>A command's button image, with the picture the host takes for its icons.</summary>
    public class CommandIcon
    {
        public CommandIcon(Bitmap icon)
        {
            Picture = new PictureDisp(icon);
        }

        public stdole.IPictureDisp Picture { get; }
    }

    /// <summary>
    /// A bitmap as an OLE picture. Handle is an icon handle where one fits the interface's 32 bits
    /// (32-bit processes); elsewhere it is 0 and the host treats the picture as having no image.
    /// </summary>
    public class PictureDisp : stdole.IPictureDisp
    {
        private const short PictureTypeIcon = 3;
        private const short PictureTypeNone = 0;

        public PictureDisp(Bitmap bitmap)
        {
            Bitmap = bitmap ?? throw new ArgumentNullException(nameof(bitmap));
            if (IntPtr.Size == 4)
            {
                Handle = bitmap.GetHicon().ToInt32();
            }
        }

        public Bitmap Bitmap { get; }

        public int Handle { get; }

        public int hPal { get; set; }

        public short Type => Handle != 0 ? PictureTypeIcon : PictureTypeNone;

        /// <summary>Width in HIMETRIC units (0.01 mm).</summary>
        public int Width => Bitmap.Width * 2540 / 96;

        /// <summary>Height in HIMETRIC units (0.01 mm).</summary>
        public int Height => Bitmap.Height * 2540 / 96;

        public void Render(int hdc, int x, int y, int cx, int cy, int xSrc, int ySrc, int cxSrc, int cySrc, IntPtr prcWBounds)
        {
            throw new NotSupportedException("Rendering to a device context is not available on this host.");
        }
    }
}

namespace Valrizo.ArkDev.InventorCommon.InventorUI
{
    /// <summary>
    /// A message box owned by the host's main window: a modal form "PromptBox" (Text = caption) with the
    /// text and one button per answer ("btnYes", "btnNo", "btnCancel"), the first the default. Closing it
    /// otherwise answers Cancel.
    /// </summary>
    public static class PromptBox
    {
        public static DialogResult Show(Inventor.Application app, string text, string caption, MessageBoxButtons buttons,
            MessageBoxIcon icon = MessageBoxIcon.None, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            using (var form = new Form())
            {
                form.Name = "PromptBox";
                form.Text = caption ?? "";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                form.Padding = new Padding(10);

                var layout = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.TopDown,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    WrapContents = false,
                    Dock = DockStyle.Fill
                };
                var message = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false };
                if (icon == MessageBoxIcon.Question)
                {
                    message.Controls.Add(new PictureBox { Image = SystemIcons.Question.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize });
                }

                message.Controls.Add(new Label { Text = text ?? "", AutoSize = true, MaximumSize = new Size(400, 0) });
                layout.Controls.Add(message);

                var buttonRow = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false };
                var answers = buttons == MessageBoxButtons.YesNoCancel
                    ? new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }
                    : new[] { DialogResult.Yes, DialogResult.No };
                var answerButtons = new Button[answers.Length];
                for (var i = 0; i < answers.Length; i++)
                {
                    answerButtons[i] = new Button { Name = "btn" + answers[i], Text = answers[i].ToString(), DialogResult = answers[i] };
                    buttonRow.Controls.Add(answerButtons[i]);
                    if (answers[i] == DialogResult.Cancel)
                    {
                        form.CancelButton = answerButtons[i];
                    }
                }

                layout.Controls.Add(buttonRow);
                form.Controls.Add(layout);

                var accept = answerButtons[0];
                form.AcceptButton = accept;
                form.ActiveControl = accept;

                var result = form.ShowDialog(MainFrameOf(app));
                return result == DialogResult.None ? DialogResult.Cancel : result;
            }
        }

        private static IWin32Window MainFrameOf(Inventor.Application app)
        {
            if (app == null || app.MainFrameHWND == 0)
            {
                return null;
            }

            return Control.FromHandle(new IntPtr(app.MainFrameHWND))?.FindForm();
        }
    }
}
