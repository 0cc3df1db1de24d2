/*
 * Fetches the author's payout history, reading the bearer token from SecureStorage on each call.
 */
using Newtonsoft.Json;
using Alvalio.Models;
using System.Net.Http.Headers;

namespace Alvalio.Services
{
    /// <summary>
    /// Client for the author's payout history, with the token stored in SecureStorage.
    /// </summary>
    public class PayoutService
    {
        private readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Any failure gives an empty history.
        /// </summary>
        public async Task<List<PayoutHistoryDto>> GetHistoryPayoutsAsync()
        {
            try
            {
                // The base address ends with a slash, so plain concatenation gives a valid path.
                var request = new HttpRequestMessage(HttpMethod.Get, AppSettings.ApiBaseUrl + "api/payout/history");
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await SecureStorage.GetAsync("UserToken"));
                var response = await _httpClient.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                    return new List<PayoutHistoryDto>();
                // An error status, any exception and a JSON null all give an empty list, so
                // callers cannot tell a failure from having no payouts.
                return JsonConvert.DeserializeObject<List<PayoutHistoryDto>>(await response.Content.ReadAsStringAsync()) ?? new List<PayoutHistoryDto>();
            }
            catch
            {
                return new List<PayoutHistoryDto>();
            }
        }
    }
}
