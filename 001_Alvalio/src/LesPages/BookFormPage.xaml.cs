/*
 * MAUI page whose XAML view binds to a newly created form view model.
 */
using Alvalio.ViewModels;
using Microsoft.Maui.Controls;

namespace Alvalio.LesPages;

public partial class BookFormPage : ContentPage
{
    public BookFormPage()
    {
        InitializeComponent();
        // Each page instance creates its own view model instance.
        BindingContext = new BookFormViewModel();
    }
}
