/*
 * Checks two services beneath the screens, each on a fresh phone. EncryptionService must write the
 * same book differently each time, read each file back intact and refuse a truncated one.
 * LocalDatabaseService must tie each stored book to a user, taking the current user from
 * preferences when a book names none.
 */
using Alvalio.Models;
using Alvalio.Services;

namespace Tests;

/// <summary>The rules that the reader's and author's jobs rest on, on a phone of their own.</summary>
public class ServiceRuleTests
{
    /// <summary>
    /// Each phone gets its own new temporary directory, so files and stores left by other tests
    /// don't show up.
    /// </summary>
    static Device.Phone NewPhone()
    {
        var phone = new Device.Phone(Path.Combine(Path.GetTempPath(), "alvalio-" + Guid.NewGuid().ToString("N")));
        phone.Install();
        return phone;
    }

    [Fact]
    public async Task EncryptedBooksReadBackOnlyWhole()
    {
        var phone = NewPhone();
        var book = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 " + new string('x', 100));
        var first = Path.Combine(phone.FileSystem.AppDataDirectory, "books", "a.enc");
        var second = Path.Combine(phone.FileSystem.AppDataDirectory, "b.enc");
        await EncryptionService.EncryptAndSaveAsync(book, first);
        // The stream variant reads from a MemoryStream and writes to a file at the data
        // directory's root.
        await EncryptionService.EncryptStreamAsync(new MemoryStream(book), second);

        // Equal input gives different files, yet both decrypt back to the original.
        Assert.NotEqual(File.ReadAllBytes(first), File.ReadAllBytes(second));
        Assert.Equal(book, (await EncryptionService.DecryptAsync(first)).ToArray());
        Assert.Equal(book, (await EncryptionService.DecryptAsync(second)).ToArray());

        // Cutting off the last five bytes must make decryption throw a CryptographicException or a
        // subtype instead of returning partial content.
        File.WriteAllBytes(second, File.ReadAllBytes(second)[..^5]);
        await Assert.ThrowsAnyAsync<System.Security.Cryptography.CryptographicException>(() => EncryptionService.DecryptAsync(second));
    }

    [Fact]
    public async Task TheLocalStoreKeepsEachUsersBooksApart()
    {
        var phone = NewPhone();
        var store = new LocalDatabaseService();
        // Nothing is listed before any user id is stored in preferences.
        Assert.Empty(await store.GetPurchasedBooksAsync());

        phone.Preferences.Set("UserId", "u1");
        // A book without a UserId is taken as the current user's, u1, and the same book added
        // twice is kept twice, hence the count of 2.
        await store.AddBookAsync(new PurchasedBookLocal { BookId = "b1" });
        await store.AddBookAsync(new PurchasedBookLocal { BookId = "b1" });
        await store.AddBookAsync(new PurchasedBookLocal { BookId = "b2", UserId = "u2" });

        Assert.Equal(2, (await store.GetPurchasedBooksAsync()).Count);
        Assert.True(await store.BookExistsForUserAsync("b2", "u2"));
        Assert.False(await store.BookExistsForUserAsync("b2", "u1"));
        // Removing duplicates for u1 leaves a single b1 record.
        await store.RemoveDuplicateBooksForUserAsync("u1");
        Assert.Equal("b1", Assert.Single(await store.GetPurchasedBooksAsync()).BookId);
    }
}
