using System.Windows;
using System.Windows.Media;

namespace prileren.UI.Windows
{
    public partial class SheetExportWindow
    {
        /// <summary>
        /// Ищет ближайшего предка заданного типа в визуальном дереве
        /// </summary>
        private T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            // Starts at the parent, so the child itself never matches. Only the visual tree is
            // walked. Returns null if no match is found.
            var current = child == null ? null : VisualTreeHelper.GetParent(child);
            while (current != null && !(current is T))
            {
                current = VisualTreeHelper.GetParent(current);
            }
            return current as T;
        }
    }
}
