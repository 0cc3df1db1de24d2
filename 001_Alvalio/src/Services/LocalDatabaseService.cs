/*
 * Keeps a per-user list of purchased books in the SQLite file purchasedbooks.db under the app data
 * folder, using sqlite-net's async connection. The constructor blocks until the table exists, and
 * every query method first calls EnsureDatabaseInitialized, which opens the connection when
 * _database is still null. The current user comes from the UserId preference.
 * BookExistsForUserAsync, GetPurchasedBooksByUserAsync and RemoveDuplicateBooksForUserAsync let
 * exceptions reach the caller; the others catch and log them, returning an empty list or false
 * where a value is expected.
 */
using SQLite;
using Alvalio.Models;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;

namespace Alvalio.Services
{
    public class LocalDatabaseService
    {
        private SQLiteAsyncConnection? _database;
        /// <summary>
        /// Static, so all instances share it: after one instance has initialized, later instances
        /// skip InitializeAsync and keep their own _database null until EnsureDatabaseInitialized
        /// opens it on first use.
        /// </summary>
        private static bool _initialized = false;

        public LocalDatabaseService()
        {
            // Runs initialization on a pool thread and blocks until it finishes, so the table
            // exists before the constructor returns unless opening failed.
            System.Threading.Tasks.Task.Run(async () => await InitializeAsync()).Wait(); // Synchronous wait
        }

        private async Task InitializeAsync()
        {
            if (_initialized) return;

            try
            {
                var dbPath = Path.Combine(FileSystem.AppDataDirectory, "purchasedbooks.db");
                System.Console.WriteLine($" Database path: {dbPath}");

                _database = new SQLiteAsyncConnection(dbPath);
                await _database.CreateTableAsync<PurchasedBookLocal>();

                System.Console.WriteLine($" Table 'PurchasedBookLocal' créée avec succès.");
                _initialized = true;
            }
            catch (System.Exception ex)
            {
                // Failures are only logged and _initialized stays false, so a later instance tries
                // again and query methods retry through EnsureDatabaseInitialized.
                System.Console.WriteLine($" Erreur lors de l'initialisation de la base locale : {ex.Message}");
            }
        }

        private async Task EnsureDatabaseInitialized()
        {
            // Reopens the same file; CreateTableAsync leaves an existing table and its rows in
            // place.
            if (_database == null)
            {
                try
                {
                    var dbPath = Path.Combine(FileSystem.AppDataDirectory, "purchasedbooks.db");
                    System.Console.WriteLine($" (Re)init DB path: {dbPath}");

                    _database = new SQLiteAsyncConnection(dbPath);
                    await _database.CreateTableAsync<PurchasedBookLocal>();

                    System.Console.WriteLine($" Table 'PurchasedBookLocal' assurée.");
                }
                catch (System.Exception ex)
                {
                    // If opening fails, _database may stay null, and the caller's next query
                    // throws.
                    System.Console.WriteLine($" Erreur dans EnsureDatabaseInitialized : {ex.Message}");
                }
            }
        }

        public async Task AddBookAsync(PurchasedBookLocal book)
        {
            try
            {
                // A book without a UserId is assigned the current user, or an empty string if none
                // is stored.
                if (string.IsNullOrEmpty(book.UserId))
                {
                    book.UserId = Preferences.Get("UserId", "");
                }
                await EnsureDatabaseInitialized();
                // Nothing checks for an existing BookId here, so adding a book twice stores two
                // rows; RemoveDuplicateBooksForUserAsync removes such repeats.
                await _database.InsertAsync(book);
                System.Console.WriteLine($" Livre ajouté localement : {book.BookId} pour l'utilisateur {book.UserId}");
            }
            catch (System.Exception ex)
            {
                // Insert failures are logged, not thrown, so the caller cannot tell that the book
                // was not saved.
                System.Console.WriteLine($" Erreur dans AddBookAsync : {ex.Message}");
            }
        }

        public async Task<List<PurchasedBookLocal>> GetPurchasedBooksAsync()
        {
            try
            {
                await EnsureDatabaseInitialized();

                var userId = Preferences.Get("UserId", "");
                System.Console.WriteLine($" Lecture des livres pour l'utilisateur : {userId}");

                // With no stored user, no rows are read, so books saved under an empty UserId are
                // not returned here.
                if (string.IsNullOrWhiteSpace(userId))
                {
                    System.Console.WriteLine($" Aucun UserId trouvé dans les préférences. Impossible de charger les livres.");
                    return new List<PurchasedBookLocal>();
                }

                // sqlite-net turns this Where into a SQL filter, so only the current user's rows
                // are loaded.
                var books = await _database.Table<PurchasedBookLocal>()
                    .Where(b => b.UserId == userId)
                    .ToListAsync();

                System.Console.WriteLine($" Nombre de livres trouvés : {books.Count}");
                return books;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($" Erreur dans GetPurchasedBooksAsync : {ex.Message}");
                return new List<PurchasedBookLocal>();
            }
        }

        public async Task<bool> BookExistsAsync(string bookId)
        {
            try
            {
                await EnsureDatabaseInitialized();
                // Matches the book for any user; BookExistsForUserAsync limits the check to one
                // user.
                var exists = await _database.Table<PurchasedBookLocal>()
                    .Where(b => b.BookId == bookId)
                    .FirstOrDefaultAsync() != null;

                System.Console.WriteLine($" Livre avec ID {bookId} existe : {exists}");
                return exists;
            }
            catch (System.Exception ex)
            {
                // A query error reads as "not present", the same as a real miss.
                System.Console.WriteLine($" Erreur dans BookExistsAsync : {ex.Message}");
                return false;
            }
        }

        public async Task<bool> BookExistsForUserAsync(string bookId, string userId)
        {
            await EnsureDatabaseInitialized();
            // No catch here: errors, including a null _database after a failed open, reach the
            // caller.
            return await _database.Table<PurchasedBookLocal>()
                .Where(b => b.BookId == bookId && b.UserId == userId)
                .FirstOrDefaultAsync() != null;
        }

        public async Task<List<PurchasedBookLocal>> GetPurchasedBooksByUserAsync(string userId)
        {
            await EnsureDatabaseInitialized();
            return await _database.Table<PurchasedBookLocal>()
                .Where(b => b.UserId == userId)
                .ToListAsync();
        }

        public async Task ClearAllAsync()
        {
            try
            {
                await EnsureDatabaseInitialized();
                // Deletes every row for every user, not only the current one.
                await _database.DeleteAllAsync<PurchasedBookLocal>();
                System.Console.WriteLine($" Tous les livres locaux ont été supprimés.");
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($" Erreur dans ClearAllAsync : {ex.Message}");
            }
        }

        public async Task RemoveDuplicateBooksForUserAsync(string userId)
        {
            await EnsureDatabaseInitialized();

            // Reads all of the user's rows, then groups them in memory by BookId.
            var books = await GetPurchasedBooksByUserAsync(userId);
            var groups = books.GroupBy(b => b.BookId);

            foreach (var group in groups)
            {
                // The row kept is the first the query returned; for rows A, A, B the groups are A
                // with two rows and B with one, so only one A row is deleted.
                var duplicates = group.Skip(1).ToList(); // Garder le premier, supprimer le reste
                foreach (var dup in duplicates)
                {
                    await _database.DeleteAsync(dup);
                }
            }
        }
    }
}
