/*
 * Backs the add-book form: three pick commands store the chosen files and show their names, and
 * the add command checks the title, the price and the book file before uploading. The cover and
 * extract are optional and are sent as null when not picked. A saved book returns to the library
 * and reloads it; a refused one leaves the form as it is, with no alert.
 */
using System.Globalization;
using System.Windows.Input;
using Alvalio.Models;
using Alvalio.Services;
using MvvmHelpers.Commands;

namespace Alvalio.ViewModels;

/// <summary>
/// The add form: the book's fields and its three files picked on the phone.
/// </summary>
public class BookFormViewModel : BookFilesViewModel
{
    private readonly BookService _bookService = new BookService();
    private string _authorName;
    private string _description;
    private string _price;
    private string _coverUrl;
    private string _fileUrl;
    private string _extractFileUrl;
    /// <summary>
    /// The picked files are kept until the upload, while the Url properties hold only their names
    /// for display.
    /// </summary>
    private FileResult? _coverFile;
    private FileResult? _bookFile;
    private FileResult? _extractFile;

    public BookFormViewModel()
    {
        // Cancelling the picker gives null, so ?? keeps the earlier pick instead of clearing it.
        SelectCoverFileCommand = new AsyncCommand(async () => { _coverFile = await PickFileAsync("Image de couverture") ?? _coverFile; CoverUrl = _coverFile?.FileName; });
        SelectBookFileCommand = new AsyncCommand(async () => { _bookFile = await PickFileAsync("Fichier PDF du livre") ?? _bookFile; FileUrl = _bookFile?.FileName; });
        SelectExtractFileCommand = new AsyncCommand(async () => { _extractFile = await PickFileAsync("Extrait du livre") ?? _extractFile; ExtractFileUrl = _extractFile?.FileName; });
        AddBookCommand = new AsyncCommand(AddBookAsync);
    }

    public string AuthorName { get => _authorName; set => SetProperty(ref _authorName, value); }
    public string Description { get => _description; set => SetProperty(ref _description, value); }
    public string Price { get => _price; set => SetProperty(ref _price, value); }
    public string CoverUrl { get => _coverUrl; set => SetProperty(ref _coverUrl, value); }
    public string FileUrl { get => _fileUrl; set => SetProperty(ref _fileUrl, value); }
    public string ExtractFileUrl { get => _extractFileUrl; set => SetProperty(ref _extractFileUrl, value); }

    public ICommand SelectCoverFileCommand { get; }
    public ICommand SelectBookFileCommand { get; }
    public ICommand SelectExtractFileCommand { get; }
    public ICommand AddBookCommand { get; }

    /// <summary>
    /// A price typed with a comma or a point; blank is free.
    /// </summary>
    private static bool TryParsePrice(string? text, out decimal price)
    {
        price = 0;
        // Blank text passes with a price of 0; "12,50" becomes "12.50" and parses to 12.50; "-3"
        // parses but fails the non-negative check.
        return string.IsNullOrWhiteSpace(text)
            || (decimal.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out price) && price >= 0);
    }

    private async Task AddBookAsync()
    {
        if (string.IsNullOrWhiteSpace(Title))
        {
            await Shell.Current.DisplayAlert("Erreur", "Le titre du livre est obligatoire.", "OK");
            return;
        }

        // The checks run in this order and stop at the first failure, before the busy state is set
        // or any file is opened.
        if (!TryParsePrice(Price, out var price))
        {
            await Shell.Current.DisplayAlert("Erreur", "Le prix doit être un nombre positif.", "OK");
            return;
        }

        if (_bookFile == null)
        {
            await Shell.Current.DisplayAlert("Erreur", "Sélectionnez le fichier PDF du livre.", "OK");
            return;
        }

        // The IsLoading setter also raises IsNotLoading, so both busy properties change together.
        IsLoading = true;
        try
        {
            var book = new BookUploadModel
            {
                Title = Title.Trim(),
                Description = Description,
                AuthorName = AuthorName,
                Price = price,
                BookFile = Open(_bookFile),
                ExtractFile = Open(_extractFile),
                CoverFile = Open(_coverFile),
            };

            // A missing token is sent as an empty string rather than null.
            if (await _bookService.AddBookAsync(book, await SecureStorage.GetAsync("UserToken") ?? string.Empty))
                await ReturnToLibraryAsync("Le livre a été ajouté.");
        }
        finally
        {
            IsLoading = false;
        }
    }
}
