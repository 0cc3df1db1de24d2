/*
 * Each method sends one request to a relative "api/Auth/..." path on the injected HttpClient and
 * returns a result instead of throwing: a local validation message, the server's response body
 * as-is, or "Erreur : " plus the exception message. LoginAsync and VerifyEmailAsync are the two
 * paths that open a session. Both write the same keys, which IsUserLoggedIn and the Get* readers
 * read back and Logout clears. The awaits use ConfigureAwait(false), so code after them, including
 * the storage writes, may run off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Maui.Storage;
using JsonException = System.Text.Json.JsonException;
using Microsoft.Maui.ApplicationModel;

namespace Alvalio.Services
{
    /// <summary>
    /// Wraps the auth endpoints of the backend and mirrors a successful login into Preferences, the
    /// token into SecureStorage, so the session survives app restarts.
    /// </summary>
    public class AuthService
    {
        /// <summary>
        /// Every method shares this client. Its BaseAddress must be set by whoever builds it,
        /// because all paths here are relative, such as "api/Auth/Login".
        /// </summary>
        private readonly HttpClient _httpClient;

        public AuthService(HttpClient httpClient)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        /// <summary>
        /// Held only in memory on this instance. It is set by a successful login or verification
        /// and never reloaded, so after a restart it is null while GetUserRole still returns the
        /// role saved in Preferences.
        /// </summary>
        public string UserRole { get; private set; }

        // Méthode d'inscription (Register)
        public async Task<(bool Success, string ErrorMessage)> RegisterAsync(
            string email,
            string password,
            string role,
            string firstName,
            string lastName,
            string phoneCode,
            string localNumber)
        {
            // Validation unique pour tous les rôles
            if (string.IsNullOrWhiteSpace(email) ||
                string.IsNullOrWhiteSpace(password) ||
                string.IsNullOrWhiteSpace(role) ||
                string.IsNullOrWhiteSpace(firstName) ||
                string.IsNullOrWhiteSpace(lastName) ||
                string.IsNullOrWhiteSpace(phoneCode) ||
                string.IsNullOrWhiteSpace(localNumber))
            {
                // The check runs before any request, so a blank field, for example a localNumber
                // of "   ", costs no network call.
                return (false, "Tous les champs sont obligatoires.");
            }

            // The single password also fills ConfirmPassword, so the server receives two equal
            // values and any match check between them passes.
            var requestBody = new
            {
                Email = email,
                Password = password,
                ConfirmPassword = password,
                Role = role,
                FirstName = firstName,
                LastName = lastName,
                PhoneCode = phoneCode,
                LocalNumber = localNumber
            };

            try
            {
                // The body is read before the status is checked because on failure it becomes the
                // returned message unchanged.
                var response = await _httpClient.PostAsJsonAsync("api/Auth/Register", requestBody)
                                 .ConfigureAwait(false);
                var content = await response.Content.ReadAsStringAsync()
                                         .ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    // Success here stores nothing; the session only starts once VerifyEmailAsync
                    // receives a token.
                    return (true, "Inscription réussie. Veuillez vérifier votre email.");
                }
                return (false, content);
            }
            catch (HttpRequestException httpEx)
            {
                // Network-level failures get their own prefix; any other exception, such as a
                // cancelled request, falls to the general catch below.
                return (false, "Erreur de requête HTTP : " + httpEx.Message);
            }
            catch (Exception ex)
            {
                return (false, "Erreur : " + ex.Message);
            }
        }

        // Méthode de connexion (Login)
        public async Task<(bool Success, string ErrorMessage)> LoginAsync(string emailOrPhone, string password)
        {
            // Validation pour le Login : email/téléphone et mot de passe
            if (string.IsNullOrWhiteSpace(emailOrPhone) ||
                string.IsNullOrWhiteSpace(password))
            {
                return (false, "Les champs email/téléphone et mot de passe sont obligatoires.");
            }

            var loginRequest = new
            {
                EmailOrPhone = emailOrPhone,  // Email ou téléphone
                Password = password
            };

            try
            {
                // Unlike RegisterAsync, a single catch below covers both HTTP failures and a body
                // that cannot be parsed as JSON.
                var response = await _httpClient.PostAsJsonAsync("api/Auth/Login", loginRequest)
                                 .ConfigureAwait(false);
                var content = await response.Content.ReadAsStringAsync()
                                         .ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    // Fields are matched through the JsonPropertyName attributes, and
                    // case-insensitive matching also accepts "Token" or "ROLE" for "token" and
                    // "role".
                    var authResponse = JsonSerializer.Deserialize<AuthResponse>(
                        content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                    // A 2xx reply that lacks either the token or the role counts as a failure,
                    // nothing is stored, and IsLoggedIn keeps its earlier value.
                    if (authResponse != null &&
                        !string.IsNullOrEmpty(authResponse.Token) &&
                        !string.IsNullOrEmpty(authResponse.Role))
                    {
                        // UserRole is assigned before the token is stored. If SecureStorage then
                        // throws, this instance keeps the new role while the catch returns a
                        // failure and no Preferences key changes.
                        UserRole = authResponse.Role;

                        // Stocker les informations utilisateur dans le stockage persistant
                        await SecureStorage.SetAsync("UserToken", authResponse.Token);
                        Preferences.Set("UserId", authResponse.UserId);
                        Preferences.Set("UserRole", authResponse.Role);
                        Preferences.Set("UserName", authResponse.Name);
                        Preferences.Set("UserPhone", authResponse.Phone);
                        Preferences.Set("IsLoggedIn", true);

                        return (true, "Connexion réussie");
                    }
                    return (false, "Impossible de récupérer le rôle de l'utilisateur.");
                }
                // On a non-2xx status the raw response body, which may be JSON or empty, becomes
                // the message.
                return (false, content);
            }
            catch (Exception ex)
            {
                return (false, "Erreur : " + ex.Message);
            }
        }

        // Ajout des méthodes de vérification et récupération
        public bool IsUserLoggedIn()
        {
            // Only the flag is read, with false when the key was never written; the token in
            // SecureStorage is not consulted.
            return Preferences.Get("IsLoggedIn", false);
        }

        public string GetUserRole()
        {
            // Returns an empty string before any login and after Logout has removed the key.
            return Preferences.Get("UserRole", string.Empty);
        }

        public string GetUserName()
        {
            return Preferences.Get("UserName", string.Empty);
        }

        public string GetUserPhone()
        {
            return Preferences.Get("UserPhone", string.Empty);
        }

        public string GetUserId()
        {
            return Preferences.Get("UserId", string.Empty);
        }

        public void Logout()
        {
            // Supprimer le token et le rôle stockés
            SecureStorage.Remove("UserToken");
            // The profile keys are removed, so each Get* reader falls back to an empty string.
            Preferences.Remove("UserRole");
            Preferences.Remove("UserName");
            Preferences.Remove("UserPhone");
            Preferences.Remove("UserId");
            // IsLoggedIn is set to false rather than removed; IsUserLoggedIn returns false either
            // way.
            Preferences.Set("IsLoggedIn", false);

            // Rediriger vers la page de login
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // The "//" prefix makes an absolute Shell route that replaces the navigation stack
                // with the login page. Dispatching through BeginInvokeOnMainThread lets Logout be
                // called from any thread, and Logout returns before navigation finishes.
                await Shell.Current.GoToAsync("//login");
            });
        }

        // Méthode pour vérifier l'email
        public async Task<(bool Success, string ErrorMessage)> VerifyEmailAsync(string email, string code)
        {
            // There is no blank-field check here; a null email or code is serialized as JSON null
            // and left to the server.
            var requestBody = new
            {
                Email = email,
                VerificationCode = code
            };

            try
            {
                var response = await _httpClient.PostAsJsonAsync("api/Auth/verify-email", requestBody)
                                 .ConfigureAwait(false);
                var content = await response.Content.ReadAsStringAsync()
                                         .ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    var authResponse = JsonSerializer.Deserialize<AuthResponse>(
                        content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                    // This is the same check as in LoginAsync: a verification the server accepts
                    // but that returns no token or role ends as a failure with nothing stored.
                    if (authResponse != null && !string.IsNullOrEmpty(authResponse.Token) && !string.IsNullOrEmpty(authResponse.Role))
                    {
                        UserRole = authResponse.Role;
                        // The same keys as LoginAsync are written, so a verified user is logged in
                        // without a separate login.
                        await SecureStorage.SetAsync("UserToken", authResponse.Token);
                        Preferences.Set("UserRole", authResponse.Role);
                        Preferences.Set("UserId", authResponse.UserId);
                        Preferences.Set("UserName", authResponse.Name);
                        Preferences.Set("UserPhone", authResponse.Phone);
                        Preferences.Set("IsLoggedIn", true);
                        return (true, "Vérification réussie et connexion effectuée.");
                    }
                    return (false, "Vérification réussie mais problème de récupération des informations utilisateur.");
                }
                return (false, content);
            }
            catch (Exception ex)
            {
                return (false, "Erreur : " + ex.Message);
            }
        }

        // Méthode pour récupérer le rôle de l'utilisateur (utilisée après la vérification)
        public async Task<string> GetUserRoleAsync(string email)
        {
            try
            {
                var response = await _httpClient.GetAsync($"api/Auth/GetUserRole?email={Uri.EscapeDataString(email ?? string.Empty)}")
                                        .ConfigureAwait(false);
                // Success and failure share one string return, so a caller can tell the role from
                // the error texts only by their content.
                return response.IsSuccessStatusCode
                    ? await response.Content.ReadAsStringAsync().ConfigureAwait(false)
                    : "Erreur lors de la récupération du rôle.";
            }
            catch (Exception ex)
            {
                return "Erreur : " + ex.Message;
            }
        }

        // Méthode pour renvoyer le code de vérification
        public async Task<(bool Success, string ErrorMessage)> ResendVerificationCodeAsync(string email)
        {
            var requestBody = new { Email = email };
            try
            {
                var response = await _httpClient.PostAsJsonAsync("api/Auth/ResendVerificationCode", requestBody).ConfigureAwait(false);
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return response.IsSuccessStatusCode
                    ? (true, "Code renvoyé avec succès")
                    : (false, content);
            }
            catch (Exception ex)
            {
                return (false, "Erreur : " + ex.Message);
            }
        }

        // Méthode pour demander une réinitialisation de mot de passe
        public async Task<(bool Success, string ErrorMessage)> ForgotPasswordAsync(string email)
        {
            var requestBody = new { Email = email };
            try
            {
                var response = await _httpClient.PostAsJsonAsync("api/Auth/forgot-password", requestBody)
                                            .ConfigureAwait(false);
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return response.IsSuccessStatusCode
                    ? (true, "Code envoyé avec succès")
                    : (false, content);
            }
            catch (Exception ex)
            {
                return (false, "Erreur : " + ex.Message);
            }
        }

        // Méthode pour réinitialiser le mot de passe
        public async Task<(bool Success, string ErrorMessage)> ResetPasswordAsync(string email, string password, string code)
        {
            // The code from the email and the new password travel in one request; unlike
            // RegisterAsync, no confirmation field is sent.
            var requestBody = new
            {
                Email = email,
                NewPassword = password,
                VerificationCode = code
            };

            try
            {
                var response = await _httpClient.PostAsJsonAsync("api/Auth/reset-password", requestBody)
                                            .ConfigureAwait(false);
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                // Success changes no stored session state; the user still has to log in with the
                // new password.
                return response.IsSuccessStatusCode
                    ? (true, "Mot de passe réinitialisé avec succès")
                    : (false, content);
            }
            catch (Exception ex)
            {
                return (false, "Erreur : " + ex.Message);
            }
        }

        // Classe pour désérialiser la réponse du backend
        public class AuthResponse
        {
            /// <summary>
            /// Maps the backend's camelCase fields. A field the backend omits stays null, and the
            /// token and role checks in LoginAsync and VerifyEmailAsync treat null as missing.
            /// </summary>
            [System.Text.Json.Serialization.JsonPropertyName("message")]
            public string Message { get; set; }

            [System.Text.Json.Serialization.JsonPropertyName("token")]
            public string Token { get; set; }

            [System.Text.Json.Serialization.JsonPropertyName("expiration")]
            public string Expiration { get; set; }

            [System.Text.Json.Serialization.JsonPropertyName("role")]
            public string Role { get; set; }

            [System.Text.Json.Serialization.JsonPropertyName("name")]
            public string Name { get; set; }

            [System.Text.Json.Serialization.JsonPropertyName("phone")]
            public string Phone { get; set; }

            /// <summary>
            /// UserId is read as a string, so a numeric JSON userId makes System.Text.Json throw,
            /// and the catch in LoginAsync or VerifyEmailAsync reports that as an error.
            /// </summary>
            [System.Text.Json.Serialization.JsonPropertyName("userId")]
            public string UserId { get; set; }
        }
    }
}
