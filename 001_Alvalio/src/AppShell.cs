/*
 * Builds the app's navigation: four top-level pages and an author tab bar as shell items, and two
 * pages registered for pushing, then picks the start item from the stored session. The login page
 * is resolved from the service container, which must already be in place when this constructor
 * runs; the other pages are created from their types.
 */
using Alvalio.LesPages;
using Alvalio.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Alvalio
{
    /// <summary>
    /// The app's routes. It opens on the stored role's home when a session is stored, else on the
    /// login page.
    /// </summary>
    public class AppShell : Shell
    {
        public AppShell(AuthService authService)
        {
            // There is no flyout menu, so pages are reached only through routes and the author tab
            // bar.
            FlyoutBehavior = FlyoutBehavior.Disabled;

            var login = Add("login", new DataTemplate(() => App.Services.GetRequiredService<LoginPage>()));
            var readerHome = Add("readerhome", new DataTemplate(typeof(ReaderHomePage)));
            Add("deepbookdetails", new DataTemplate(typeof(DeepBookDetailsPage)));
            Add("purchasedbookpage", new DataTemplate(typeof(PurchasedBooksPage)));

            var authorHome = new TabBar { Route = "authorhome" };
            authorHome.Items.Add(new ShellContent { Title = "Ma Bibliothèque", Route = "library", ContentTemplate = new DataTemplate(typeof(AuthorLibraryPage)) });
            authorHome.Items.Add(new ShellContent { Title = "Retraits", Route = "payouts", ContentTemplate = new DataTemplate(typeof(HistoryPayoutPage)) });
            Items.Add(authorHome);

            Routing.RegisterRoute("editbook", typeof(EditBookPage));
            Routing.RegisterRoute("publicauthorcatalog", typeof(PublicAuthorCatalogPage));

            // Not logged in gives the login page, role "Auteur" gives the author tab bar, and any
            // other role gives reader home.
            CurrentItem = !authService.IsUserLoggedIn() ? login
                : authService.GetUserRole() == "Auteur" ? authorHome : readerHome;
        }

        private ShellItem Add(string route, DataTemplate template)
        {
            ShellItem item = new ShellContent { Route = route, ContentTemplate = template };
            Items.Add(item);
            return item;
        }
    }
}
