/*
 * Backs the edit-book form: three pick commands store replacement files and show their names, and
 * the update command sends the book's current fields along with any picked files. Files that were
 * not picked go as null, so the server keeps the stored ones. Success shows an alert, pops back to
 * the library and reloads it; failure shows an error alert.
 */
using System.Windows.Input;
using Alvalio.Models;
using Alvalio.Services;
using MvvmHelpers.Commands;

namespace Alvalio.ViewModels;

/// <summary>
/// The edit form: the book's fields, bound straight to the book, and the files to replace; a file
/// not picked keeps the stored one.
/// </summary>
public class EditBookViewModel : BookFilesViewModel
{
    private readonly BookService _bookService = new BookService();
    private string _bookFileName;
    private string _extractFileName;
    private string _coverFileName;
    private FileResult? _bookFile;
    private FileResult? _extractFile;
    private FileResult? _coverFile;

    public EditBookViewModel(Book book)
    {
        Book = book;
        // A cancelled picker gives null, so ?? keeps the earlier pick instead of clearing it.
        PickBookFileCommand = new AsyncCommand(async () => { _bookFile = await PickFileAsync("Fichier PDF du livre") ?? _bookFile; BookFileName = _bookFile?.FileName; });
        PickExtractFileCommand = new AsyncCommand(async () => { _extractFile = await PickFileAsync("Extrait du livre") ?? _extractFile; ExtractFileName = _extractFile?.FileName; });
        PickCoverFileCommand = new AsyncCommand(async () => { _coverFile = await PickFileAsync("Image de couverture") ?? _coverFile; CoverFileName = _coverFile?.FileName; });
        UpdateBookCommand = new AsyncCommand(UpdateBookAsync);
    }

    public Book Book { get; }

    public string BookFileName { get => _bookFileName; set => SetProperty(ref _bookFileName, value); }
    public string ExtractFileName { get => _extractFileName; set => SetProperty(ref _extractFileName, value); }
    public string CoverFileName { get => _coverFileName; set => SetProperty(ref _coverFileName, value); }

    public ICommand PickBookFileCommand { get; }
    public ICommand PickExtractFileCommand { get; }
    public ICommand PickCoverFileCommand { get; }
    public ICommand UpdateBookCommand { get; }

    private async Task UpdateBookAsync()
    {
        // Only the title is checked here; the price is already a decimal on the book, so it needs
        // no parsing.
        if (string.IsNullOrWhiteSpace(Book.Title))
        {
            await Shell.Current.DisplayAlert("Erreur", "Le titre du livre est obligatoire.", "OK");
            return;
        }

        // The IsLoading setter also raises IsNotLoading, so both busy properties change together
        // while saving.
        IsLoading = true;
        try
        {
            // The title is trimmed only in what is sent; the book object itself keeps the
            // untrimmed text.
            var update = new BookUpdateModel
            {
                Id = Book.Id,
                Title = Book.Title.Trim(),
                Description = Book.Description,
                AuthorName = Book.AuthorName,
                Price = Book.Price,
                BookFile = Open(_bookFile),
                ExtractFile = Open(_extractFile),
                CoverFile = Open(_coverFile),
            };

            if (await _bookService.UpdateBookAsync(update))
                await ReturnToLibraryAsync("Le livre a été modifié.");
            else
                await Shell.Current.DisplayAlert("Erreur", "La modification a échoué.", "OK");
        }
        finally
        {
            // Cleared in finally, so an exception from the service still ends the busy state.
            IsLoading = false;
        }
    }
}
