using System;
using Microsoft.Maui.Controls;
using Alvalio.Services;

namespace Alvalio.LesPages
{
    public partial class ResetPasswordPage : ContentPage
    {
        /// <summary>
        /// Shared with the LoginPage pushed after a successful reset, so the next screen uses the
        /// same service instance.
        /// </summary>
        private readonly AuthService _authService;
        /// <summary>
        /// Fixed when the page is built; the reset is always sent for this address, never one typed
        /// here.
        /// </summary>
        private readonly string userEmail;

        public ResetPasswordPage(string email, AuthService authService)
        {
            InitializeComponent();
            userEmail = email;
            _authService = authService;
        }

        private async void OnResetPasswordClicked(object sender, EventArgs e)
        {
            // Validation and the submit run only when the connectivity check lets the callback
            // run.
            await ConnectivityService.ExecuteWithNetworkCheckAsync(async () =>
            {
                // Capture des valeurs des champs de saisie
                string code = CodeEntry?.Text?.Trim();
                // Passwords are kept as typed, as the login sends them; only the code is trimmed.
                string newPassword = NewPasswordEntry?.Text;
                string confirmPassword = ConfirmPasswordEntry?.Text;

                // Vérification des champs vides
                if (string.IsNullOrEmpty(code) || string.IsNullOrWhiteSpace(newPassword) || string.IsNullOrWhiteSpace(confirmPassword))
                {
                    await DisplayAlert("Erreur", "Tous les champs sont obligatoires.", "OK");
                    return;
                }

                // Vérification que les mots de passe correspondent
                if (newPassword != confirmPassword)
                {
                    await DisplayAlert("Erreur", "Les mots de passe ne correspondent pas.", "OK");
                    return;
                }

                // Appel à l'API pour réinitialiser le mot de passe
                var resetResult = await _authService.ResetPasswordAsync(userEmail, newPassword, code);

                if (resetResult.Success)
                {
                    await DisplayAlert("Succès", "Mot de passe réinitialisé avec succès.", "OK");
                    // Pushed on top of this page, so back navigation can return to the reset form.
                    await Navigation.PushAsync(new LoginPage(_authService)); // Redirige vers la page de connexion
                }
                else
                {
                    // Shows the service's message as it is, with no fallback text.
                    await DisplayAlert("Erreur", resetResult.ErrorMessage, "OK");
                }
            });
        }
    }
}
