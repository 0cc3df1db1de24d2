using System.Resources;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// The viewer's texts, from its resource file in the current UI culture.
    /// </summary>
    public static class SfPdfViewerResources
    {
        private static readonly ResourceManager ResourceManager = new("Syncfusion.Maui.PdfViewer.SfPdfViewerResources", typeof(SfPdfViewerResources).Assembly);

        /// <summary>
        /// The text stored under the key, or null when there is none.
        /// </summary>
        public static string? GetLocalizedString(string key) => ResourceManager.GetString(key);
    }
}
