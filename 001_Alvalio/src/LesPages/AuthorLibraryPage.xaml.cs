/*
 * Shows the author's book list in one of three visual states: a loading indicator, an empty
 * message, or the book collection. The page creates its own AuthorLibraryViewModel and reloads it
 * on every appearance. It also re-checks the state whenever IsLoading or the book collection
 * changes. UpdateUI is the only place that sets these visibilities, and it always does so on the
 * main thread. Buttons open the book form or share a catalogue link built from the user id.
 */
using Microsoft.Maui.Controls;
using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Alvalio.ViewModels;
using Alvalio.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Alvalio.LesPages
{
    public partial class AuthorLibraryPage : ContentPage
    {
        /// <summary>
        /// Starts in the loading state so neither the list nor the empty message shows before the
        /// first load; assigning BindingContext here raises OnBindingContextChanged, which attaches
        /// the change handlers.
        /// </summary>
        public AuthorLibraryPage()
        {
            InitializeComponent();

            // Initialisation du ViewModel
            BindingContext = new AuthorLibraryViewModel();

            // Masquer les éléments au démarrage
            EmptyMessageLayout.IsVisible = false;
            BooksCollectionView.IsVisible = false;
            LoadingIndicator.IsVisible = true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Charger les livres
            if (BindingContext is AuthorLibraryViewModel vm)
            {
                // Runs again each time the page appears, for example after returning from
                // BookFormPage, then applies the final loading state and count explicitly.
                await vm.LoadAuthorBooks();
                UpdateUI(vm.IsLoading, vm.AuthorBooks.Count);
            }
        }

        /// <summary>
        /// Example: loading hides both the list and the empty message; not loading with 3 books
        /// shows only the list; not loading with 0 books shows only the empty message and sets its
        /// text.
        /// </summary>
        private void UpdateUI(bool isLoading, int booksCount)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (isLoading)
                {
                    LoadingIndicator.IsVisible = true;
                    EmptyMessageLayout.IsVisible = false;
                    BooksCollectionView.IsVisible = false;
                }
                else
                {
                    LoadingIndicator.IsVisible = false;
                    bool hasBooks = booksCount > 0;
                    EmptyMessageLayout.IsVisible = !hasBooks;
                    BooksCollectionView.IsVisible = hasBooks;

                    if (!hasBooks)
                    {
                        EmptyMessageLabel.Text = "Vous n'avez pas encore ajouté de livre dans votre bibliothèque";
                    }
                }
            });
        }

        // Observer les changements du ViewModel
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is AuthorLibraryViewModel vm)
            {
                vm.PropertyChanged += (sender, e) =>
                {
                    // Only IsLoading changes affect the layout; other property notifications are
                    // ignored.
                    if (e.PropertyName == nameof(AuthorLibraryViewModel.IsLoading))
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            UpdateUI(vm.IsLoading, vm.AuthorBooks.Count);
                        });
                    }
                };

                // Adding or removing a book re-runs UpdateUI with the new count.
                vm.AuthorBooks.CollectionChanged += (sender, e) =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        UpdateUI(vm.IsLoading, vm.AuthorBooks.Count);
                    });
                };
            }
        }

        private async void OnAddClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new BookFormPage());
        }

        private async void OnShareCatalogClicked(object sender, EventArgs e)
        {
            try
            {
                var authService = App.Services.GetRequiredService<AuthService>();

                string userId = authService.GetUserId();
                // A null or empty id stops here with an alert, before any link is built.
                if (string.IsNullOrEmpty(userId))
                {
                    await DisplayAlert("Erreur", "Impossible de récupérer votre identifiant.", "OK");
                    return;
                }

                string shareUrl = $"https://library.example/share/author/{userId}";
                string shareText = $"📚 Découvrez tous mes livres sur Alvalio :\n{shareUrl}";

                await Share.Default.RequestAsync(new ShareTextRequest
                {
                    Text = shareText,
                    Title = "Partager mon catalogue Alvalio"
                });
            }
            catch (Exception ex)
            {
                // Any failure while resolving the service or sharing is shown to the user rather
                // than escaping the async void handler.
                await DisplayAlert("Erreur", $"Impossible de partager le catalogue : {ex.Message}", "OK");
            }
        }
    }
}
