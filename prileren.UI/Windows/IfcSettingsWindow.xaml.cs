using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace prileren.UI.Windows
{
    /// <summary>
    /// Настройки экспорта IFC выбранного профиля (DataContext — ProjectProfile).
    /// Выбор файлов наборов свойств и таблицы сопоставления — команды BatchExportViewModel из окна-владельца.
    /// </summary>
    public partial class IfcSettingsWindow : Window
    {
        /// <summary>
        /// If no window is active, Owner stays null and bindings to Owner.DataContext find nothing.
        /// </summary>
        public IfcSettingsWindow()
        {
            // Владелец — активное окно экспорта моделей (до InitializeComponent: привязки берут Owner.DataContext)
            Owner = PresentationSource.CurrentSources.OfType<HwndSource>().Select(s => s.RootVisual).OfType<Window>().FirstOrDefault(w => w.IsActive);
            InitializeComponent();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // The profile is bound directly, so nothing here reverts edits when the window closes
            // another way.
            DialogResult = true;
            Close();
        }
    }
}
