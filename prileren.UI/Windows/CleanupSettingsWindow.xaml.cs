using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Newtonsoft.Json;
using prileren.Core.Models;

namespace prileren.UI.Windows
{
    /// <summary>
    /// Настройки очистки RVT для передачи. Правки идут в копию и переносятся в настройки профиля только по OK.
    /// </summary>
    public partial class CleanupSettingsWindow : Window
    {
        private readonly TransmitSettings _settings;
        private readonly TransmitSettings _editCopy;

        public CleanupSettingsWindow(TransmitSettings settings)
        {
            // The owner is the window active at construction time, or null if none is active.
            Owner = PresentationSource.CurrentSources.OfType<HwndSource>().Select(s => s.RootVisual).OfType<Window>().FirstOrDefault(w => w.IsActive);
            InitializeComponent();
            _settings = settings;
            // A JSON round-trip gives a separate copy for the bindings. Only members Json.NET
            // serializes carry over.
            _editCopy = JsonConvert.DeserializeObject<TransmitSettings>(JsonConvert.SerializeObject(settings));
            DataContext = _editCopy;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // Writes into the existing _settings instance, so code holding a reference to it sees
            // the new values.
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(_editCopy), _settings);
            DialogResult = true;
            Close();
        }
    }
}
