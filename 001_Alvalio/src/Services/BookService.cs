/*
 * Calls the "api/books" endpoints through an HttpClient the service creates itself. Writes go out
 * as multipart forms with fixed part names, file names and content types; reads return a list or a
 * single Book. A bearer token, either passed in or read from the "UserToken" key that AuthService
 * stores, is placed on the client's default headers, so it stays on every later request from this
 * instance. Failure handling differs by method: some throw, some return null, false or an empty
 * list, and AddBookAsync also shows an alert through Shell.
 */
using Newtonsoft.Json;
using Alvalio.Models;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Globalization;

namespace Alvalio.Services
{
    public class BookService
    {
        private readonly HttpClient _httpClient;
        /// <summary>
        /// The URL is built by plain concatenation, so AppSettings.ApiBaseUrl needs a trailing
        /// slash for "api/books" to form its own path segment.
        /// </summary>
        private readonly string BaseUrl;

        public BookService()
        {
            _httpClient = new HttpClient();
            BaseUrl = AppSettings.ApiBaseUrl + "api/books";
        }

        public async Task<List<Book>> GetAllBooksAsync()
        {
            try
            {
                // Any failure, network or JSON, reaches the caller, so an error is not shown as an
                // empty catalogue.
                var books = await _httpClient.GetFromJsonAsync<List<Book>>($"{BaseUrl}/all-books");
                // A JSON null body gives null, which becomes an empty list here; a failed status
                // makes GetFromJsonAsync throw.
                return books ?? new List<Book>();
            }
            catch
            {
                throw;
            }
        }

        public async Task<bool> AddBookAsync(BookUploadModel book, string token)
        {
            try
            {
                var multipartContent = new MultipartFormDataContent();
                // Title is added without a null check. A null Title makes StringContent throw, and
                // the catch turns that into an alert and false.
                multipartContent.Add(new StringContent(book.Title), "Title");

                if (!string.IsNullOrEmpty(book.Description))
                    multipartContent.Add(new StringContent(book.Description), "Description");

                if (!string.IsNullOrEmpty(book.AuthorName))
                    multipartContent.Add(new StringContent(book.AuthorName), "AuthorName");

                // Price uses the invariant culture, so 12.5 stays "12.5" on a French device too.
                multipartContent.Add(new StringContent(book.Price.ToString(CultureInfo.InvariantCulture)), "Price");

                if (book.BookFile != null)
                {
                    var fileContent = new StreamContent(book.BookFile);
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
                    // The third argument sets the part's filename. It and the content type are
                    // fixed, "book.pdf" as application/pdf, whatever the stream actually holds.
                    multipartContent.Add(fileContent, "BookFile", "book.pdf");
                }

                if (book.ExtractFile != null)
                {
                    var fileContent = new StreamContent(book.ExtractFile);
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
                    multipartContent.Add(fileContent, "ExtractFile", "extract.pdf");
                }

                if (book.CoverFile != null)
                {
                    var fileContent = new StreamContent(book.CoverFile);
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
                    multipartContent.Add(fileContent, "CoverFile", "cover.jpg");
                }

                // The header is set on DefaultRequestHeaders, not on this request, so the token
                // stays on the shared client for later calls.
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var response = await _httpClient.PostAsync($"{BaseUrl}/add-book", multipartContent);

                if (!response.IsSuccessStatusCode)
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    // Errors are shown here through Shell.Current, so this path relies on a
                    // running Shell; the caller receives only false.
                    await Shell.Current.DisplayAlert("Erreur", $"Impossible d'ajouter le livre : {errorContent}", "OK");
                }

                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Erreur", $"Exception : {ex.Message}", "OK");
                return false;
            }
        }

        /// <summary>
        /// Reads the token from SecureStorage instead of taking it as a parameter; without a token it
        /// returns false without any request.
        /// </summary>
        public async Task<bool> UpdateBookAsync(BookUpdateModel book)
        {
            var token = await SecureStorage.GetAsync("UserToken");
            if (string.IsNullOrEmpty(token))
                return false;

            try
            {
                var form = new MultipartFormDataContent();
                // The Id is sent both as a form field and in the URL path.
                form.Add(new StringContent(book.Id.ToString()), "Id");

                // Null or empty text fields are left out of the form, so this call cannot set them
                // to an empty value.
                if (!string.IsNullOrEmpty(book.Title))
                    form.Add(new StringContent(book.Title), "Title");
                if (!string.IsNullOrEmpty(book.Description))
                    form.Add(new StringContent(book.Description), "Description");
                if (!string.IsNullOrEmpty(book.AuthorName))
                    form.Add(new StringContent(book.AuthorName), "AuthorName");
                // Price is always sent, so the model must hold the current price even when only a
                // file changes.
                form.Add(new StringContent(book.Price.ToString(CultureInfo.InvariantCulture)), "Price");

                if (book.BookFile != null)
                {
                    var fileContent = new StreamContent(book.BookFile);
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
                    form.Add(fileContent, "BookFile", "book.pdf");
                }
                else
                {
                    // Without a new stream, the same part name carries the text "keep_existing"
                    // instead of a file, so every update sends all three file fields.
                    form.Add(new StringContent("keep_existing"), "BookFile");
                }

                if (book.ExtractFile != null)
                {
                    var fileContent = new StreamContent(book.ExtractFile);
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
                    form.Add(fileContent, "ExtractFile", "extract.pdf");
                }
                else
                {
                    form.Add(new StringContent("keep_existing"), "ExtractFile");
                }

                if (book.CoverFile != null)
                {
                    var fileContent = new StreamContent(book.CoverFile);
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
                    form.Add(fileContent, "CoverFile", "cover.jpg");
                }
                else
                {
                    form.Add(new StringContent("keep_existing"), "CoverFile");
                }

                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                // The request is a PUT to a path ending in the book's Id, for example
                // ".../update-book/42" for Id 42. Only the status decides the result.
                var response = await _httpClient.PutAsync($"{BaseUrl}/update-book/{book.Id}", form);
                var error = await response.Content.ReadAsStringAsync();
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                // Any exception, including a network failure, becomes false, the same result as a
                // rejected update.
                return false;
            }
        }

        public async Task<Book> GetBookByIdAsync(string bookId)
        {
            try
            {
                // The request carries whatever Authorization header an earlier call on this
                // instance left on the client, or none on a fresh instance.
                var response = await _httpClient.GetAsync($"{BaseUrl}/get-book/{bookId}");
                if (!response.IsSuccessStatusCode)
                    return null;

                var content = await response.Content.ReadAsStringAsync();
                // Parsed with Newtonsoft.Json, while GetAllBooksAsync goes through
                // System.Net.Http.Json; a JSON null body yields null.
                return JsonConvert.DeserializeObject<Book>(content);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only this read has no try/catch; like GetAllBooksAsync, it lets network and JSON errors
        /// reach the caller.
        /// </summary>
        public async Task<List<Book>> GetBooksByAuthorAsync()
        {
            var token = await SecureStorage.GetAsync("UserToken");
            if (string.IsNullOrEmpty(token))
                return new List<Book>();

            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // A missing token and a failed status both return an empty list, but exceptions still
            // propagate.
            var response = await _httpClient.GetAsync($"{BaseUrl}/author-books");
            if (!response.IsSuccessStatusCode)
                return new List<Book>();

            var content = await response.Content.ReadAsStringAsync();
            // The result is not coalesced, so a JSON null body returns null instead of an empty
            // list.
            return JsonConvert.DeserializeObject<List<Book>>(content);
        }

        public async Task<List<Book>> GetBooksByAuthorPublicAsync(string authorId)
        {
            try
            {
                // No token is set here. A failed status, a JSON null body and any exception all
                // return an empty list, so "no books" and "request failed" look the same to the
                // caller.
                var response = await _httpClient.GetAsync($"{BaseUrl}/public-author-books/{authorId}");
                if (!response.IsSuccessStatusCode)
                    return new List<Book>();

                var content = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<List<Book>>(content) ?? new List<Book>();
            }
            catch (Exception)
            {
                return new List<Book>();
            }
        }

        public async Task<bool> DeleteBookAsync(string bookId)
        {
            try
            {
                // Success means any 2xx status; any exception returns false.
                var response = await _httpClient.DeleteAsync($"{BaseUrl}/delete-book/{bookId}");
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }
    }
}
