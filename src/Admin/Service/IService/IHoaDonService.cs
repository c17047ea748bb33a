/*
 * Writes a status-history entry for an invoice line and reads the history of a whole invoice.
 */
using API.Models;

namespace Admin.Service.IService
{
    public interface IHoaDonService
    {
        Task LichSuTrangThai(Guid hoaDonChiTietId, string trangThai, string lyDo);
        Task<List<LichSuTrangThai>> GetLichSu(string hoaDonId);
    }
}
