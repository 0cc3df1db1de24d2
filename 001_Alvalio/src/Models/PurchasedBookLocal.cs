using SQLite;

namespace Alvalio.Models
{
    /// <summary>
    /// A bought book kept on the phone: who bought it, what the lists show, and where its
    /// encrypted file is.
    /// </summary>
    public class PurchasedBookLocal
    {
        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }
        public string BookId { get; set; }
        public string UserId { get; set; }
        public string Title { get; set; }
        public string AuthorName { get; set; }
        public string CoverUrl { get; set; }
        public string FilePath { get; set; }
    }
}
