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
        // The phone reaches the server over a network, so each answer takes a little time and
        // does not arrive while the app is still in the step that asked for it.
        App.Use(async (context, next) => { await Task.Delay(30); await next(context); });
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
            { new StringContent(price.ToString(System.Globalization.CultureInfo.InvariantCulture)), "Price" },
            { new ByteArrayContent("%PDF-book"u8.ToArray()), "BookFile", "book.pdf" },
            { new ByteArrayContent("%PDF-extract"u8.ToArray()), "ExtractFile", "extract.pdf" },
        };
        var reply = await Send(HttpMethod.Post, "api/books/add-book", token, form);
        return (await reply.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetString()!;
    }

    public async ValueTask DisposeAsync() => await App.DisposeAsync();
}
