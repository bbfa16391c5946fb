using VistaFolderBrowserDialog = Ookii.Dialogs.WinForms.VistaFolderBrowserDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace prileren.UI.Utils
{
    /// <summary>
    /// Диалог выбора папки (тот же, что в экспорте листов: Ookii VistaFolderBrowserDialog)
    /// </summary>
    public class ModernFolderDialog
    {
        public string SelectedPath { get; private set; }

        /// <summary>
        /// Показывает диалог; owner может быть null (диалог открывается поверх активного окна)
        /// </summary>
        public bool? ShowDialog(object owner)
        {
            // Disposal releases the dialog once the chosen path has been copied out.
            using (var dialog = new VistaFolderBrowserDialog())
            {
                if (dialog.ShowDialog() != DialogResult.OK) return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
