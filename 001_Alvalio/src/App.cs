using Alvalio.Converters;
using Alvalio.Services;

namespace Alvalio
{
    public class App : Application
    {
        private readonly AuthService _authService;

        public App(AuthService authService)
        {
            _authService = authService;
            Resources.Add("InverseBooleanConverter", new InverseBooleanConverter());
        }

        /// <summary>
        /// The services of the running app, for the pages that look one up.
        /// </summary>
        public static IServiceProvider Services { get; set; }

        protected override Window CreateWindow(IActivationState? activationState) => new Window(new AppShell(_authService));

        /// <summary>
        /// Shared links: a book opens its details once logged in (kept for after the login
        /// otherwise); an author opens that author's public catalogue.
        /// </summary>
        protected override async void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);
            var segments = uri.AbsolutePath.Trim('/').Split('/');
            if (segments.Length != 3 || segments[0] != "share" || Shell.Current == null)
                return;

            string id = Uri.EscapeDataString(segments[2]);
            if (segments[1] == "book")
            {
                if (_authService.IsUserLoggedIn())
                {
                    await Shell.Current.GoToAsync($"//deepbookdetails?id={id}");
                }
                else
                {
                    Preferences.Set("PendingBookId", segments[2]);
                    await Shell.Current.GoToAsync("//login");
                }
            }
            else if (segments[1] == "author")
            {
                await Shell.Current.GoToAsync($"publicauthorcatalog?authorId={id}");
            }
        }
    }
}
