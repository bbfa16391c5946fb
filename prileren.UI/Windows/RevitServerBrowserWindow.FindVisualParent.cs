using System.Windows;
using System.Windows.Media;

namespace prileren.UI.Windows
{
    public partial class RevitServerBrowserWindow
    {
        /// <summary>
        /// Ищет ближайший элемент заданного типа, начиная с самого элемента и вверх по визуальному дереву
        /// </summary>
        private static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            // Starts at the element itself, so a match on the clicked element returns it. Visual
            // and Visual3D follow the visual tree. Content elements fall back to the logical tree.
            // Returns null if no match is found.
            var current = child;
            while (current != null && !(current is T))
            {
                current = current is Visual || current is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
            }
            return current as T;
        }
    }
}
