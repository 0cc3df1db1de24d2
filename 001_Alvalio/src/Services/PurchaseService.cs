using Newtonsoft.Json;
using Alvalio.Models;
using System.Net.Http.Headers;

namespace Alvalio.Services
{
    /// <summary>
    /// Client for the purchase API; like BookService it uses its own HttpClient, and it takes the
    /// token stored in SecureStorage at login.
    /// </summary>
    public class PurchaseService
    {
        private readonly HttpClient _httpClient;
        private readonly string BaseUrl;

        public PurchaseService()
        {
            _httpClient = new HttpClient();
            BaseUrl = AppSettings.ApiBaseUrl + "api/purchase";
        }

        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url)
        {
            var request = new HttpRequestMessage(method, url);
            var token = await SecureStorage.GetAsync("UserToken");
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return await _httpClient.SendAsync(request);
        }

        /// <summary>
        /// Reads a JSON answer; a failure of any kind gives the fallback.
        /// </summary>
        private async Task<T> GetAsync<T>(string url, T fallback)
        {
            try
            {
                var response = await SendAsync(HttpMethod.Get, url);
                if (!response.IsSuccessStatusCode)
                    return fallback;
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync()) ?? fallback;
            }
            catch
            {
                return fallback;
            }
        }

        public Task<int> GetBookSalesAsync(string bookId) => GetAsync($"{BaseUrl}/sales/{bookId}", 0);

        public Task<decimal> GetBookRevenueAsync(string bookId) => GetAsync($"{BaseUrl}/revenue/{bookId}", 0m);

        public Task<bool> HasPurchasedAsync(string bookId) => GetAsync($"{BaseUrl}/has-purchased/{bookId}", false);

        /// <summary>
        /// The user's paid books, or null when the server does not answer.
        /// </summary>
        public Task<List<Book>?> GetMyBooksAsync() => GetAsync<List<Book>?>($"{BaseUrl}/my-books", null);

        /// <summary>
        /// Starts a purchase and returns the address of its payment page, or null on failure.
        /// </summary>
        public async Task<string?> InitiatePurchaseAsync(string bookId)
        {
            try
            {
                var response = await SendAsync(HttpMethod.Post, $"{BaseUrl}/initiate/{bookId}");
                if (!response.IsSuccessStatusCode)
                    return null;
                var answer = JsonConvert.DeserializeAnonymousType(await response.Content.ReadAsStringAsync(), new { paymentUrl = "" });
                return answer?.paymentUrl;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The whole book's file; the server gives it only to a buyer. Errors reach the caller.
        /// </summary>
        public async Task<byte[]> DownloadBookAsync(string bookId)
        {
            var response = await SendAsync(HttpMethod.Get, $"{AppSettings.ApiBaseUrl}api/books/download/{bookId}");
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException(await response.Content.ReadAsStringAsync());
            return await response.Content.ReadAsByteArrayAsync();
        }
    }
}
