/*
 * Fills AuthorBooks with the books from BookService.GetBooksByAuthorAsync, keeping one book per Id
 * and filling in each book's sales count and revenue from PurchaseService. LoadAuthorBooks does
 * the fetch inside ConnectivityService.ExecuteWithNetworkCheckAsync and toggles IsLoading around
 * it. A successful load with results makes later calls return early until ReloadBooksAsync resets
 * the flag. The edit and delete commands act on a single Book: edit navigates to the "editbook"
 * route with the book attached, and delete asks for confirmation, deletes through the service and
 * drops the matching entry locally.
 */
using MvvmHelpers;
using MvvmHelpers.Commands;
using Alvalio.Models;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;
using Alvalio.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System.Linq;
namespace Alvalio.ViewModels;

public class AuthorLibraryViewModel : MvvmHelpers.BaseViewModel
{
    private readonly BookService _bookService;
    public ObservableCollection<Book> AuthorBooks { get; set; }= [];
    /// <summary>
    /// Set only after a load completes without throwing; a load that returned no books still allows
    /// the next call to fetch again.
    /// </summary>
    private bool _hasLoaded; 
    public ICommand EditBookCommand { get; }
    public ICommand DeleteBookCommand { get; }
    private readonly PurchaseService _purchaseService;

    private bool _isLoading;
    public bool IsLoading
    {
        get => _isLoading;
        set => SetProperty(ref _isLoading, value);
    }

    public AuthorLibraryViewModel()
    {
        _bookService = new BookService();
        _purchaseService = new PurchaseService();

        // Starts true and is set false only in the finally block of a load run.
        IsLoading = true;

        EditBookCommand = new AsyncCommand<Book>(EditBook);
        DeleteBookCommand = new AsyncCommand<Book>(DeleteBook);
    }

    public async Task LoadAuthorBooks()
    {
        if (_hasLoaded && AuthorBooks.Count > 0)
            return;
        await ConnectivityService.ExecuteWithNetworkCheckAsync(async () =>
        {
            try
            {
                IsLoading = true;
                var books = await _bookService.GetBooksByAuthorAsync();

                // Clearing first makes a reload replace the list instead of appending to it.
                if (AuthorBooks.Count > 0)
                {
                    AuthorBooks.Clear();
                }

                // Supprimer les doublons
                var distinctBooks = books
                    .GroupBy(b => b.Id)
                    .Select(g => g.First())
                    .ToList();

                // Ajouter les statistiques de vente pour chaque livre
                foreach (var book in distinctBooks)
                {
                    // Two awaited calls per book run one after another, so five books make ten
                    // sequential service calls.
                    book.SalesCount = await _purchaseService.GetBookSalesAsync(book.Id);
                    book.Revenue = await _purchaseService.GetBookRevenueAsync(book.Id);

                    if (!AuthorBooks.Any(b => b.Id == book.Id))
                    {
                        AuthorBooks.Add(book);
                    }
                }

                _hasLoaded = true;
            }
            catch (Exception ex)
            {
                // The error is only logged; books added before the failure stay in the list and
                // _hasLoaded stays false.
                Debug.WriteLine($"Erreur lors de la récupération des livres : {ex.Message}");
            }
            finally
            {
                IsLoading = false;
            }
        });
    }

    public async Task ReloadBooksAsync()
    {
        // Clearing the flag bypasses the early return even when AuthorBooks already holds items.
        _hasLoaded = false;
        await LoadAuthorBooks();
    }

    private async Task EditBook(Book book)
    {
        await Shell.Current.GoToAsync("editbook", true, new Dictionary<string, object>
        {
            { "SelectedBook", book } // ➜ Envoi du livre en paramètre
        });
    }

    private async Task DeleteBook(Book book)
    {
        await ConnectivityService.ExecuteWithNetworkCheckAsync(async () =>
        {

            bool confirm = await Shell.Current.DisplayAlert("Confirmation", "Voulez-vous supprimer ce livre ?", "Oui", "Non");
            if (!confirm)
                return;

            bool isDeleted = await _bookService.DeleteBookAsync(book.Id);

            if (isDeleted)
            {
                // Matching by Id removes the list's own instance even if the command passed a
                // different object with the same Id.
                var bookToRemove = AuthorBooks.FirstOrDefault(b => b.Id == book.Id);
                if (bookToRemove != null)
                {
                    AuthorBooks.Remove(bookToRemove);
                }

                await Shell.Current.DisplayAlert("Succès", "Le livre a été supprimé.", "OK");
            }
            else
            {
                await Shell.Current.DisplayAlert("Erreur", "La suppression a échoué.", "OK");
            }
        });
    }

}
