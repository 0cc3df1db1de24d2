/*
 * Lists the user's bought books each time the page appears, from the server or, when that gives
 * null, from the phone's store, and opens a book's details when it is tapped.
 */
using Alvalio.Models;
using Alvalio.Services;

namespace Alvalio.LesPages;

public partial class PurchasedBooksPage : ContentPage
{
    private readonly PurchaseService _purchaseService = new PurchaseService();

    public PurchasedBooksPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The server's list when it answers; offline, the books downloaded to this phone.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        var books = await _purchaseService.GetMyBooksAsync();
        // Null comes from any failed request or error status, not only from being offline; an
        // empty list from the server is shown as empty.
        if (books == null)
        {
            var userId = Preferences.Get("UserId", string.Empty);
            var localDatabase = new LocalDatabaseService();
            await localDatabase.RemoveDuplicateBooksForUserAsync(userId);
            books = (await localDatabase.GetPurchasedBooksByUserAsync(userId))
                .Select(b => new Book { Id = b.BookId, Title = b.Title, AuthorName = b.AuthorName, CoverUrl = b.CoverUrl })
                .ToList();
        }

        // Keeps the first book for each Id, so two entries with Id "b1" show as a single row.
        BooksCollectionView.ItemsSource = books.GroupBy(b => b.Id).Select(g => g.First()).ToList();
    }

    private async void OnBookTapped(object sender, EventArgs e)
    {
        if (sender is VisualElement element && element.BindingContext is Book book)
        {
            await Navigation.PushAsync(new BookDetailsPage(book));
        }
    }
}
