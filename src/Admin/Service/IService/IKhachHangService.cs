/*
 * Fetches the full customer list as KhachHangDTO objects.
 */
using API.Models.DTO;

namespace Admin.Service.IService
{
    public interface IKhachHangService
    {
        Task<List<KhachHangDTO>> GetAll();
    }
}
