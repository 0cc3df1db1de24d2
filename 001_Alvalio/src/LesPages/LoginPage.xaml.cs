using Alvalio.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System;

namespace Alvalio.LesPages;

public partial class LoginPage : ContentPage
{
    private readonly AuthService _authService;

    public LoginPage(AuthService authService)
    {
        InitializeComponent();
        _authService = authService;
    }

    /// <summary>
    /// Validation, login and navigation all run inside the network-check wrapper.
    /// </summary>
    private async void OnLoginClicked(object sender, EventArgs e)
    {
        await ConnectivityService.ExecuteWithNetworkCheckAsync(async () =>
        {
            string input = EmailOrPhoneEntry.Text;
            string password = PasswordEntry.Text;

            if (string.IsNullOrWhiteSpace(input))
            {
                await DisplayAlert("Erreur", "Veuillez entrer votre e-mail ou numéro de téléphone.", "OK");
                return;
            }

            // Only null or empty is rejected here, so a password of spaces still reaches
            // LoginAsync, unlike the identifier.
            if (string.IsNullOrEmpty(password))
            {
                await DisplayAlert("Erreur", "Vous devez obligatoirement renseigner votre mot de passe.", "Ok");
                return;
            }

            // On fait la connexion avec le service
            var (success, errorMessage) = await _authService.LoginAsync(input, password); // Méthode asynchrone

            if (success)
            {
                await DisplayAlert("Succès", "Connexion réussie.", "Ok");

                // ── Redirection profonde (deep link) ──────
                // Vérifier si un ID de livre a été tenté de visiter pendant l'absence de session
                string? pendingBookId = Preferences.Get("PendingBookId", null);
                // A pending book link wins over role-based navigation; the key is removed before
                // navigating so it redirects only once.
                if (!string.IsNullOrEmpty(pendingBookId))
                {
                    // Nettoyer pour ne pas forcer une redirection à la prochaine session
                    Preferences.Remove("PendingBookId");
                    
                    // Rediriger vers les détails du livre via la route standard
                    await Shell.Current.GoToAsync($"//deepbookdetails?id={pendingBookId}");
                    // Skips the role routes so the book page stays the final destination.
                    return;
                }

                // ── Navigation par rôle ──────────────────────────
                if (_authService.UserRole == "Auteur")
                {
                    // Si Auteur : on remplace tout l'historique par la page Auteur
                    await Shell.Current.GoToAsync("//authorhome");
                }
                else
                {
                    // Si c'est un autre rôle : page lecteur standard
                    await Shell.Current.GoToAsync("//readerhome");
                }
            }
            else
            {
                await DisplayAlert("Erreur", errorMessage, "Ok");
            }
        });
    }

    private async void OnSignUpTapped(object sender, EventArgs e)
    {
        // The same AuthService instance is handed to each page pushed from here.
        await Navigation.PushAsync(new SignUpPage(_authService));
    }

    private async void OnForgotPasswordTapped(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new ForgotPasswordPage("argument", _authService));
    }    
}
