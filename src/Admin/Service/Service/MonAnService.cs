/*
 * Lists dishes from the "MonAn" endpoint and derives the next free dish code from the codes
 * already in use.
 */
using Admin.Service.IService;
using API.Models.DTO;

namespace Admin.Service.Service
{
    public class MonAnService : IMonAnService
    {
        private readonly IApiService _api;

        public MonAnService(IApiService api)
        {
            _api = api;
        }

        public async Task<List<MonAnDTO>> GetAll()
        {
            return await _api.GetAsync<List<MonAnDTO>>("MonAn") ?? new List<MonAnDTO>();
        }

        // Mã món mới: MA + số thứ tự chưa món nào dùng
        public async Task<string> GetIdMonAn()
        {
            var ids = (await GetAll()).Select(m => m.Id).ToHashSet();
            // The search starts at count + 1 and steps past codes that are taken. With MA001,
            // MA002 and MA004 it starts at 4, skips MA004 and returns MA005. D3 pads to three
            // digits, so 1000 prints as MA1000.
            int so = ids.Count + 1;
            while (ids.Contains($"MA{so:D3}")) so++;
            return $"MA{so:D3}";
        }
    }
}
