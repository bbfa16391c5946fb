// Stand-in for Ookii.Dialogs.WinForms.VistaFolderBrowserDialog (the package is not served here):
// only the members the project calls, handing on to WinForms' FolderBrowserDialog.
using System;
using System.Windows.Forms;

namespace Ookii.Dialogs.WinForms
{
    public class VistaFolderBrowserDialog : IDisposable
    {
        private readonly FolderBrowserDialog _dialog = new FolderBrowserDialog();

        public string SelectedPath => _dialog.SelectedPath;

        public DialogResult ShowDialog() => _dialog.ShowDialog();

        public void Dispose() => _dialog.Dispose();
    }
}
