/*
 * Code-behind for a command search window that opens at the mouse cursor, is owned by the host
 * process's main window, and closes through the view model when it is deactivated. Scrolling down
 * asks the view model for more icons until it reports that all are loaded. A left-button press
 * inside a strip at the top of the window starts a drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace Valrizo.T4I.Labs.CommandSearch
{
    public partial class CommandSearchViewLight : Window
    {
        public CommandSearchViewLight()
        {
            this.InitializeComponent();

            this.Loaded += this.MainView_Loaded;
            this.Topmost = false;

            var interop = new WindowInteropHelper(this);
            // This sets the Win32 owner to the current process's main window rather than a WPF
            // Owner, which ties the window to the host application's window.
            interop.Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;

            this.tbSearchInput.Focus();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (this.DataContext is CommandSearchVM viewModel)
            {
                // Losing activation closes the window through the view model's command, passing
                // the window as the parameter.
                viewModel.CloseWindowCommand.Execute(this);
            }
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only downward scrolling, where VerticalChange is positive, triggers loading, and
            // only while the view model reports icons as incomplete.
            if (e.VerticalChange > 0)
            {
                if (this.DataContext is CommandSearchVM viewModel && !viewModel.IconsFullyLoaded)
                {
                    viewModel.LoadAdditionalIcons();
                }
            }
        }

        private void MainView_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs on Loaded, when the window has a PresentationSource to convert coordinates
            // with.
            this.MoveToMousePosition();
        }

        private void MoveToMousePosition()
        {
            var presentationSource = PresentationSource.FromVisual(this);
            // MousePosition is in device pixels, and TransformFromDevice converts it to WPF units;
            // at 150% scaling, for example, a cursor at (300, 150) pixels becomes (200, 100).
            var transformFromDevice = presentationSource.CompositionTarget.TransformFromDevice;
            var mousePosition = transformFromDevice.Transform(this.GetMousePosition());

            // The window's top-left corner is placed at the cursor.
            this.Left = mousePosition.X;
            this.Top = mousePosition.Y;
        }

        public System.Windows.Point GetMousePosition()
        {
            var mousePosition = System.Windows.Forms.Control.MousePosition;
            
            return new System.Windows.Point(mousePosition.X, mousePosition.Y);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseWithinDragArea(e.GetPosition(this)))
            {
                this.DragMove();
            }
        }

        private bool IsMouseWithinDragArea(Point position)
        {
            // The drag strip is inclusive, in window coordinates: x from 20 to 745 and y from 0 to
            // 30. A press at (100, 10) drags the window; a press at (10, 10) or (100, 40) does
            // not.
            double startLeft = 20;
            double startRight =  745;
            double startTop = 0;
            double startBottom = 30;

            return position.X >= startLeft && position.X <= startRight && position.Y >= startTop && position.Y <= startBottom;
        }
    }
}
