/*
 * Shows the books of one author, whose id arrives as the Shell query parameter "authorId". Setting
 * AuthorId starts a load without awaiting it. OnAppearing parses the current Shell location query
 * itself only when no id was set, so the two paths do not both load. LoadAsync fills the bound
 * Books collection and raises change notifications for IsBusy and EmptyMessage by hand, because
 * those are plain auto-properties. A row button pushes a details page for its book.
 */
using System.Collections.ObjectModel;
using System.Net.Http.Json;
using Alvalio.Models;

namespace Alvalio.LesPages;

[QueryProperty(nameof(AuthorId), "authorId")]
public partial class PublicAuthorCatalogPage : ContentPage
{
    public ObservableCollection<Book> Books { get; } = new();
    /// <summary>
    /// Hides Page.IsBusy, so bindings named IsBusy read this value through the OnPropertyChanged
    /// calls in LoadAsync.
    /// </summary>
    public new bool IsBusy { get; set; }
    public string EmptyMessage { get; set; } = "Chargement...";

    public string AuthorId
    {
        get => _authorId;
        set
        {
            _authorId = value;
            // The returned task is discarded, which is workable because LoadAsync catches its own
            // exceptions and reports them in EmptyMessage and an alert.
            _ = LoadAsync(_authorId);
        }
    }

    private readonly Alvalio.Services.BookService _bookService = new();
    private string _authorId = string.Empty;

    public PublicAuthorCatalogPage()
    {
        InitializeComponent();
        BindingContext = this;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (string.IsNullOrWhiteSpace(_authorId))
        {
            try
            {
                var loc = Shell.Current?.CurrentState?.Location?.Query ?? string.Empty;
                if (!string.IsNullOrEmpty(loc))
                {
                    // For "?authorId=a%20b&x=1" the parts are "authorId=a%20b" and "x=1", and the
                    // first match gives "a b"; splitting with a limit of 2 keeps any '=' inside a
                    // value.
                    var parts = loc.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries);
                    foreach (var p in parts)
                    {
                        var kv = p.Split('=', 2);
                        if (kv.Length == 2 && kv[0] == "authorId")
                        {
                            _authorId = Uri.UnescapeDataString(kv[1]);
                            break;
                        }
                    }
                }
            }
            catch { }

            if (!string.IsNullOrWhiteSpace(_authorId))
                await LoadAsync(_authorId);
        }
    }

    private async Task LoadAsync(string authorId)
    {
        if (string.IsNullOrWhiteSpace(authorId))
        {
            EmptyMessage = "Auteur introuvable.";
            OnPropertyChanged(nameof(EmptyMessage));
            return;
        }

        try
        {
            IsBusy = true;
            OnPropertyChanged(nameof(IsBusy));
            EmptyMessage = "Chargement...";
            OnPropertyChanged(nameof(EmptyMessage));

            var list = await _bookService.GetBooksByAuthorPublicAsync(authorId);
            // Clearing happens only after the fetch returns, so a failed fetch leaves the previous
            // books on screen.
            Books.Clear();
            if (list != null)
            {
                foreach (var b in list)
                    Books.Add(b);
            }

            if (Books.Count == 0)
            {
                EmptyMessage = "Aucun livre trouvé pour cet auteur.";
                OnPropertyChanged(nameof(EmptyMessage));
            }
        }
        catch (Exception)
        {
            EmptyMessage = "Erreur lors du chargement.";
            OnPropertyChanged(nameof(EmptyMessage));
            await DisplayAlert("Erreur", "Impossible de charger le catalogue de l'auteur.", "OK");
        }
        finally
        {
            IsBusy = false;
            OnPropertyChanged(nameof(IsBusy));
        }
    }

    private async void OnOpenDetails(object sender, EventArgs e)
    {
        // Each row's button inherits the row's Book as its BindingContext, which identifies the
        // book to open.
        if (sender is not Button btn) return;
        var book = btn.BindingContext as Book;
        if (book == null) return;

        try
        {
            await Shell.Current.Navigation.PushAsync(new Alvalio.LesPages.BookDetailsPage(book));
        }
        catch (Exception)
        {
        }
    }
}
