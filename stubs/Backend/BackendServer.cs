// Stand-in for the app's API server: every endpoint that the app's services call, in memory.
// E-mail is outside: each code that would be mailed is printed on the console instead.
using System.Globalization;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace Backend;

public record RegisterRequest(string? Email, string? Password, string? ConfirmPassword, string? Role, string? FirstName, string? LastName, string? PhoneCode, string? LocalNumber);
public record VerifyRequest(string? Email, string? VerificationCode);
public record LoginRequest(string? EmailOrPhone, string? Password);
public record EmailRequest(string? Email);
public record ResetRequest(string? Email, string? NewPassword, string? VerificationCode);

public static class BackendServer
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    /// <summary>The server on the address of --urls (default 127.0.0.1:5080); port 0 takes a free one.</summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls(DefaultUrl);
        builder.Logging.ClearProviders();
        builder.Services.AddSingleton<Store>();
        var app = builder.Build();
        var store = app.Services.GetRequiredService<Store>();
        MapAuth(app, store);
        MapBooks(app, store);
        MapPurchases(app, store);
        return app;
    }

    /// <summary>The address the started server listens on, ending with a slash.</summary>
    public static string Address(WebApplication app) =>
        app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First().TrimEnd('/') + "/";

    private static IResult Fail(int status, string message) => Results.Text(message, "text/plain; charset=utf-8", statusCode: status);

    private static User? Bearer(HttpContext context, Store store)
    {
        var header = context.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return null;
        lock (store.Lock)
            return store.Tokens.TryGetValue(header[7..].Trim(), out var id) ? store.Users.FirstOrDefault(u => u.Id == id) : null;
    }

    private static void Mail(string email, string what, string code) => Console.WriteLine($"[e-mail to {email}] {what} : {code}");

    private static object Session(Store store, User user, string message) => new
    {
        message,
        token = store.NewToken(user),
        expiration = DateTime.UtcNow.AddDays(7).ToString("o"),
        role = user.Role,
        name = $"{user.FirstName} {user.LastName}",
        phone = user.PhoneCode + user.LocalNumber,
        userId = user.Id,
    };

    private static User? ByEmail(Store store, string? email) =>
        store.Users.FirstOrDefault(u => u.Email.Equals(email?.Trim() ?? "", StringComparison.OrdinalIgnoreCase));

    private static void MapAuth(WebApplication app, Store store)
    {
        app.MapPost("api/Auth/Register", (RegisterRequest r) =>
        {
            string?[] fields = { r.Email, r.Password, r.Role, r.FirstName, r.LastName, r.PhoneCode, r.LocalNumber };
            if (fields.Any(string.IsNullOrWhiteSpace))
                return Fail(400, "Tous les champs sont obligatoires.");
            if (r.Role != "Auteur" && r.Role != "Lecteur")
                return Fail(400, "Le rôle doit être Auteur ou Lecteur.");
            if (r.ConfirmPassword != null && r.ConfirmPassword != r.Password)
                return Fail(400, "Les mots de passe ne correspondent pas.");
            lock (store.Lock)
            {
                if (ByEmail(store, r.Email) != null)
                    return Fail(409, "Un compte existe déjà avec cet e-mail.");
                var user = new User { Email = r.Email!.Trim(), PasswordHash = Store.Hash(r.Password!), Role = r.Role!, FirstName = r.FirstName!, LastName = r.LastName!, PhoneCode = r.PhoneCode!, LocalNumber = r.LocalNumber!, VerificationCode = Store.NewCode() };
                store.Users.Add(user);
                Mail(user.Email, "code de vérification", user.VerificationCode);
            }
            return Results.Ok(new { message = "Inscription réussie. Un code de vérification a été envoyé." });
        });

        app.MapPost("api/Auth/verify-email", (VerifyRequest r) =>
        {
            lock (store.Lock)
            {
                var user = ByEmail(store, r.Email);
                if (user == null)
                    return Fail(404, "Aucun compte pour cet e-mail.");
                if (user.VerificationCode == null || user.VerificationCode != r.VerificationCode?.Trim())
                    return Fail(400, "Code de vérification invalide.");
                user.Verified = true;
                user.VerificationCode = null;
                return Results.Ok(Session(store, user, "E-mail vérifié."));
            }
        });

        app.MapPost("api/Auth/Login", (LoginRequest r) =>
        {
            var login = r.EmailOrPhone?.Trim().Replace(" ", "") ?? "";
            lock (store.Lock)
            {
                var user = store.Users.FirstOrDefault(u => u.Email.Equals(login, StringComparison.OrdinalIgnoreCase) || u.LocalNumber == login || u.PhoneCode + u.LocalNumber == login);
                if (user == null || user.PasswordHash != Store.Hash(r.Password ?? ""))
                    return Fail(401, "Identifiants incorrects.");
                if (!user.Verified)
                    return Fail(403, "Veuillez d'abord vérifier votre e-mail.");
                return Results.Ok(Session(store, user, "Connexion réussie."));
            }
        });

        app.MapGet("api/Auth/GetUserRole", (string? email) =>
        {
            lock (store.Lock)
                return ByEmail(store, email) is User user ? Results.Text(user.Role) : Fail(404, "Utilisateur introuvable.");
        });

        app.MapPost("api/Auth/ResendVerificationCode", (EmailRequest r) =>
        {
            lock (store.Lock)
            {
                var user = ByEmail(store, r.Email);
                if (user == null || user.Verified)
                    return Fail(400, "Aucun compte à vérifier pour cet e-mail.");
                user.VerificationCode = Store.NewCode();
                Mail(user.Email, "code de vérification", user.VerificationCode);
                return Results.Ok(new { message = "Code renvoyé." });
            }
        });

        app.MapPost("api/Auth/forgot-password", (EmailRequest r) =>
        {
            lock (store.Lock)
            {
                var user = ByEmail(store, r.Email);
                if (user == null)
                    return Fail(404, "Aucun compte pour cet e-mail.");
                user.ResetCode = Store.NewCode();
                Mail(user.Email, "code de réinitialisation", user.ResetCode);
                return Results.Ok(new { message = "Code envoyé." });
            }
        });

        app.MapPost("api/Auth/reset-password", (ResetRequest r) =>
        {
            lock (store.Lock)
            {
                var user = ByEmail(store, r.Email);
                if (user == null || user.ResetCode == null || user.ResetCode != r.VerificationCode?.Trim())
                    return Fail(400, "Code de réinitialisation invalide.");
                if (string.IsNullOrWhiteSpace(r.NewPassword))
                    return Fail(400, "Le nouveau mot de passe est obligatoire.");
                user.PasswordHash = Store.Hash(r.NewPassword);
                user.ResetCode = null;
                return Results.Ok(new { message = "Mot de passe réinitialisé." });
            }
        });
    }

    private static object Json(HttpContext context, StoredBook book)
    {
        var root = $"{context.Request.Scheme}://{context.Request.Host}/api/books/";
        return new
        {
            id = book.Id,
            title = book.Title,
            description = book.Description,
            authorName = book.AuthorName,
            authorId = book.AuthorId,
            price = book.Price,
            coverUrl = book.CoverFile == null ? null : root + "cover/" + book.Id,
            extractUrl = book.ExtractFile == null ? null : root + "extract/" + book.Id,
        };
    }

    private static StoredBook? Find(Store store, string id) => store.Books.FirstOrDefault(b => b.Id == id);

    /// <summary>Fills the book from the form; a file sent as keep_existing, or not sent, keeps the stored one.</summary>
    private static async Task<string?> ReadForm(HttpRequest request, StoredBook book)
    {
        var form = await request.ReadFormAsync();
        if (form.ContainsKey("Title"))
            book.Title = form["Title"].ToString();
        if (string.IsNullOrWhiteSpace(book.Title))
            return "Le titre est obligatoire.";
        if (form.ContainsKey("Description"))
            book.Description = form["Description"].ToString();
        if (form.ContainsKey("AuthorName"))
            book.AuthorName = form["AuthorName"].ToString();
        if (form.ContainsKey("Price"))
        {
            if (!decimal.TryParse(form["Price"].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var price) || price < 0)
                return "Le prix est invalide.";
            book.Price = price;
        }
        async Task<byte[]?> File(string name, byte[]? kept)
        {
            if (form.Files.GetFile(name) is not IFormFile file)
                return kept;
            using var memory = new MemoryStream();
            await file.CopyToAsync(memory);
            return memory.ToArray();
        }
        book.BookFile = await File("BookFile", book.BookFile);
        book.ExtractFile = await File("ExtractFile", book.ExtractFile);
        book.CoverFile = await File("CoverFile", book.CoverFile);
        return null;
    }

    private static void MapBooks(WebApplication app, Store store)
    {
        var books = app.MapGroup("api/books");
        books.MapGet("all-books", (HttpContext c) =>
        {
            lock (store.Lock)
                return Results.Ok(store.Books.Select(b => Json(c, b)).ToList());
        });

        books.MapPost("add-book", async (HttpContext c) =>
        {
            var user = Bearer(c, store);
            if (user?.Role != "Auteur")
                return Fail(403, "Seul un auteur connecté peut ajouter un livre.");
            var book = new StoredBook { AuthorId = user.Id };
            if (await ReadForm(c.Request, book) is string error)
                return Fail(400, error);
            if (book.BookFile == null)
                return Fail(400, "Le fichier du livre est obligatoire.");
            lock (store.Lock)
                store.Books.Add(book);
            return Results.Ok(Json(c, book));
        });

        books.MapPut("update-book/{id}", async (HttpContext c, string id) =>
        {
            var user = Bearer(c, store);
            StoredBook? book;
            lock (store.Lock)
                book = Find(store, id);
            if (book == null)
                return Fail(404, "Livre introuvable.");
            if (user == null || book.AuthorId != user.Id)
                return Fail(403, "Seul l'auteur du livre peut le modifier.");
            var copy = new StoredBook { AuthorId = book.AuthorId, Title = book.Title, Description = book.Description, AuthorName = book.AuthorName, Price = book.Price, BookFile = book.BookFile, ExtractFile = book.ExtractFile, CoverFile = book.CoverFile };
            if (await ReadForm(c.Request, copy) is string error)
                return Fail(400, error);
            lock (store.Lock)
                (book.Title, book.Description, book.AuthorName, book.Price, book.BookFile, book.ExtractFile, book.CoverFile) = (copy.Title, copy.Description, copy.AuthorName, copy.Price, copy.BookFile, copy.ExtractFile, copy.CoverFile);
            return Results.Ok(Json(c, book));
        });

        books.MapGet("get-book/{id}", (HttpContext c, string id) =>
        {
            lock (store.Lock)
                return Find(store, id) is StoredBook book ? Results.Ok(Json(c, book)) : Fail(404, "Livre introuvable.");
        });

        books.MapGet("author-books", (HttpContext c) =>
        {
            var user = Bearer(c, store);
            if (user == null)
                return Fail(401, "Connexion requise.");
            lock (store.Lock)
                return Results.Ok(store.Books.Where(b => b.AuthorId == user.Id).Select(b => Json(c, b)).ToList());
        });

        books.MapGet("public-author-books/{authorId}", (HttpContext c, string authorId) =>
        {
            lock (store.Lock)
                return Results.Ok(store.Books.Where(b => b.AuthorId == authorId).Select(b => Json(c, b)).ToList());
        });

        books.MapDelete("delete-book/{id}", (HttpContext c, string id) =>
        {
            var user = Bearer(c, store);
            lock (store.Lock)
            {
                var book = Find(store, id);
                if (book == null)
                    return Fail(404, "Livre introuvable.");
                if (user == null || book.AuthorId != user.Id)
                    return Fail(403, "Seul l'auteur du livre peut le supprimer.");
                store.Books.Remove(book);
                return Results.Ok(new { message = "Livre supprimé." });
            }
        });

        books.MapGet("cover/{id}", (string id) =>
        {
            lock (store.Lock)
                return Find(store, id)?.CoverFile is byte[] cover ? Results.File(cover, "image/jpeg") : Fail(404, "Couverture introuvable.");
        });

        books.MapGet("extract/{id}", (string id) =>
        {
            lock (store.Lock)
                return Find(store, id)?.ExtractFile is byte[] extract ? Results.File(extract, "application/pdf") : Fail(404, "Extrait introuvable.");
        });

        books.MapGet("download/{id}", (HttpContext c, string id) =>
        {
            var user = Bearer(c, store);
            if (user == null)
                return Fail(401, "Connexion requise.");
            lock (store.Lock)
            {
                if (Find(store, id) is not StoredBook book)
                    return Fail(404, "Livre introuvable.");
                if (!store.Purchases.Any(p => p.UserId == user.Id && p.BookId == id && p.Paid))
                    return Fail(403, "Vous n'avez pas acheté ce livre.");
                return Results.File(book.BookFile!, "application/pdf");
            }
        });
    }

    private static void MapPurchases(WebApplication app, Store store)
    {
        IResult ForAuthor(HttpContext c, string bookId, Func<List<Purchase>, object> answer)
        {
            var user = Bearer(c, store);
            lock (store.Lock)
            {
                var book = Find(store, bookId);
                if (book == null)
                    return Fail(404, "Livre introuvable.");
                if (user == null || book.AuthorId != user.Id)
                    return Fail(403, "Réservé à l'auteur du livre.");
                return Results.Ok(answer(store.Purchases.Where(p => p.BookId == bookId && p.Paid).ToList()));
            }
        }

        app.MapGet("api/purchase/sales/{bookId}", (HttpContext c, string bookId) => ForAuthor(c, bookId, paid => paid.Count));
        app.MapGet("api/purchase/revenue/{bookId}", (HttpContext c, string bookId) => ForAuthor(c, bookId, paid => paid.Sum(p => p.Amount)));

        app.MapPost("api/purchase/initiate/{bookId}", (HttpContext c, string bookId) =>
        {
            var user = Bearer(c, store);
            if (user == null)
                return Fail(401, "Connexion requise.");
            lock (store.Lock)
            {
                if (Find(store, bookId) is not StoredBook book)
                    return Fail(404, "Livre introuvable.");
                var purchase = new Purchase { UserId = user.Id, BookId = bookId, Amount = book.Price };
                store.Purchases.Add(purchase);
                return Results.Ok(new { paymentUrl = $"{c.Request.Scheme}://{c.Request.Host}/pay/{purchase.Id}" });
            }
        });

        app.MapGet("pay/{purchaseId}", (string purchaseId) =>
        {
            lock (store.Lock)
            {
                var purchase = store.Purchases.FirstOrDefault(p => p.Id == purchaseId);
                if (purchase == null)
                    return Fail(404, "Paiement introuvable.");
                if (purchase.Paid)
                    return Results.Redirect("alvalio://merci");
                // The page asks to be loaded again each second, as a payment page that waits does.
                return Results.Content($"<html><head><meta http-equiv=\"refresh\" content=\"1\"></head><body><h1>Paiement en attente</h1><p>{purchase.Amount} FCFA</p></body></html>", "text/html; charset=utf-8");
            }
        });

        app.MapGet("api/purchase/has-purchased/{bookId}", (HttpContext c, string bookId) =>
        {
            var user = Bearer(c, store);
            if (user == null)
                return Fail(401, "Connexion requise.");
            lock (store.Lock)
                return Results.Ok(store.Purchases.Any(p => p.UserId == user.Id && p.BookId == bookId && p.Paid));
        });

        app.MapGet("api/purchase/my-books", (HttpContext c) =>
        {
            var user = Bearer(c, store);
            if (user == null)
                return Fail(401, "Connexion requise.");
            lock (store.Lock)
            {
                var paid = store.Purchases.Where(p => p.UserId == user.Id && p.Paid).Select(p => p.BookId).ToHashSet();
                return Results.Ok(store.Books.Where(b => paid.Contains(b.Id)).Select(b => Json(c, b)).ToList());
            }
        });

        app.MapGet("api/payout/history", (HttpContext c) =>
        {
            var user = Bearer(c, store);
            if (user == null)
                return Fail(401, "Connexion requise.");
            lock (store.Lock)
                return Results.Ok(store.Payouts.TryGetValue(user.Id, out var list) ? list.ToList() : new List<Payout>());
        });
    }
}
