/*
 * A search window that opens at the mouse cursor and is owned by the host process's main window.
 * It closes when it is deactivated, through the view model's close command. It also closes after
 * its dropdown has closed, when a click lands outside it while the dropdown is open. Scrolling
 * down asks the view model for more icons until it reports that all are loaded. Dragging is
 * allowed only from a fixed strip along the top.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;


namespace Valrizo.T4I.Labs.CommandSearch
{
    /// <summary>
    /// Interaction logic for CommandSearchViewDark.xaml
    /// </summary>
    public partial class CommandSearchViewDark : Window
    {
        public CommandSearchViewDark()
        {
            InitializeComponent();

            Loaded += MainView_Loaded;

            Topmost = false;
            
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // A Win32 owner keeps this window above the host's main window and minimizes along
            // with it.
            helper.Owner = Process.GetCurrentProcess().MainWindowHandle;

            tbSearchInput.Focus();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            
            if (DataContext is CommandSearchVM mainVm)
            {
                // Closing is left to the view model's command, which receives this window as its
                // parameter.
                mainVm.CloseWindowCommand.Execute(this);
            }
            // Close the window when deactivated
            
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only downward scrolling triggers loading, and it stops once IconsFullyLoaded is
            // true.
            if (e.VerticalChange > 0)
            {
                if (DataContext is CommandSearchVM mainVm)
                {
                    if (mainVm.IconsFullyLoaded)
                    {
                        return;
                    }
                    mainVm.LoadAdditionalIcons();
                }
                
            }
        }

        private void OnDialogPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsMouseOverDialog(this) && DropDown.IsOpen)
            {
                // The handler is attached before the popup is closed, so the window closes only
                // after the popup's Closed event. The handler detaches itself so that a later
                // popup close does not close the window.
                DropDown.Closed += Popup_Closed;
                DropDown.IsOpen = false;
            }
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            DropDown.Closed -= Popup_Closed;
            Close();
        }

        private bool IsMouseOverDialog(FrameworkElement dialog)
        {
            var mousePos = Mouse.GetPosition(dialog);
            // The position is relative to the dialog, so "inside" means X is within 0..ActualWidth
            // and Y is within 0..ActualHeight.
            return mousePos.X >= 0 && mousePos.X <= dialog.ActualWidth &&
                   mousePos.Y >= 0 && mousePos.Y <= dialog.ActualHeight;
        }

        private void MainView_Loaded(object sender, RoutedEventArgs e)
        {
            MoveToMousePosition();
        }

        private void MoveToMousePosition()
        {
            // Called from Loaded, once the window has a presentation source. The cursor position
            // is in device pixels, and TransformFromDevice converts it to WPF units, e.g. pixel
            // (1500,900) at 150% scaling becomes (1000,600).
            var matrix = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            var mousePosition = matrix.Transform(GetMousePosition());

            Left =  mousePosition.X;
            Top = mousePosition.Y;
        }

        public Point GetMousePosition()
        {
            System.Drawing.Point mousePos = System.Windows.Forms.Control.MousePosition;
            return new Point(mousePos.X, mousePos.Y);
        }


        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseWithinDragArea(e.GetPosition(this)))
            {
                DragMove();
            }
        }

        private bool IsMouseWithinDragArea(Point position)
        {
            // The drag strip spans x 20 to 745 and y 0 to 30, relative to the window, so a press
            // at (10,15) does not start a drag.
            double minX = 20;
            double maxX = 745;
            double minY = 0;
            double maxY = 30;

            return position.X >= minX && position.X <= maxX &&
                   position.Y >= minY && position.Y <= maxY;
        }
    }
}
