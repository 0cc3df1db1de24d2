/*
 * Reader home screen that turns button taps into navigation: logging out, opening an external chat
 * link, and pushing the book list or purchased books pages. DownloadSession holds one book's
 * download state: temporary file path, bytes received, pause flag and its own cancellation source.
 */
using Alvalio.Services;

namespace Alvalio.LesPages
{
    public class DownloadSession
    {
        public Models.Book Book { get; set; } = null!;
        public string? TempFilePath { get; set; }
        public long BytesDownloaded { get; set; }
        public CancellationTokenSource CancellationTokenSource { get; set; } = new();
        public bool IsPaused { get; set; }
    }

    public partial class ReaderHomePage : ContentPage
    {
        private readonly AuthService _authService;

        public ReaderHomePage()
        {
            InitializeComponent();
            // The page builds its own AuthService over a fresh HttpClient, so logout acts on this
            // instance.
            _authService = new AuthService(new HttpClient());
            NavigationPage.SetHasNavigationBar(this, true);
        }

        private async void OnLogoutClicked(object? sender, EventArgs e)
        {
            _authService.Logout();
            // The leading "//" makes this an absolute Shell route, replacing the navigation stack
            // rather than pushing onto it.
            await Shell.Current.GoToAsync("//login");
        }

        private async void OnWhatsAppGroupClicked(object? sender, EventArgs e)
        {
            try
            {
                await Launcher.OpenAsync("https://chat.whatsapp.com/INVITE_CODE_PLACEHOLDER");
            }
            catch (Exception ex)
            {
                // Launcher failures are caught here because an exception escaping an async void
                // handler would go unhandled.
                await DisplayAlert("Erreur", "Impossible d'ouvrir WhatsApp: " + ex.Message, "OK");
            }
        }

        private async void OnBooksClicked(object? sender, EventArgs e)
        {
            // Pushing onto this page's navigation stack lets the back action return to the home
            // screen.
            await Navigation.PushAsync(new BooksListPage());
        }

        private async void OnMyBooksClicked(object? sender, EventArgs e)
        {
            await Navigation.PushAsync(new PurchasedBooksPage());
        }
    }
}
