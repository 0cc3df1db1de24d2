/*
 * Asks the server to send a reset code for the typed email and, on success, pushes the reset page
 * with that email; each attempt runs through the connectivity check.
 */
using Alvalio.Services;

namespace Alvalio.LesPages;

public partial class ForgotPasswordPage : ContentPage
{
    private readonly AuthService _authService;

    public ForgotPasswordPage(string argument, AuthService authService)
    {
        InitializeComponent();
        _authService = authService;
    }

    private async void OnSendCodeClicked(object sender, EventArgs e)
    {
        await ConnectivityService.ExecuteWithNetworkCheckAsync(async () =>
        {
            string email = EmailEntry.Text?.Trim();
            // The text is trimmed first, so input made only of spaces counts as empty and sends no
            // request.
            if (string.IsNullOrEmpty(email))
            {
                await DisplayAlert("Erreur", "Veuillez entrer votre email.", "OK");
                return;
            }

            var (success, message) = await _authService.ForgotPasswordAsync(email);
            await DisplayAlert(success ? "Succès" : "Erreur", message, "OK");
            if (success)
            {
                // The trimmed email is passed on, so the reset page works with the address the
                // code was requested for.
                await Navigation.PushAsync(new ResetPasswordPage(email, _authService));
            }
        });
    }
}
