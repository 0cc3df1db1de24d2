/*
 * Drives the reader's screens end to end through AppHost: each test builds a backend holding an
 * author's two books and a logged-in reader, then taps, types and waits on the phone's visible
 * texts and pages. The helpers chain in order. ReaderWithBooks sets up the backend and the
 * logged-in reader, and OpenDetailsOf goes from the reader's home through the catalogue to a
 * book's details. From there Pay buys the book and lands on the purchased books, and ReadDocument
 * returns the bytes the PDF viewer was given.
 */
namespace Tests;

/// <summary>The reader's jobs, driven on the phone stand-in, logged in as a reader.</summary>
public class ReaderTests
{
    /// <summary>
    /// Title of the page waited for whenever a book is opened, whether from the catalogue, the
    /// purchased list or a shared link.
    /// </summary>
    const string Details = "Détails du livre";

    /// <summary>An author's two books on the backend, and the app logged in as a reader.</summary>
    static async Task<(AppHost App, string AuthorToken, string FirstId)> ReaderWithBooks()
    {
        var app = new AppHost();
        var author = await app.Backend.Account("author@example.sn", "Auteur");
        var first = await app.Backend.AddBook(author, "Contes du fleuve", 1500);
        await app.Backend.AddBook(author, "Voyage à Saint-Louis", 2000);
        // The reader is created after the author, and the shared-link test takes the store's first
        // and last users as author and reader.
        await app.Backend.Account("reader@example.sn", "Lecteur", phone: "2");
        await app.LogIn("reader@example.sn");
        await app.UntilPage("Page d'accueil lecteur");
        // The author's token serves backend calls made as the author, and the first book's id
        // serves payments and share links.
        return (app, author, first);
    }

    /// <summary>
    /// True when any button among the current elements has exactly this text; it is used both to
    /// wait for buttons and to check which ones are shown.
    /// </summary>
    static bool Shows(AppHost app, string button) => app.Phone.Elements().OfType<Button>().Any(b => b.Text == button);

    static async Task OpenDetailsOf(AppHost app, string title)
    {
        app.Tap("Acheter un livre");
        await app.UntilText(title);
        app.Tap(title);
        await app.UntilPage(Details);
        // The details page shows either the buy or the read button depending on ownership, so
        // waiting for either lets callers then check which one appeared.
        await AppHost.Until(() => Shows(app, "Acheter le livre") || Shows(app, "Lire le livre"), "the details' buttons");
    }

    /// <summary>The reader's document, once its viewer holds it.</summary>
    static async Task<byte[]> ReadDocument(AppHost app)
    {
        await app.UntilPage("Lecture du Livre");
        var viewer = app.Phone.CurrentPage!.FindByName<Syncfusion.Maui.PdfViewer.SfPdfViewer>("PdfViewer");
        // The stream may be set later than the page appears, so the test polls for it.
        await AppHost.Until(() => viewer.DocumentStream != null, "the viewer's document");
        // The cast requires the viewer to hold a MemoryStream; ToArray copies its whole content
        // whatever the stream's position.
        return ((MemoryStream)viewer.DocumentStream!).ToArray();
    }

    static async Task Pay(AppHost app, string bookId)
    {
        app.Tap("Acheter le livre");
        await app.UntilPage("Paiement en ligne");
        // Waits until the web view has loaded a URL containing the pay path.
        await AppHost.Until(() => app.Phone.WebNavigations.Any(u => u.Contains("/pay/")), "the payment page");
        // Before the store marks the purchase paid, the web view has not reached the app's return
        // link.
        Assert.DoesNotContain("alvalio://merci", app.Phone.WebNavigations);
        // Marks the purchase paid directly in the backend's store rather than through a real
        // payment.
        app.Backend.Store.MarkPaid("reader@example.sn", bookId);
        await app.UntilAlert("Le paiement a été effectué avec succès.");
        // After a successful payment the app moves on to the purchased books page.
        await app.UntilPage("Mes livres");
    }

    [Fact]
    public async Task TheCatalogueListsAndFiltersTheBooks()
    {
        var (app, _, _) = await ReaderWithBooks();
        // Disposes the app when the test ends, even when an assertion fails.
        await using var _app = app;
        app.Tap("Acheter un livre");
        await app.UntilText("Voyage à Saint-Louis");
        Assert.Contains("Contes du fleuve", app.Texts);
        Assert.Contains("Prix : 2000 FCFA", app.Texts);
        Assert.Contains("Auteur : Awa Diop", app.Texts);
        // Typing in the search field narrows the list by title, so the other title must disappear.
        app.Type("Rechercher", "fleuve");
        await AppHost.Until(() => !app.Texts.Contains("Voyage à Saint-Louis"), "the filter");
        Assert.Contains("Contes du fleuve", app.Texts);
        app.Type("Rechercher", "introuvable");
        // A query that matches nothing shows the empty-results text.
        await app.UntilText("Aucun résultat trouvé");
    }

    [Fact]
    public async Task TheDetailsOfABookNotBoughtOpenItsExtract()
    {
        var (app, _, _) = await ReaderWithBooks();
        await using var _app = app;
        await OpenDetailsOf(app, "Contes du fleuve");
        await app.UntilText("Prix : 1500 FCFA");
        // A book not yet bought offers the extract and the purchase, but not full reading.
        Assert.True(Shows(app, "Lire un extrait du livre") && Shows(app, "Acheter le livre") && !Shows(app, "Lire le livre"));
        app.Tap("Lire un extrait du livre");
        Assert.Equal("%PDF-extract"u8.ToArray(), await ReadDocument(app));
    }

    [Fact]
    public async Task BuyingOpensThePaymentPageThenThePurchasedBooks()
    {
        var (app, _, id) = await ReaderWithBooks();
        await using var _app = app;
        await OpenDetailsOf(app, "Contes du fleuve");
        await Pay(app, id);
        await app.UntilText("Contes du fleuve");

        // A payment page built on its own checks how it handles a capture link, apart from the
        // flow above.
        var payment = new Alvalio.LesPages.PaymentPage("about:blank");
        var webView = payment.FindByName<WebView>("PaymentWebView");
        ((IWebViewController)webView).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, webView.Source, "wave://capture/https://pay.example/checkout/42", WebNavigationResult.Success));
        // Navigating to a URL behind the capture prefix starts exactly one Android activity: a
        // VIEW intent whose data is the URL after the prefix, opened outside the web view.
        var intent = Assert.Single(app.Activity.StartedActivities);
        Assert.Equal(("android.intent.action.VIEW", "https://pay.example/checkout/42"), (intent.Action, intent.Data.ToString()));
    }

    [Fact]
    public async Task ABoughtBookIsKeptEncryptedAndReadInASecureWindow()
    {
        var (app, author, id) = await ReaderWithBooks();
        await using var _app = app;
        await OpenDetailsOf(app, "Contes du fleuve");
        await Pay(app, id);
        await app.UntilText("Contes du fleuve");
        app.Tap("Contes du fleuve");
        await app.UntilPage(Details);
        await AppHost.Until(() => Shows(app, "Lire le livre"), "the read button");
        // Once the book is owned, the buy button is gone.
        Assert.False(Shows(app, "Acheter le livre"));

        app.Tap("Lire le livre");
        Assert.Equal("%PDF-book"u8.ToArray(), await ReadDocument(app));
        // While reading, the activity's window carries the Secure flag, which keeps its content
        // out of screenshots and screen recording.
        Assert.True(app.Activity.Window.Flags.HasFlag(Android.Views.WindowManagerFlags.Secure));
        // Exactly one encrypted file holds the book somewhere under the app data directory.
        var file = Assert.Single(Directory.GetFiles(app.Phone.FileSystem.AppDataDirectory, "*.enc", SearchOption.AllDirectories));
        // Latin-1 maps each byte to one character, so a plain PDF header anywhere in the file
        // would show up here.
        Assert.DoesNotContain("%PDF", System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(file)));

        await app.Phone.BackAsync();
        await app.UntilPage(Details);
        // Leaving the reader clears the Secure flag again.
        Assert.False(app.Activity.Window.Flags.HasFlag(Android.Views.WindowManagerFlags.Secure));

        // The server no longer has the book: a second read can only come from the local copy.
        await app.Backend.Send(HttpMethod.Delete, $"api/books/delete-book/{id}", author);
        app.Tap("Lire le livre");
        Assert.Equal("%PDF-book"u8.ToArray(), await ReadDocument(app));
    }

    [Fact]
    public async Task MyBooksListsEachBoughtBookOnceFromTheServerElseFromThePhone()
    {
        var (app, _, id) = await ReaderWithBooks();
        await using var _app = app;
        await OpenDetailsOf(app, "Contes du fleuve");
        // An extra purchase initiation for the same book, made with the token the app saved, must
        // not make the book appear twice.
        await app.Backend.Send(HttpMethod.Post, $"api/purchase/initiate/{id}", await app.Phone.SecureStorage.GetAsync("UserToken"));
        await Pay(app, id);
        await app.UntilText("Contes du fleuve");
        // Exactly one text equals the title, so the book is listed once.
        Assert.Single(app.Texts, "Contes du fleuve");
        app.Tap("Contes du fleuve");
        await app.UntilPage(Details);
        await AppHost.Until(() => Shows(app, "Lire le livre"), "the read button");
        app.Tap("Lire le livre");
        await ReadDocument(app);
        // After reading, the local store holds exactly one record for the book; adding it again
        // creates a duplicate.
        var local = new Alvalio.Services.LocalDatabaseService();
        await local.AddBookAsync((await local.GetPurchasedBooksAsync()).Single());

        // Points the app away from the backend, so the purchased list below must be built from the
        // phone's records.
        Alvalio.AppSettings.ApiBaseUrl = "http://127.0.0.1:9/";
        // A new page is pushed so that the list loads again under the changed address.
        await Shell.Current.Navigation.PushAsync(new Alvalio.LesPages.PurchasedBooksPage());
        await app.UntilText("Contes du fleuve");
        Assert.Single(app.Texts, "Contes du fleuve");
        // The duplicate added above is gone from the store once the page has loaded.
        Assert.Single(await local.GetPurchasedBooksAsync());
    }

    [Fact]
    public async Task SharingABookAndTheReadersGroup()
    {
        var (app, _, id) = await ReaderWithBooks();
        await using var _app = app;
        // The group button opens its link through the launcher.
        app.Tap("Groupe WhatsApp");
        await AppHost.Until(() => app.Phone.Launcher.Opened.Count == 1, "the launcher");
        Assert.Equal("https://chat.whatsapp.com/INVITE_CODE_PLACEHOLDER", app.Phone.Launcher.Opened[0].ToString());
        await OpenDetailsOf(app, "Contes du fleuve");
        // Sharing from the details page sends text that contains the book's share link with its
        // id.
        app.Tap("Partager");
        await AppHost.Until(() => app.Phone.Share.Shared.Count == 1, "the share sheet");
        Assert.Contains($"https://library.example/share/book/{id}", app.Phone.Share.Shared[0].Text);
    }

    [Fact]
    public async Task SharedLinksOpenABookOrAnAuthorsCatalogue()
    {
        var (app, _, id) = await ReaderWithBooks();
        await using var _app = app;
        // App links are delivered to the Application by URL, as the platform would deliver them.
        var application = (Application)app.Phone.App!;
        // An id the backend does not know opens the shared-book page with a not-found message
        // instead of the details.
        application.SendOnAppLinkRequestReceived(new Uri("https://library.example/share/book/unknown"));
        await app.UntilPage("Livre partagé");
        await app.UntilText("Livre introuvable.");
        // A known id goes straight to that book's details.
        application.SendOnAppLinkRequestReceived(new Uri($"https://library.example/share/book/{id}"));
        await app.UntilPage(Details);
        await app.UntilText("Contes du fleuve");

        var authorId = app.Backend.Store.Users.First().Id;
        application.SendOnAppLinkRequestReceived(new Uri($"https://library.example/share/author/{authorId}"));
        await app.UntilPage("Catalogue de l'Auteur");
        await app.UntilText("Voyage à Saint-Louis");
        // Tapping Détails in the author's catalogue opens a book's details, here the first book.
        app.Tap("Détails");
        await app.UntilPage(Details);
        await app.UntilText("Contes du fleuve");

        // The reader owns no books as an author, so their author link shows the empty-catalogue
        // message.
        var readerId = app.Backend.Store.Users.Last().Id;
        application.SendOnAppLinkRequestReceived(new Uri($"https://library.example/share/author/{readerId}"));
        await app.UntilText("Aucun livre trouvé pour cet auteur.");
    }
}
