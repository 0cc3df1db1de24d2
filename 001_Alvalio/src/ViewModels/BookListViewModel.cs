/*
 * Holds every book from the service and shows the ones that match the search text in one
 * observable list.
 */
using System.Collections.ObjectModel;
using Alvalio.Models;
using Alvalio.Services;

namespace Alvalio.ViewModels;

public class BookListViewModel : MvvmHelpers.BaseViewModel
{
    private readonly BookService _bookService = new BookService();
    private List<Book> _allBooks = new();
    private string _searchText = string.Empty;

    public ObservableCollection<Book> FilteredBooks { get; } = new();

    public async Task LoadBooksAsync()
    {
        _allBooks = await _bookService.GetAllBooksAsync();
        // Reapplies the last search, so a reload keeps the current filter.
        FilterBooks(_searchText);
    }

    /// <summary>
    /// Keeps the books whose title or author holds the text, in any case; an empty text keeps all.
    /// </summary>
    public void FilterBooks(string text)
    {
        _searchText = text ?? string.Empty;
        // The text is trimmed before matching, so " rom " matches the title "Roman", while a null
        // title or author never matches.
        var books = _allBooks.Where(b => string.IsNullOrWhiteSpace(_searchText)
            || (b.Title?.Contains(_searchText.Trim(), StringComparison.OrdinalIgnoreCase) ?? false)
            || (b.AuthorName?.Contains(_searchText.Trim(), StringComparison.OrdinalIgnoreCase) ?? false));

        // Clearing and refilling keeps the same collection instance the view is bound to.
        FilteredBooks.Clear();
        foreach (var book in books)
            FilteredBooks.Add(book);
    }
}
