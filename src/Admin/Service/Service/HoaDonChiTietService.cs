/*
 * Gets invoice lines from the "HoaDonChiTiet" endpoint and keeps only those of one invoice.
 */
using Admin.Service.IService;
using API.Models.DTO;

namespace Admin.Service.Service
{
    public class HoaDonChiTietService : IHoaDonChiTietService
    {
        private readonly IApiService _api;

        public HoaDonChiTietService(IApiService api)
        {
            _api = api;
        }

        public async Task<List<HoaDonChiTietDTO>> GetChiTiet(string hoaDonId)
        {
            // A failed call becomes an empty list, so the result is then empty for any invoice.
            var all = await _api.GetAsync<List<HoaDonChiTietDTO>>("HoaDonChiTiet") ?? new List<HoaDonChiTietDTO>();
            return all.Where(ct => ct.HoaDonId == hoaDonId).ToList();
        }
    }
}
