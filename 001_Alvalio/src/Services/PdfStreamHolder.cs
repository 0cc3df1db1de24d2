namespace Alvalio.Services
{
    /// <summary>
    /// Hands the document to open from the page that fetched it to the reader page.
    /// </summary>
    public static class PdfStreamHolder
    {
        public static MemoryStream? PdfStream { get; set; }
    }
}
