/*
 * Lists books from a view model in a grid, filters them from a search box and opens a details page
 * when a book is tapped. Each time the page appears it sets a loading flag, awaits the view
 * model's load and then clears the flag. UpdateUIState reads that flag and the filtered collection
 * to show only one of the spinner, the list or the no-results label. Resizing changes the grid's
 * column count to suit the width.
 */
using Microsoft.Maui.Controls;
using Alvalio.ViewModels;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.ApplicationModel;
namespace Alvalio.LesPages;

public partial class BooksListPage : ContentPage
{
    private readonly BookListViewModel _viewModel;
    /// <summary>
    /// Starts true to match the loading visibility set in the constructor, and UpdateUIState gives
    /// it priority over any data.
    /// </summary>
    private bool _isLoading = true;

    public BooksListPage()
    {
        InitializeComponent();
        _viewModel = new BookListViewModel();
        BindingContext = _viewModel;

        // Par défaut, on cache tout pendant le chargement
        BooksCollectionView.IsVisible = false;
        NoResultsLabel.IsVisible = false;
        LoadingIndicator.IsVisible = true;
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior
        {
            IsEnabled = true,
            Command = new Command(async () => await Shell.Current.GoToAsync(".."))
        });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            // The load runs on every appearance, including a return from the details page, so the
            // spinner shows again each time.
            _isLoading = true;
            UpdateUIState();

            await _viewModel.LoadBooksAsync();

            _isLoading = false;
            UpdateUIState();
        }
        catch (Exception ex)
        {
            // The flag is cleared before the alert, so the spinner hides and the list or the
            // no-results label shows.
            _isLoading = false;
            UpdateUIState();
            await Shell.Current.DisplayAlert("Erreur au chargement", ex.Message, "OK");
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        var layout = BooksCollectionView.ItemsLayout as GridItemsLayout;
        if (layout == null)
            return;

        // The checks are strict, so a width of 500 gives 2 columns and 900 gives 3.
        int span;
        if (width < 500)
            span = 1;
        else if (width < 800)
            span = 2;
        else
            span = 3;

        // Assigning only on a change avoids extra layout work on repeated size passes.
        if (layout.Span != span)
            layout.Span = span;
    }


    private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
    {
        // Filtering and the visibility update run together in one main-thread callback, so the
        // label matches the newly filtered list.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _viewModel.FilterBooks(e.NewTextValue);
            UpdateUIState();
        });
    }

    private void UpdateUIState()
    {
        // Priorité au chargement
        if (_isLoading)
        {
            LoadingIndicator.IsVisible = true;
            BooksCollectionView.IsVisible = false;
            NoResultsLabel.IsVisible = false;
            return;
        }

        // Une fois chargé, on affiche soit la liste soit un message
        var shouldShowData = _viewModel.FilteredBooks != null && _viewModel.FilteredBooks.Any();
        BooksCollectionView.IsVisible = shouldShowData;
        NoResultsLabel.IsVisible = !shouldShowData;
        LoadingIndicator.IsVisible = false;
    }

    private async void OnBookTapped(object sender, EventArgs e)
    {
        // Only taps on an element bound to a Book open the details page, and other taps are
        // ignored.
        if (sender is VisualElement element && element.BindingContext is Models.Book book)
        {
            await Navigation.PushAsync(new BookDetailsPage(book));
        }
    }
}
