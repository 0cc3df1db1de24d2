namespace Tests;

public class AppTests
{
    [Fact]
    public async Task TheAppStartsOnTheLoginPageAndAnAccountReachesItsHome()
    {
        await using var app = new AppHost();
        Assert.Equal("Page de connexion", app.Title);
        await app.Backend.Account("reader@example.sn", "Lecteur");
        await app.LogIn("reader@example.sn");
        await app.UntilPage("Page d'accueil lecteur");
    }
}
