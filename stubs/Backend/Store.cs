// Stand-in for the app's API server: its data, in memory. MarkPaid and AddPayout stand for the
// payment provider and the payout service; only a test's own call in process reaches them.
using System.Security.Cryptography;
using System.Text;

namespace Backend;

public class User
{
    public string Id { get; } = Guid.NewGuid().ToString("N");
    public required string Email { get; init; }
    public required string PasswordHash { get; set; }
    public required string Role { get; init; }
    public required string FirstName { get; init; }
    public required string LastName { get; init; }
    public required string PhoneCode { get; init; }
    public required string LocalNumber { get; init; }
    public bool Verified { get; set; }
    public string? VerificationCode { get; set; }
    public string? ResetCode { get; set; }
}

public class StoredBook
{
    public string Id { get; } = Guid.NewGuid().ToString("N");
    public required string AuthorId { get; init; }
    public string Title { get; set; } = "";
    public string? Description { get; set; }
    public string? AuthorName { get; set; }
    public decimal Price { get; set; }
    public byte[]? BookFile { get; set; }
    public byte[]? ExtractFile { get; set; }
    public byte[]? CoverFile { get; set; }
}

public class Purchase
{
    public string Id { get; } = Guid.NewGuid().ToString("N");
    public required string UserId { get; init; }
    public required string BookId { get; init; }
    public decimal Amount { get; init; }
    public bool Paid { get; set; }
}

public record Payout(string Id, decimal Amount, string Operator, string PhoneNumber, DateTime ProcessedAt);

public class Store
{
    public object Lock { get; } = new();
    public List<User> Users { get; } = new();
    public Dictionary<string, string> Tokens { get; } = new();
    public List<StoredBook> Books { get; } = new();
    public List<Purchase> Purchases { get; } = new();
    public Dictionary<string, List<Payout>> Payouts { get; } = new();

    public static string Hash(string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));

    public static string NewCode() => RandomNumberGenerator.GetInt32(100000, 1000000).ToString();

    public string NewToken(User user)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        lock (Lock)
            Tokens[token] = user.Id;
        return token;
    }

    /// <summary>The payment provider's part: the user's pending purchases of the book become paid.</summary>
    public int MarkPaid(string email, string bookId)
    {
        lock (Lock)
        {
            var user = Users.Single(u => u.Email.Equals(email, StringComparison.OrdinalIgnoreCase));
            var pending = Purchases.Where(p => p.UserId == user.Id && p.BookId == bookId && !p.Paid).ToList();
            pending.ForEach(p => p.Paid = true);
            return pending.Count;
        }
    }

    /// <summary>The payout service's part: a withdrawal made for the author.</summary>
    public Payout AddPayout(string email, decimal amount, string @operator, string phoneNumber, DateTime processedAt)
    {
        lock (Lock)
        {
            var user = Users.Single(u => u.Email.Equals(email, StringComparison.OrdinalIgnoreCase));
            var payout = new Payout(Guid.NewGuid().ToString("N")[..12], amount, @operator, phoneNumber, processedAt);
            if (!Payouts.TryGetValue(user.Id, out var list))
                Payouts[user.Id] = list = new();
            list.Add(payout);
            return payout;
        }
    }
}
