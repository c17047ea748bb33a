/*
 * Async contract for reading, posting, updating and deleting typed data at a URL. PUT and DELETE
 * report their success as a bool.
 */
namespace Admin.Service.IService
{
    public interface IApiService
    {
        Task<T> GetAsync<T>(string url);
        Task<TRes> PostAsync<TReq, TRes>(string url, TReq body);
        Task<bool> PutAsync<T>(string url, T body);
        Task<T> GetbyId<T, TKey>(TKey id, string url);
        Task<bool> DeleteAsync(string url, Guid id);
    }
}
