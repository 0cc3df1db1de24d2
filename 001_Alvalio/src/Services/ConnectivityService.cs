using Microsoft.Maui.Networking;

namespace Alvalio.Services
{
    /// <summary>
    /// Checks run only on the network state the platform reports; a network with no real Internet
    /// behind it can still pass.
    /// </summary>
    public static class ConnectivityService
    {
        // Fonction pour vérifier la connexion Internet
        public static async Task<bool> CheckInternetConnectionAsync()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                return true;
            }
            else
            {
                // Afficher un message d'erreur via l'UI si la connexion est inexistante
                await Shell.Current.DisplayAlert("Connexion requise", "Vous n'avez pas de connexion Internet. Veuillez vérifier votre connexion.", "OK");
                return false;
            }
        }

        // Fonction qui vérifie la connexion avant d'exécuter une action
        public static async Task ExecuteWithNetworkCheckAsync(Func<Task> action)
        {
            // Without Internet access the action is skipped silently, after the alert shown by the
            // check.
            if (!await CheckInternetConnectionAsync())
            {
                // Si la connexion est perdue, on arrête l'exécution de l'action
                return;
            }

            try
            {
                // On essaie d'exécuter l'action si la connexion est valide
                await action();
            }
            catch (Exception ex)
            {
                // Vérification si c'est une erreur de connexion
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    // Si la connexion est perdue pendant l'action
                    await Shell.Current.DisplayAlert("Connexion perdue", "La connexion a été perdue pendant l'opération. Veuillez réessayer.", "OK");
                }
                else
                {
                    // Gérer d'autres exceptions ici
                    await Shell.Current.DisplayAlert("Erreur", ex.Message, "OK");
                }
            }
        }
    }
}
