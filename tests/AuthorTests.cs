/*
 * Author() builds an AppHost, registers an author, logs in and waits for the library, then returns
 * the app together with the token used to seed books and sales straight into the backend. A book
 * seeded this way is not on a screen that is already loaded, so most tests call Restart to make
 * the library load it. Files are written into the phone's data folder and queued on
 * FilePicker.NextPicks before the matching picker button is tapped. Tests that type decimal prices
 * set CurrentCulture to fr-FR, so "1500,5" means 1500.5.
 */
using System.Globalization;

namespace Tests;

/// <summary>The author's jobs, driven on the phone stand-in, logged in as an author.</summary>
public class AuthorTests
{
    const string Library = "Ma Bibliothèque";

    /// <summary>
    /// The caller owns the returned app and disposes it; disposal stops the backend that restarted
    /// apps share.
    /// </summary>
    static async Task<(AppHost App, string Token)> Author()
    {
        var app = new AppHost();
        var token = await app.Backend.Account("author@example.sn", "Auteur");
        await app.LogIn("author@example.sn");
        await app.UntilPage(Library);
        return (app, token);
    }

    static string File(AppHost app, string name, string content)
    {
        var path = Path.Combine(app.Phone.DataFolder, name);
        System.IO.File.WriteAllText(path, content);
        return path;
    }

    /// <summary>
    /// The text is built in the current culture, so group separators match what the app shows. N0
    /// shows no decimals, so 2500.5 appears rounded to a whole number.
    /// </summary>
    static string Price(decimal price) => string.Format(CultureInfo.CurrentCulture, "Prix: {0:N0} FCFA", price);

    [Fact]
    public async Task TheLibraryShowsEachBookWithItsSales()
    {
        var (app, token) = await Author();
        await using var _app = app;
        await app.UntilText("Vous n'avez pas encore ajouté de livre");
        Assert.Contains("Ajouter un livre", app.Texts);

        var id = await app.Backend.AddBook(token, "Contes du fleuve", 1500);
        var reader = await app.Backend.Account("reader@example.sn", "Lecteur", phone: "2");
        // Three purchases are initiated, two by the reader and one by the author, and only the
        // reader's are then marked paid. The test expects "2 ventes" from this.
        await app.Backend.Send(HttpMethod.Post, $"api/purchase/initiate/{id}", reader);
        await app.Backend.Send(HttpMethod.Post, $"api/purchase/initiate/{id}", reader);
        await app.Backend.Send(HttpMethod.Post, $"api/purchase/initiate/{id}", token);
        app.Backend.Store.MarkPaid("reader@example.sn", id);

        // The library was loaded before these sales, so only a new app shows them.
        var restarted = app.Restart();
        await restarted.UntilText("Contes du fleuve");
        // Several purchases must still give only one row for the book.
        Assert.Single(restarted.Texts, "Contes du fleuve");
        Assert.Contains("2 ventes", restarted.Texts);
        Assert.Contains(Price(1500), restarted.Texts);
    }

    [Fact]
    public async Task AddingABookSendsItsFieldsAndFiles()
    {
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        var (app, _) = await Author();
        await using var _app = app;
        app.Tap("Ajouter");
        await app.UntilPage("Ajouter un livre");
        // The add page also has an "Ajouter" button, so this second tap submits the empty form.
        app.Tap("Ajouter");
        await app.UntilAlert("Le titre du livre est obligatoire.");

        // Each pick is queued before its tap, because the picker takes the next queued path when
        // it opens.
        app.Phone.FilePicker.NextPicks.Enqueue(File(app, "couverture.jpg", "jpeg"));
        app.Tap("Sélectionner une image de couverture");
        app.Phone.FilePicker.NextPicks.Enqueue(File(app, "livre.pdf", "%PDF-livre"));
        app.Tap("Sélectionner le fichier PDF du livre");
        app.Phone.FilePicker.NextPicks.Enqueue(File(app, "extrait.pdf", "%PDF-extrait"));
        app.Tap("Ajouter un extrait");
        // The extract is picked last, so seeing its name means all three picks are shown.
        await app.UntilText("extrait.pdf");
        Assert.Contains("couverture.jpg", app.Texts);
        Assert.Contains("livre.pdf", app.Texts);
        app.Type("Titre du livre", "Contes du fleuve");
        app.Type("Nom de l'auteur", "Awa Diop");
        app.Type("Description", "Des contes.");
        app.Type("Prix", "1500,5");
        app.Tap("Ajouter");

        await app.UntilAlert("Le livre a été ajouté.");
        await app.UntilPage(Library);
        await app.UntilText("Contes du fleuve");
        var book = Assert.Single(app.Backend.Store.Books);
        Assert.Equal(("Awa Diop", "Des contes.", 1500.5m), (book.AuthorName, book.Description, book.Price));
        // WriteAllText writes UTF-8 without a byte order mark, so the uploaded bytes equal the u8
        // literal.
        Assert.Equal("%PDF-livre"u8.ToArray(), book.BookFile);
        Assert.Equal("%PDF-extrait"u8.ToArray(), book.ExtractFile);
        Assert.Equal("jpeg"u8.ToArray(), book.CoverFile);
    }

    [Fact]
    public async Task EditingABookKeepsTheFilesNotPicked()
    {
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        var (app, token) = await Author();
        await using var _app = app;
        await app.Backend.AddBook(token, "Contes", 1500);
        // The old app is still the one disposed at the end; both share the backend.
        app = app.Restart();
        await app.UntilText("Contes");
        app.Tap("Modifier");
        await app.UntilPage("Modifier le Livre");
        // Waits for the form to be filled from the book before typing into it.
        await app.UntilText("Titre");
        Assert.Contains(": Contes", app.Texts);
        app.Type("Titre", "Contes du fleuve");
        app.Type("Prix", "2500,5");
        app.Phone.FilePicker.NextPicks.Enqueue(File(app, "nouvel-extrait.pdf", "%PDF-nouveau"));
        app.Tap("Changer le fichier de l'extrait");
        await app.UntilText("nouvel-extrait.pdf");
        app.Tap("Enregistrer les modifications");

        await app.UntilAlert("Le livre a été modifié.");
        await app.UntilPage(Library);
        await app.UntilText("Contes du fleuve");
        Assert.Contains(Price(2500.5m), app.Texts);
        var book = Assert.Single(app.Backend.Store.Books);
        Assert.Equal(("Contes du fleuve", 2500.5m), (book.Title, book.Price));
        Assert.Equal("%PDF-nouveau"u8.ToArray(), book.ExtractFile);
        // AddBook uploaded this book file and it was not picked again, so it must be kept; only
        // the extract is replaced.
        Assert.Equal("%PDF-book"u8.ToArray(), book.BookFile);
    }

    [Fact]
    public async Task DeletingABookAsksFirst()
    {
        var (app, token) = await Author();
        await using var _app = app;
        await app.Backend.AddBook(token, "Contes", 1500);
        app = app.Restart();
        await app.UntilText("Contes");
        app.Tap("Supprimer");
        await app.UntilAlert("Voulez-vous supprimer ce livre ?");
        // Answering "Non" must leave the book in place.
        app.Tap("Non");
        Assert.Single(app.Backend.Store.Books);
        app.Tap("Supprimer");
        // UntilAlert would match the first confirmation, which is still in Alerts, so this waits
        // for a newly opened one instead.
        await AppHost.Until(() => app.Phone.OpenAlerts.Count == 1, "the confirmation");
        app.Tap("Oui");
        await app.UntilAlert("Le livre a été supprimé.");
        Assert.Empty(app.Backend.Store.Books);
        await app.UntilText("Vous n'avez pas encore ajouté de livre");
    }

    [Fact]
    public async Task SharingTheCatalogueGivesTheAuthorsLink()
    {
        var (app, token) = await Author();
        await using var _app = app;
        await app.Backend.AddBook(token, "Contes du fleuve", 1500);
        app.Tap("Partager");
        await AppHost.Until(() => app.Phone.Share.Shared.Count == 1, "the share sheet");
        // The link is the last line of the shared text.
        var link = app.Phone.Share.Shared[0].Text.Split('\n')[^1];
        // The author is the only user, so Single finds its id.
        Assert.Equal($"https://library.example/share/author/{app.Backend.Store.Users.Single().Id}", link);
        ((Application)app.Phone.App!).SendOnAppLinkRequestReceived(new Uri(link));
        await app.UntilPage("Catalogue de l'Auteur");
        await app.UntilText("Contes du fleuve");
    }

    [Fact]
    public async Task PayoutHistoryShowsTheNewestFirst()
    {
        var (app, _) = await Author();
        await using var _app = app;
        app.Tap("Retraits");
        await app.UntilText("Aucun retrait effectué pour le moment.");

        app.Backend.Store.AddPayout("author@example.sn", 5000, "Wave", "+221770000001", new DateTime(2026, 11, 2, 9, 30, 0));
        var newest = app.Backend.Store.AddPayout("author@example.sn", 12000, "Orange Money", "+221770000001", new DateTime(2026, 12, 1, 18, 5, 0));
        // The payouts are added after the list was shown, so a new app must load them.
        app = app.Restart();
        app.Tap("Retraits");
        await app.UntilText("12000 FCFA");
        var texts = app.Texts.ToList();
        // The payout added second is expected above the one added first.
        Assert.True(texts.IndexOf("12000 FCFA") < texts.IndexOf("5000 FCFA"));
        Assert.Contains("Moyen de retrait : Orange Money", texts);
        Assert.Contains("Numéro de téléphone : +221770000001", texts);
        // The date is shown day first, then month, then the time in 24-hour form.
        Assert.Contains("Date : 01/12/2026 18:05", texts);
        Assert.Contains($"ID : {newest.Id}", texts);
        Assert.DoesNotContain("Aucun retrait effectué pour le moment.", texts);
    }
}
