/*
 * Takes a book id from the Shell navigation query, fetches that book, then replaces itself on the
 * navigation stack with a details page, or shows a loading, not-found or error message in a status
 * label.
 */
using Alvalio.Models;
using Alvalio.Services;

namespace Alvalio.LesPages
{
    [QueryProperty(nameof(BookId), "id")]
    public partial class DeepBookDetailsPage : ContentPage
    {
        private string _bookId;
        public string BookId
        {
            get => _bookId;
            set
            {
                _bookId = value;
                // Setting the id starts the load without awaiting it.
                LoadBookAsync(_bookId);
            }
        }

        private readonly BookService _bookService = new BookService();

        public DeepBookDetailsPage()
        {
            InitializeComponent();
        }

        private async void LoadBookAsync(string bookId)
        {
            try
            {
                StatusLabel.Text = "Chargement du livre...";
                Book book = await _bookService.GetBookByIdAsync(bookId);
                if (book == null)
                {
                    StatusLabel.Text = "Livre introuvable.";
                    return;
                }
                await Shell.Current.Navigation.PushAsync(new BookDetailsPage(book));
                // Removing this page after the push means going back from the details page skips
                // this loader.
                Shell.Current.Navigation.RemovePage(this);
            }
            catch (Exception)
            {
                // Errors from either the fetch or the navigation land here.
                StatusLabel.Text = "Erreur lors du chargement du livre.";
            }
        }
    }
}
