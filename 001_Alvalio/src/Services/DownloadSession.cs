/*
 * Holds the state of one book download: the book, its partial file path, bytes received, a pause
 * flag and a cancellation source.
 */
using Alvalio.Models;

namespace Alvalio.Services
{
    public class DownloadSession
    {
        public Book Book { get; set; }
        public string TempFilePath { get; set; }
        public long BytesDownloaded { get; set; }
        public bool IsPaused { get; set; }
        public CancellationTokenSource CancellationTokenSource { get; set; } = new CancellationTokenSource();
    }
}
