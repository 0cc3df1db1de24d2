using Alvalio;
using Device;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// The app as MauiProgram joins it, on the phone stand-in, against the backend stand-in in
/// process on a free loopback port.
/// </summary>
public sealed class AppHost : IAsyncDisposable
{
    public BackendHost Backend { get; }
    public Phone Phone { get; private set; }
    public Android.App.Activity Activity { get; } = new();

    /// <summary>The page that the shell's last ended navigation showed.</summary>
    private Page? navigatedTo;

    public AppHost(BackendHost? backend = null, string? dataFolder = null)
    {
        Backend = backend ?? new BackendHost();
        AppSettings.ApiBaseUrl = Backend.Address;
        Phone = new Phone(dataFolder ?? Path.Combine(Path.GetTempPath(), "alvalio-" + Guid.NewGuid().ToString("N")));
        Phone.Install();
        Android.App.Application.Context = Activity;
        Phone.Open(MauiProgram.CreateMauiApp(), Activity);
        var shell = (Shell)Phone.Window!.Page!;
        navigatedTo = shell.CurrentPage;
        shell.Navigated += (sender, e) => navigatedTo = shell.CurrentPage;
    }

    /// <summary>A new app on the same phone data, as after a restart.</summary>
    public AppHost Restart() => new(Backend, Phone.DataFolder);

    public string? Title => Phone.CurrentPage?.Title;

    public IEnumerable<string> Texts => Phone.Elements().Select(Phone.TextOf).OfType<string>();

    /// <summary>Waits until the condition holds, as a user waits for the screen.</summary>
    public static async Task Until(Func<bool> condition, string what, int seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end)
                throw new TimeoutException("Still waiting for " + what);
            await Task.Delay(20);
        }
    }

    /// <summary>Waits until the page shows and the shell's navigation to it has ended.</summary>
    public Task UntilPage(string title) => Until(() => Title == title && navigatedTo == Phone.CurrentPage, $"the page '{title}' (now '{Title}', navigated to '{navigatedTo?.Title}')");

    public Task UntilText(string text) => Until(() => Texts.Any(t => t.Contains(text)), $"the text '{text}' on '{Title}'");

    public Task<Alert> UntilAlert(string message, int after = 0) => UntilAlertAsync(message, after);

    private async Task<Alert> UntilAlertAsync(string message, int after)
    {
        await Until(() => Phone.Alerts.Skip(after).Any(a => a.Message.Contains(message)), $"an alert '{message}' (alerts: {string.Join(" | ", Phone.Alerts.Select(a => a.Message))})");
        return Phone.Alerts.Skip(after).First(a => a.Message.Contains(message));
    }

    public void Tap(string text) => Assert.True(Phone.Tap(text), $"nothing to tap shows '{text}' on '{Title}'");

    public void Type(string field, string text) => Assert.True(Phone.Type(field, text), $"no field '{field}' on '{Title}'");

    public async Task LogIn(string login, string password = "secret")
    {
        Type("Email ou téléphone", login);
        Type("Mot de passe", password);
        Tap("Se connecter");
        await UntilAlert("Connexion réussie");
    }

    public async ValueTask DisposeAsync() => await Backend.DisposeAsync();
}
