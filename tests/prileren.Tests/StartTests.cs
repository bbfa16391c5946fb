/*
 * Tests add-in startup. Without a license, App.OnStartup still returns Succeeded but shows a
 * license dialog, creates no ribbon tab and logs that. Every command class named by a ribbon
 * button must exist in the add-in assembly and implement IExternalCommand, and the no-document
 * availability class must implement IExternalCommandAvailability.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.UI;
using prileren.Core;
using prileren.Revit;
using Xunit;

namespace prileren.Tests
{
    public class StartTests : TempAppData
    {
        // The command classes the ribbon buttons name (Ribbon/RibbonBuilder.cs, RibbonBuilder.Buttons.cs).
        private static readonly string[] ButtonCommands =
        {
            "ModelExportCommand", "ModelCleanupCommand", "SheetExportCommand", "CopySheetsCommand", "CopyViewsCommand",
            "RenumberSheetsCommand", "FilterCopyCommand", "RowHeightFixCommand", "LintelsCommand",
            "FillPatternModifierCommand", "RoomFinishCmd", "RoomListCmd", "RoomFinishScheduleCmd", "FeedbackCommand"
        };

        [Fact]
        public void StartWithoutLicense_ShowsStatusAndCreatesNoTab()
        {
            // The ribbon is static and is cleared first. TaskDialog.Shown keeps growing across
            // tests, so only dialogs added after the recorded count are checked.
            UIControlledApplication.ResetRibbon();
            int shown = TaskDialog.Shown.Count;

            Assert.Equal(Result.Succeeded, new App().OnStartup(new UIControlledApplication()));

            var dialog = TaskDialog.Shown.Skip(shown).Single();
            Assert.Equal("bim-helper — лицензия", dialog.Title);
            Assert.Equal("Требуется активация лицензии", dialog.MainInstruction);
            Assert.Empty(UIControlledApplication.RibbonTabs);
            Assert.Contains("Лента не создана", File.ReadAllText(AppPaths.DebugLog));
        }

        [Fact]
        public void EveryRibbonButtonNamesAnExternalCommand()
        {
            var revit = typeof(App).Assembly;
            foreach (string name in ButtonCommands)
            {
                // GetType returns null for an unknown name, and the assertion then fails with that
                // command name as its message.
                var type = revit.GetType("prileren.Revit.Commands." + name);
                // GetInterfaces, not IsAssignableFrom: that loads the field types, and some are WPF windows (no WPF in Mono).
                Assert.True(type != null && type.GetInterfaces().Contains(typeof(IExternalCommand)), name);
            }
            // With throwOnError true, a missing availability class throws rather than returning
            // null.
            Assert.Contains(typeof(IExternalCommandAvailability),
                revit.GetType("prileren.Revit.Availability.NoDocumentAvailability", true).GetInterfaces());
        }
    }
}
