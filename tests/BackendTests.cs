using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Backend;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Tests;

/// <summary>The backend stand-in, started in the test process on a free loopback port.</summary>
public sealed class BackendHost : IAsyncDisposable
{
    public WebApplication App { get; }
    public Store Store => App.Services.GetRequiredService<Store>();
    public string Address { get; }
    public HttpClient Http { get; }

    public BackendHost()
    {
        App = BackendServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
        App.StartAsync().GetAwaiter().GetResult();
        Address = BackendServer.Address(App);
        Http = new HttpClient { BaseAddress = new Uri(Address) };
    }

    /// <summary>Registers and verifies an account straight in the store, and returns its token.</summary>
    public async Task<string> Account(string email, string role, string password = "secret", string phone = "770000001")
    {
        await Http.PostAsJsonAsync("api/Auth/Register", new { email, password, role, firstName = "Awa", lastName = "Diop", phoneCode = "+221", localNumber = phone });
        var code = Store.Users.Single(u => u.Email == email).VerificationCode;
        var reply = await Http.PostAsJsonAsync("api/Auth/verify-email", new { email, verificationCode = code });
        return (await reply.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString()!;
    }

    public async Task<HttpResponseMessage> Send(HttpMethod method, string path, string? token, HttpContent? content = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = content };
        if (token != null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return await Http.SendAsync(request);
    }

    public async Task<string> AddBook(string token, string title, decimal price)
    {
        var form = new MultipartFormDataContent
        {
            { new StringContent(title), "Title" },
            { new StringContent("Awa Diop"), "AuthorName" },
            { new StringContent(price.ToString()), "Price" },
            { new ByteArrayContent("%PDF-book"u8.ToArray()), "BookFile", "book.pdf" },
            { new ByteArrayContent("%PDF-extract"u8.ToArray()), "ExtractFile", "extract.pdf" },
        };
        var reply = await Send(HttpMethod.Post, "api/books/add-book", token, form);
        return (await reply.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetString()!;
    }

    public async ValueTask DisposeAsync() => await App.DisposeAsync();
}

public class BackendTests
{
    [Fact]
    public async Task LoginTakesTheEmailOrThePhoneOfAVerifiedAccountOnly()
    {
        await using var host = new BackendHost();
        await host.Account("awa@example.sn", "Lecteur");
        foreach (var login in new[] { "awa@example.sn", "770000001", "+221770000001" })
            Assert.True((await host.Http.PostAsJsonAsync("api/Auth/Login", new { emailOrPhone = login, password = "secret" })).IsSuccessStatusCode, login);
        var wrong = await host.Http.PostAsJsonAsync("api/Auth/Login", new { emailOrPhone = "awa@example.sn", password = "nope" });
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
        Assert.Equal("Identifiants incorrects.", await wrong.Content.ReadAsStringAsync());

        await host.Http.PostAsJsonAsync("api/Auth/Register", new { email = "new@example.sn", password = "pw", role = "Auteur", firstName = "A", lastName = "B", phoneCode = "+221", localNumber = "1" });
        Assert.Equal(HttpStatusCode.Forbidden, (await host.Http.PostAsJsonAsync("api/Auth/Login", new { emailOrPhone = "new@example.sn", password = "pw" })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await host.Http.PostAsJsonAsync("api/Auth/verify-email", new { email = "new@example.sn", verificationCode = "000000x" })).StatusCode);
    }

    [Fact]
    public async Task OnlyTheAuthorChangesABookAndKeptFilesStay()
    {
        await using var host = new BackendHost();
        var author = await host.Account("author@example.sn", "Auteur");
        var other = await host.Account("other@example.sn", "Auteur", phone: "2");
        var id = await host.AddBook(author, "Titre", 1500);

        var form = new MultipartFormDataContent { { new StringContent("Nouveau"), "Title" }, { new StringContent("2500,5"), "Price" }, { new StringContent("keep_existing"), "BookFile" } };
        Assert.Equal(HttpStatusCode.Forbidden, (await host.Send(HttpMethod.Put, $"api/books/update-book/{id}", other, form)).StatusCode);
        Assert.True((await host.Send(HttpMethod.Put, $"api/books/update-book/{id}", author, form)).IsSuccessStatusCode);
        var book = host.Store.Books.Single();
        Assert.Equal(("Nouveau", 2500.5m), (book.Title, book.Price));
        Assert.Equal("%PDF-book"u8.ToArray(), book.BookFile);

        Assert.Equal(HttpStatusCode.Forbidden, (await host.Send(HttpMethod.Delete, $"api/books/delete-book/{id}", other)).StatusCode);
        Assert.True((await host.Send(HttpMethod.Delete, $"api/books/delete-book/{id}", author)).IsSuccessStatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await host.Http.GetAsync($"api/books/get-book/{id}")).StatusCode);
    }

    [Fact]
    public async Task ThePaymentUnlocksTheDownloadAndCountsInTheSales()
    {
        await using var host = new BackendHost();
        var author = await host.Account("author@example.sn", "Auteur");
        var reader = await host.Account("reader@example.sn", "Lecteur", phone: "2");
        var id = await host.AddBook(author, "Titre", 1500);
        var initiated = await (await host.Send(HttpMethod.Post, $"api/purchase/initiate/{id}", reader)).Content.ReadFromJsonAsync<JsonElement>();
        var payment = initiated.GetProperty("paymentUrl").GetString()!;
        await host.Send(HttpMethod.Post, $"api/purchase/initiate/{id}", author);

        Assert.Equal(HttpStatusCode.Forbidden, (await host.Send(HttpMethod.Get, $"api/books/download/{id}", reader)).StatusCode);
        Assert.Contains("en attente", await host.Http.GetStringAsync(payment));
        Assert.Equal("0", await (await host.Send(HttpMethod.Get, $"api/purchase/sales/{id}", author)).Content.ReadAsStringAsync());

        host.Store.MarkPaid("reader@example.sn", id);
        var noRedirect = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        Assert.Equal("alvalio://merci", (await noRedirect.GetAsync(payment)).Headers.Location!.OriginalString);
        Assert.Equal("%PDF-book"u8.ToArray(), await (await host.Send(HttpMethod.Get, $"api/books/download/{id}", reader)).Content.ReadAsByteArrayAsync());
        Assert.Equal("1", await (await host.Send(HttpMethod.Get, $"api/purchase/sales/{id}", author)).Content.ReadAsStringAsync());
        Assert.Equal("1500", await (await host.Send(HttpMethod.Get, $"api/purchase/revenue/{id}", author)).Content.ReadAsStringAsync());
    }
}
