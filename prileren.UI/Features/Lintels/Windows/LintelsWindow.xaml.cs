using System.Windows;
using prileren.UI.Features.Lintels.ViewModels;

namespace prileren.UI.Features.Lintels.Windows;

/// <summary>
/// Немодальное окно расстановки перемычек: пользователь выбирает двери в модели, не закрывая окно.
/// </summary>
public partial class LintelsWindow : Window
{
    public LintelsWindow(LintelsViewModel viewModel)
    {
        InitializeComponent();
        // The window only binds to the view model, which does all the Revit work; that is why it
        // can stay open while doors are selected.
        DataContext = viewModel;
    }
}
