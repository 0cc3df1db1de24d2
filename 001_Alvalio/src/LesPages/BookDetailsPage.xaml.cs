/*
 * Shows one book's details: the constructor wraps the book in a view model used as binding
 * context, appearing triggers a purchase check, and the share button sends a link built from the
 * book to the platform share sheet.
 */
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Alvalio.Models;
using Alvalio.Services;
using Alvalio.ViewModels;

namespace Alvalio.LesPages;

public partial class BookDetailsPage : ContentPage
{
    public BookDetailsPage(Book book)
    {
        InitializeComponent();
        BindingContext = new BookDetailsViewModel(book);
    }

    protected override async void OnAppearing()
    {
        // Both base.OnAppearing and the purchase check sit inside the callback given to the
        // network-check helper, so whether they run depends on that helper.
        await ConnectivityService.ExecuteWithNetworkCheckAsync(async () =>
        {
            base.OnAppearing();
            if (BindingContext is BookDetailsViewModel viewModel)
            {
                await viewModel.CheckIfPurchasedAsync();
            }
        });
    }

    private async void OnShareClicked(object sender, EventArgs e)
    {
        // If the binding context is not this view model, the click does nothing.
        if (BindingContext is BookDetailsViewModel viewModel)
        {
            var book = viewModel.Book;

            // Crée un lien de partage
            string shareUrl = $"https://library.example/share/book/{book.Id}";
            // The title goes in quotes, with the link on its own line.
            string message = $"📚 Découvrez ce livre \"{book.Title}\" sur Alvalio :\n{shareUrl}";

            await Share.Default.RequestAsync(new ShareTextRequest
            {
                Text = message,
                Title = "Partager un livre Alvalio"
            });
        }
    }
}
