/*
 * Fetches all customers from the "KhachHang" endpoint and returns an empty list instead of null
 * when the call fails.
 */
using Admin.Service.IService;
using API.Models.DTO;

namespace Admin.Service.Service
{
    public class KhachHangService : IKhachHangService
    {
        private readonly IApiService _api;

        public KhachHangService(IApiService api)
        {
            _api = api;
        }

        public async Task<List<KhachHangDTO>> GetAll()
        {
            return await _api.GetAsync<List<KhachHangDTO>>("KhachHang") ?? new List<KhachHangDTO>();
        }
    }
}
