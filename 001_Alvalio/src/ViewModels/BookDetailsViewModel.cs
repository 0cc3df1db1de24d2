/*
 * Backs the book details page: whether the user owns the book, plus three commands that read the
 * extract, start a purchase or read the full book. Each command sets its own busy flag and clears
 * it in a finally block. Both reading paths end in OpenReaderAsync, which leaves the document in
 * PdfStreamHolder and pushes the reader page. The full book is kept encrypted under the app's data
 * folder, recorded in the local store, and reused on later reads.
 */
using System.Windows.Input;
using Alvalio.LesPages;
using Alvalio.Models;
using Alvalio.Services;
using MvvmHelpers.Commands;

namespace Alvalio.ViewModels;

public class BookDetailsViewModel : MvvmHelpers.BaseViewModel
{
    private readonly PurchaseService _purchaseService = new PurchaseService();
    private readonly LocalDatabaseService _localDatabase = new LocalDatabaseService();
    private bool _hasPurchased;
    private bool _isReadingExtract;
    private bool _isPurchasing;
    private bool _isReadingBook;

    public BookDetailsViewModel(Book book)
    {
        Book = book;
        ReadExtractCommand = new AsyncCommand(ReadExtractAsync);
        PurchaseBookCommand = new AsyncCommand(PurchaseBookAsync);
        ReadBookCommand = new AsyncCommand(ReadBookAsync);
    }

    public Book Book { get; }

    public bool HasPurchased { get => _hasPurchased; set => SetProperty(ref _hasPurchased, value); }
    public bool IsReadingExtract { get => _isReadingExtract; set => SetProperty(ref _isReadingExtract, value); }
    public bool IsPurchasing { get => _isPurchasing; set => SetProperty(ref _isPurchasing, value); }
    public bool IsReadingBook { get => _isReadingBook; set => SetProperty(ref _isReadingBook, value); }

    public ICommand ReadExtractCommand { get; }
    public ICommand PurchaseBookCommand { get; }
    public ICommand ReadBookCommand { get; }

    /// <summary>
    /// A copy in the local store for this user counts as bought; otherwise the server is asked.
    /// </summary>
    public async Task CheckIfPurchasedAsync()
    {
        var userId = Preferences.Get("UserId", string.Empty);
        // The || stops at a local copy, so a book already on the phone needs no server call;
        // UserId is empty when none is stored.
        HasPurchased = await _localDatabase.BookExistsForUserAsync(Book.Id, userId)
            || await _purchaseService.HasPurchasedAsync(Book.Id);
    }

    private async Task ReadExtractAsync()
    {
        if (string.IsNullOrEmpty(Book.ExtractUrl))
        {
            await Shell.Current.DisplayAlert("Erreur", "Aucun extrait n'est disponible pour ce livre.", "OK");
            return;
        }

        IsReadingExtract = true;
        try
        {
            using var client = new HttpClient();
            // The extract is fetched with a plain client and no token, so its address has to be
            // readable without logging in.
            var bytes = await client.GetByteArrayAsync(Book.ExtractUrl);
            await OpenReaderAsync(new MemoryStream(bytes));
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Erreur", "Impossible de charger l'extrait : " + ex.Message, "OK");
        }
        finally
        {
            IsReadingExtract = false;
        }
    }

    private async Task PurchaseBookAsync()
    {
        IsPurchasing = true;
        try
        {
            // InitiatePurchaseAsync turns every failure into null, so no catch is needed here, and
            // the finally block still clears the busy flag.
            var paymentUrl = await _purchaseService.InitiatePurchaseAsync(Book.Id);
            if (string.IsNullOrEmpty(paymentUrl))
            {
                await Shell.Current.DisplayAlert("Erreur", "Impossible de lancer le paiement.", "OK");
                return;
            }

            await Shell.Current.Navigation.PushAsync(new PaymentPage(paymentUrl));
        }
        finally
        {
            IsPurchasing = false;
        }
    }

    /// <summary>
    /// Opens the local encrypted copy; without one, the book is downloaded, encrypted into the
    /// app's data folder and recorded first.
    /// </summary>
    private async Task ReadBookAsync()
    {
        IsReadingBook = true;
        try
        {
            var userId = Preferences.Get("UserId", string.Empty);
            // A record whose file no longer exists is skipped, so a deleted file leads to a fresh
            // download.
            var local = (await _localDatabase.GetPurchasedBooksByUserAsync(userId))
                .FirstOrDefault(b => b.BookId == Book.Id && File.Exists(b.FilePath));

            if (local == null)
            {
                var bytes = await _purchaseService.DownloadBookAsync(Book.Id);
                // For user "u1" and book "b7", the file path is books/u1_b7.enc under the app's
                // data folder.
                local = new PurchasedBookLocal
                {
                    BookId = Book.Id,
                    UserId = userId,
                    Title = Book.Title,
                    AuthorName = Book.AuthorName,
                    CoverUrl = Book.CoverUrl,
                    FilePath = Path.Combine(FileSystem.AppDataDirectory, "books", $"{userId}_{Book.Id}.enc"),
                };
                // The file is written before the record is added, so a write that throws leaves no
                // record pointing at a missing file.
                await EncryptionService.EncryptAndSaveAsync(bytes, local.FilePath);
                await _localDatabase.AddBookAsync(local);
            }

            await OpenReaderAsync(await EncryptionService.DecryptAsync(local.FilePath));
        }
        catch (Exception ex)
        {
            // Download errors arrive as an HttpRequestException that carries the server's answer
            // text, which is shown here.
            await Shell.Current.DisplayAlert("Erreur", "Impossible d'ouvrir le livre : " + ex.Message, "OK");
        }
        finally
        {
            IsReadingBook = false;
        }
    }

    private static async Task OpenReaderAsync(MemoryStream stream)
    {
        // The holder is a single static slot, so it must be filled before the push, and each
        // opening replaces the last one.
        PdfStreamHolder.PdfStream = stream;
        await Shell.Current.Navigation.PushAsync(new BookReaderPage());
    }
}
