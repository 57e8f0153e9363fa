/*
 * Shows an element from a panel by itself in a borderless, maximized window and puts it back in
 * that panel when the window closes. Show takes the element out of its Panel and makes it the
 * window's content. Any key press or mouse button closes the window. The Closing handler then
 * clears Content and adds the element back to the same panel.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TalvaBex.View
{
    public class FullScreenWindow : Window
    {
        private FrameworkElement Element { get; set; }
        private FrameworkElement ElementParent { get; set; }

        public FullScreenWindow()
        {
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
            ResizeMode = ResizeMode.NoResize;

            Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));

            KeyDown += Event__KeyDown__Window;
            MouseDown += Event__MouseDown__Window;
            Closing += Event__Closing__Window;
        }

        public void Show(FrameworkElement element)
        {
            // If the element is null or its parent is not a Panel, such as a Border, the call does
            // nothing and no window appears.
            if (element != null && element.Parent is Panel panel)
            {
                Element = element;
                ElementParent = panel;

                panel.Children.Remove(Element);

                Content = Element;

                Show();
            }
        }

        private void Event__Closing__Window(object sender, CancelEventArgs args)
        {
            if (Element != null && ElementParent is Panel panel)
            {
                // Content must be cleared first, because WPF throws if an element that still has a
                // parent is added to another.
                Content = null;
                panel.Children.Add(Element);
            }
        }

        private void Event__KeyDown__Window(object sender, KeyEventArgs args)
        {
            Close();
        }

        private void Event__MouseDown__Window(object sender, MouseButtonEventArgs args)
        {
            Close();
        }
    }
}
