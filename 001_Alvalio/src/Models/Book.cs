namespace Alvalio.Models
{
    /// <summary>
    /// A book as the API sends it; SalesCount and Revenue are filled for its author's library.
    /// </summary>
    public class Book
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string AuthorName { get; set; }
        public string AuthorId { get; set; }
        public decimal Price { get; set; }
        public string CoverUrl { get; set; }
        public string ExtractUrl { get; set; }
        public int SalesCount { get; set; }
        public decimal Revenue { get; set; }
    }

    /// <summary>
    /// A new book and its files, as the add form sends it.
    /// </summary>
    public class BookUploadModel
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string AuthorName { get; set; }
        public decimal Price { get; set; }
        public Stream BookFile { get; set; }
        public Stream ExtractFile { get; set; }
        public Stream CoverFile { get; set; }
    }

    /// <summary>
    /// A changed book; a file left null keeps the stored one.
    /// </summary>
    public class BookUpdateModel : BookUploadModel
    {
        public string Id { get; set; }
    }

    public class CountryCode
    {
        public string Emoji { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }

        public override string ToString() => $"{Emoji} {Code}";
    }

    public class PayoutHistoryDto
    {
        public string Id { get; set; }
        public decimal Amount { get; set; }
        public string Operator { get; set; }
        public string PhoneNumber { get; set; }
        public DateTime ProcessedAt { get; set; }
    }
}
