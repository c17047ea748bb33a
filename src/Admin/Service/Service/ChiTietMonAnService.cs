/*
 * Fetches dish variants from the "ChiTietMonAn" endpoint, turning a failed call into an empty
 * list, and filters them by dish in memory.
 */
using Admin.Service.IService;
using API.Models.DTO;

namespace Admin.Service.Service
{
    public class ChiTietMonAnService : IChiTietMonAnService
    {
        private readonly IApiService _api;

        public ChiTietMonAnService(IApiService api)
        {
            _api = api;
        }

        public async Task<List<ChiTietMonAnDTO>> GetAll()
        {
            return await _api.GetAsync<List<ChiTietMonAnDTO>>("ChiTietMonAn") ?? new List<ChiTietMonAnDTO>();
        }

        public async Task<List<ChiTietMonAnDTO>> GetChiTiet(string monAnId)
        {
            // Each call downloads the whole list and keeps exact, case-sensitive matches on
            // MonAnId; when nothing matches, the list is empty.
            return (await GetAll()).Where(ct => ct.MonAnId == monAnId).ToList();
        }
    }
}
