/*
 * Displays a PDF passed in through the static PdfStreamHolder, with screenshot protection on while
 * the page is visible. Appearing takes the stream, rewinds it and loads it into the viewer;
 * disappearing unloads, disposes and clears it, so the holder must be refilled before each
 * showing.
 */
using Alvalio.Services;
using Alvalio.Platforms.Android;

namespace Alvalio.LesPages;

public partial class BookReaderPage : ContentPage
{
    private MemoryStream? _activeStream;

    public BookReaderPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Enable screenshot protection
        ScreenshotProtection.Enable();

        try
        {
            if (PdfStreamHolder.PdfStream != null)
            {
                _activeStream = PdfStreamHolder.PdfStream;

                // Only seekable streams are rewound, so loading starts at the first byte even if
                // the stream was read before.
                if (_activeStream.CanSeek)
                {
                    _activeStream.Seek(0, SeekOrigin.Begin);
                }

                PdfViewer.LoadDocument(_activeStream);
            }
            else
            {
                DisplayAlert("Erreur", "Aucun document PDF à afficher.", "Fermer");
            }
        }
        catch (Exception)
        {
            DisplayAlert("Erreur", "Impossible d'afficher le document.", "Fermer");
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        try
        {
            PdfViewer.UnloadDocument();

            _activeStream?.Dispose();
            _activeStream = null;

            // With the holder cleared, a later appearance without a new stream shows the
            // no-document alert.
            PdfStreamHolder.PdfStream = null;

            // Disable screenshot protection
            ScreenshotProtection.Disable();
        }
        catch (Exception)
        {
        }
    }
}
