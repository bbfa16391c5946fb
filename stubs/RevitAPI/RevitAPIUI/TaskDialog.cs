// Stand-in for Autodesk Revit's API (RevitAPIUI.dll): TaskDialog. This is not Revit.
// Nothing is drawn: each dialog shown is recorded in TaskDialog.Shown (for tests to read) and printed to the console.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Yes = 6,
        Close = 8,
    }

    [Flags]
    public enum TaskDialogCommonButtons
    {
        Ok = 1,
        Yes = 2,
        Cancel = 8,
        Close = 32,
    }

    public partial class TaskDialog
    {
        private static readonly object Sync = new object();

        /// <summary>Stand-in helper: every dialog shown so far, in order.</summary>
        public static List<TaskDialog> Shown { get; } = new List<TaskDialog>();

        public TaskDialog(string title)
        {
            Title = title;
        }

        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogResult DefaultButton { get; set; }

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            return new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
        }

        /// <summary>Records and prints the dialog; the answer is the default button, else the first common button
        /// (Ok, Yes, Close, Cancel order), else Close, as when the user accepts what the dialog proposes.</summary>
        public TaskDialogResult Show()
        {
            lock (Sync) Shown.Add(this);
            Console.WriteLine("[TaskDialog] " + Title + ": " + MainInstruction +
                              (string.IsNullOrEmpty(MainContent) ? "" : Environment.NewLine + MainContent));

            if (DefaultButton != TaskDialogResult.None) return DefaultButton;
            if ((CommonButtons & TaskDialogCommonButtons.Ok) != 0) return TaskDialogResult.Ok;
            if ((CommonButtons & TaskDialogCommonButtons.Yes) != 0) return TaskDialogResult.Yes;
            if ((CommonButtons & TaskDialogCommonButtons.Close) != 0) return TaskDialogResult.Close;
            if ((CommonButtons & TaskDialogCommonButtons.Cancel) != 0) return TaskDialogResult.Cancel;
            return TaskDialogResult.Close;
        }
    }
}
