using Microsoft.Maui.Networking;

namespace Tests;

/// <summary>The account jobs, driven on the phone stand-in as a user would.</summary>
public class AccountTests
{
    /// <summary>
    /// UntilPage and Title compare these exactly, so they must match the app's page titles
    /// character for character, accents included.
    /// </summary>
    const string ReaderHome = "Page d'accueil lecteur";
    const string AuthorHome = "Ma Bibliothèque";
    const string Login = "Page de connexion";

    [Fact]
    public async Task LogInByEmailOrPhoneReachesTheRolesHome()
    {
        await using var app = new AppHost();
        // Account sends phoneCode "+221" with this local number, so the author can log in below
        // with "+221770000002". The reader keeps the default "770000001".
        await app.Backend.Account("author@example.sn", "Auteur", phone: "770000002");
        await app.Backend.Account("reader@example.sn", "Lecteur");

        // Both fields are still empty here, so the first check answers.
        app.Tap("Se connecter");
        await app.UntilAlert("Veuillez entrer votre e-mail");
        app.Type("Email ou téléphone", "reader@example.sn");
        app.Type("Mot de passe", "wrong");
        app.Tap("Se connecter");
        // UntilAlert scans every alert from the first one, so it matches on the message text; the
        // earlier alert's message does not contain this one.
        await app.UntilAlert("Identifiants incorrects.");
        Assert.Equal(Login, app.Title);

        await app.LogIn("+221770000002");
        await app.UntilPage(AuthorHome);

        // A second phone with its own temp data folder, so no session from the first phone carries
        // over.
        var reader = new AppHost(app.Backend);
        await reader.LogIn("reader@example.sn");
        await reader.UntilPage(ReaderHome);
    }

    [Theory]
    [InlineData("Auteur", AuthorHome)]
    [InlineData("Lecteur", ReaderHome)]
    public async Task SignUpVerifiesTheEmailAndLogsIn(string role, string home)
    {
        await using var app = new AppHost();
        app.Tap("Vous n'avez pas de compte");
        await app.UntilPage("Inscription");
        app.Type("Prénom", "Awa");
        app.Type("Nom", "Diop");
        app.Type("Email", "awa@example.sn");
        app.Type("Numéro de téléphone", "770000009");
        app.Type("Vous êtes", role);
        app.Type("Mot de passe", "secret");
        app.Type("Confirmez le mot de passe", "other");
        app.Tap("S'inscrire");
        await app.UntilAlert("Les mots de passe ne correspondent pas.");
        app.Type("Confirmez le mot de passe", "secret");
        // The passwords now match, so clearing a field is what reaches the required-fields check.
        app.Type("Prénom", "");
        app.Tap("S'inscrire");
        await app.UntilAlert("Tous les champs sont obligatoires.");
        // Neither rejected attempt may reach the backend.
        Assert.Empty(app.Backend.Store.Users);

        app.Type("Prénom", "Awa");
        app.Tap("S'inscrire");
        await app.UntilAlert("Inscription réussie");
        var user = app.Backend.Store.Users.Single();
        var first = user.VerificationCode;
        app.Tap("Renvoyer le code");
        await app.UntilAlert("Code renvoyé");
        // The same user object is read again after the resend, so the new code must show up on it.
        Assert.NotEqual(first, user.VerificationCode);
        app.Type("Code de vérification", user.VerificationCode!);
        app.Tap("Vérifier");
        await app.UntilPage(home);
        Assert.True(app.Phone.Preferences.Get("IsLoggedIn", false));
        Assert.Equal(role, user.Role);
    }

    [Fact]
    public async Task ForgotPasswordResetsItWithTheMailedCode()
    {
        await using var app = new AppHost();
        await app.Backend.Account("reader@example.sn", "Lecteur");
        app.Tap("Mot de passe oublié");
        await app.UntilPage("Mot de passe oublié");
        app.Type("Email", "reader@example.sn");
        app.Tap("Envoyer le code");
        await app.UntilPage("Réinitialisation du mot de passe");
        // The reset code is read from the store rather than from mail.
        var code = app.Backend.Store.Users.Single().ResetCode!;
        app.Type("Code de vérification", code);
        app.Type("Nouveau mot de passe", "nouveau");
        app.Type("Confirmez le mot de passe", "autre");
        app.Tap("Réinitialiser");
        await app.UntilAlert("Les mots de passe ne correspondent pas.");
        app.Type("Confirmez le mot de passe", "nouveau");
        app.Tap("Réinitialiser");
        await app.UntilPage(Login);
        await app.LogIn("reader@example.sn", "nouveau");
        await app.UntilPage(ReaderHome);
    }

    [Fact]
    public async Task LogoutForgetsTheSessionAcrossARestart()
    {
        await using var app = new AppHost();
        await app.Backend.Account("reader@example.sn", "Lecteur");
        await app.LogIn("reader@example.sn");
        await app.UntilPage(ReaderHome);
        // The token goes to SecureStorage, not plain Preferences.
        Assert.False(app.Phone.Preferences.ContainsKey("UserToken"));
        Assert.NotNull(await app.Phone.SecureStorage.GetAsync("UserToken"));
        // The title is read at once, so the restarted app must already show the home page when the
        // constructor returns.
        var restarted = app.Restart();
        Assert.Equal(ReaderHome, restarted.Title);

        restarted.Tap("Déconnexion");
        await restarted.UntilPage(Login);
        Assert.Null(await restarted.Phone.SecureStorage.GetAsync("UserToken"));
        Assert.Equal(Login, restarted.Restart().Title);
    }

    [Fact]
    public async Task ASharedBookLinkWaitsForTheLogin()
    {
        await using var app = new AppHost();
        var author = await app.Backend.Account("author@example.sn", "Auteur");
        var id = await app.Backend.AddBook(author, "Le Livre Partagé", 1500);
        // Gives the reader a phone number different from the author's default one.
        await app.Backend.Account("reader@example.sn", "Lecteur", phone: "2");

        ((Application)app.Phone.App!).SendOnAppLinkRequestReceived(new Uri($"https://library.example/share/book/{id}"));
        // The link opens while no one is logged in, so it lands on Login first; after the login
        // the app goes on to the shared book.
        await app.UntilPage(Login);
        await app.LogIn("reader@example.sn");
        await app.UntilPage("Détails du livre");
        await app.UntilText("Le Livre Partagé");
    }

    [Fact]
    public async Task OfflineLoginShowsTheConnectionAlert()
    {
        await using var app = new AppHost();
        // Set before any tap, so the login attempt meets no network.
        app.Phone.Connectivity.NetworkAccess = NetworkAccess.None;
        app.Type("Email ou téléphone", "reader@example.sn");
        app.Type("Mot de passe", "secret");
        app.Tap("Se connecter");
        var alert = await app.UntilAlert("pas de connexion Internet");
        Assert.Equal("Connexion requise", alert.Title);
        // Exactly one alert, so only the connection alert answers, and no other alert appears
        // alongside it.
        Assert.Single(app.Phone.Alerts);
    }
}
