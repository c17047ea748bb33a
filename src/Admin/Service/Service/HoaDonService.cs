/*
 * Records and reads status history for invoice lines, linking the history list to an invoice's
 * lines through HoaDonChiTietService.
 */
using Admin.Service.IService;
using API.Models;

namespace Admin.Service.Service
{
    public class HoaDonService : IHoaDonService
    {
        private readonly IApiService _api;
        private readonly IHoaDonChiTietService _chiTietService;

        public HoaDonService(IApiService api, IHoaDonChiTietService chiTietService)
        {
            _api = api;
            _chiTietService = chiTietService;
        }

        public async Task LichSuTrangThai(Guid hoaDonChiTietId, string trangThai, string lyDo)
        {
            // Id is left as Guid.Empty, and ThoiGian uses the local clock of the machine running
            // this code.
            var lichSu = new LichSuTrangThai
            {
                HoaDonChiTietId = hoaDonChiTietId,
                TrangThai = trangThai,
                LyDo = lyDo,
                ThoiGian = DateTime.Now
            };
            // The reply is discarded, so the caller learns nothing if the post fails.
            await _api.PostAsync<LichSuTrangThai, LichSuTrangThai>("LichSuTrangThai", lichSu);
        }

        public async Task<List<LichSuTrangThai>> GetLichSu(string hoaDonId)
        {
            // If the invoice has lines X and Y, only history entries whose HoaDonChiTietId is X or
            // Y are kept, in API order. An invoice without lines yields an empty list.
            var chiTietIds = (await _chiTietService.GetChiTiet(hoaDonId)).Select(ct => ct.Id).ToHashSet();
            var all = await _api.GetAsync<List<LichSuTrangThai>>("LichSuTrangThai") ?? new List<LichSuTrangThai>();
            return all.Where(ls => chiTietIds.Contains(ls.HoaDonChiTietId)).ToList();
        }
    }
}
