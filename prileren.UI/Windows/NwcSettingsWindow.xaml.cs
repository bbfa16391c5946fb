using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace prileren.UI.Windows
{
    /// <summary>
    /// Настройки экспорта NWC выбранного профиля (DataContext — ProjectProfile)
    /// </summary>
    public partial class NwcSettingsWindow : Window
    {
        /// <summary>
        /// Owner is null if no window is active at construction time.
        /// </summary>
        public NwcSettingsWindow()
        {
            // Владелец — активное окно экспорта моделей
            Owner = PresentationSource.CurrentSources.OfType<HwndSource>().Select(s => s.RootVisual).OfType<Window>().FirstOrDefault(w => w.IsActive);
            InitializeComponent();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // Edits go straight to the profile. This only sets the dialog result.
            DialogResult = true;
            Close();
        }
    }
}
