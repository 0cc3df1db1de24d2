using Alvalio.ViewModels;
using Alvalio.Models;

namespace Alvalio.LesPages
{
    [QueryProperty(nameof(SelectedBook), nameof(SelectedBook))]
    public partial class EditBookPage : ContentPage
    {
        /// <summary>
        /// Filled by Shell from the navigation parameter named SelectedBook.
        /// </summary>
        public Book SelectedBook { get; set; }
        
        // Cette variable nous servira à ne charger le ViewModel qu'une seule fois
        private bool _isInitialized;

        public EditBookPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // On exécute ceci SEULEMENT s'il n'est pas déjà initialisé
            if (!_isInitialized && SelectedBook != null)
            {
                // Built here rather than in the constructor, because Shell assigns SelectedBook
                // only after the page is constructed.
                BindingContext = new EditBookViewModel(SelectedBook);
                _isInitialized = true;
            }
        }
    }
}
