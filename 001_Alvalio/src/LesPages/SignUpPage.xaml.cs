/*
 * Runs sign-up in two steps on one page: the form registers the account, then the page swaps to a
 * code entry that verifies the email, with a resend option. Each button runs through the
 * connectivity check and shows the server's message. Verify and resend read the email from the
 * first step again, so that text stays in the hidden form.
 */
using Alvalio.Services;

namespace Alvalio.LesPages;

public partial class SignUpPage : ContentPage
{
    private readonly AuthService _authService;

    public SignUpPage(AuthService authService)
    {
        InitializeComponent();
        _authService = authService;
        CountryCodePicker.ItemsSource = CountryCodeService.GetCountryCodes();
        // Preselects the first country code, so the phone prefix starts filled in.
        CountryCodePicker.SelectedIndex = 0;
    }

    private async void OnRegisterClicked(object sender, EventArgs e)
    {
        await ConnectivityService.ExecuteWithNetworkCheckAsync(async () =>
        {
            // AuthService sends the password as its own confirmation, so the form compares them.
            if (PasswordEntry.Text != ConfirmPasswordEntry.Text)
            {
                await DisplayAlert("Erreur", "Les mots de passe ne correspondent pas.", "OK");
                return;
            }

            // A role or country left unchosen in its picker is sent as null.
            var (success, message) = await _authService.RegisterAsync(
                EmailEntry.Text?.Trim(),
                PasswordEntry.Text,
                RolePicker.SelectedItem as string,
                FirstNameEntry.Text?.Trim(),
                LastNameEntry.Text?.Trim(),
                (CountryCodePicker.SelectedItem as Models.CountryCode)?.Code,
                PhoneEntry.Text?.Trim());

            await DisplayAlert(success ? "Succès" : "Erreur", message, "OK");
            if (success)
            {
                FormLayout.IsVisible = false;
                CodeLayout.IsVisible = true;
            }
        });
    }

    private async void OnVerifyClicked(object sender, EventArgs e)
    {
        await ConnectivityService.ExecuteWithNetworkCheckAsync(async () =>
        {
            var (success, message) = await _authService.VerifyEmailAsync(EmailEntry.Text?.Trim(), CodeEntry.Text?.Trim());
            await DisplayAlert(success ? "Succès" : "Erreur", message, "OK");
            if (success)
            {
                // The absolute route replaces the stack, so going back does not return to sign-up;
                // "Auteur" goes to the author tab bar and any other role goes to reader home.
                await Shell.Current.GoToAsync(_authService.UserRole == "Auteur" ? "//authorhome" : "//readerhome");
            }
        });
    }

    private async void OnResendClicked(object sender, EventArgs e)
    {
        await ConnectivityService.ExecuteWithNetworkCheckAsync(async () =>
        {
            var (success, message) = await _authService.ResendVerificationCodeAsync(EmailEntry.Text?.Trim());
            await DisplayAlert(success ? "Succès" : "Erreur", message, "OK");
        });
    }
}
