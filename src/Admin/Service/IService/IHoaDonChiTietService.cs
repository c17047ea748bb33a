/*
 * Looks up the lines that belong to one invoice, by its string key.
 */
using API.Models.DTO;

namespace Admin.Service.IService
{
    public interface IHoaDonChiTietService
    {
        Task<List<HoaDonChiTietDTO>> GetChiTiet(string hoaDonId);
    }
}
