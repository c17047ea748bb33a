/*
 * Each method sends one HTTP verb to a path relative to the client's base address and serializes
 * request bodies as JSON. The domain services call these methods and replace null results with
 * empty lists.
 */
using System.Net.Http.Json;
using Admin.Service.IService;

namespace Admin.Service.Service
{
    // Gọi API back-end (setting ApiUrl). Lỗi từ API hoặc không kết nối được: trả null / false.
    public class ApiService : IApiService
    {
        private readonly HttpClient _http;

        public ApiService(HttpClient http)
        {
            _http = http;
        }

        public async Task<T> GetAsync<T>(string url)
        {
            try
            {
                // GetFromJsonAsync throws HttpRequestException for a non-success status, so a 404
                // or 500 also ends in the catch and returns default.
                return await _http.GetFromJsonAsync<T>(url);
            }
            catch (Exception ex) when (ex is HttpRequestException or System.Text.Json.JsonException)
            {
                return default;
            }
        }

        public async Task<TRes> PostAsync<TReq, TRes>(string url, TReq body)
        {
            try
            {
                var response = await _http.PostAsJsonAsync(url, body);
                // A non-success status returns default without reading the body; for reference
                // types that value is null.
                return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<TRes>() : default;
            }
            catch (HttpRequestException)
            {
                return default;
            }
        }

        public async Task<bool> PutAsync<T>(string url, T body)
        {
            try
            {
                // Only the status code is reported; any response body is ignored.
                return (await _http.PutAsJsonAsync(url, body)).IsSuccessStatusCode;
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }

        public Task<T> GetbyId<T, TKey>(TKey id, string url)
        {
            // Builds "{url}/{id}" from the id's string form; for example ("MonAn", "MA001") gives
            // "MonAn/MA001".
            return GetAsync<T>($"{url}/{id}");
        }

        public async Task<bool> DeleteAsync(string url, Guid id)
        {
            try
            {
                // The Guid is written in its default hyphenated form.
                return (await _http.DeleteAsync($"{url}/{id}")).IsSuccessStatusCode;
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }
    }
}
