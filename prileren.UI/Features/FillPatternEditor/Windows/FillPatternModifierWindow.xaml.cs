/*
 * Sets the given view model as the window's DataContext and closes the window whenever the view
 * model raises RequestClose.
 */
using System.Windows;
using prileren.UI.Features.FillPatternEditor.ViewModels;

namespace prileren.UI.Features.FillPatternEditor.Windows;

public partial class FillPatternModifierWindow : Window
{
    public FillPatternModifierWindow(FillPatternModifierViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.RequestClose += Close;
    }
}
