/*
 * Looks up dish variants, either all of them or those of one dish.
 */
using API.Models.DTO;

namespace Admin.Service.IService
{
    public interface IChiTietMonAnService
    {
        Task<List<ChiTietMonAnDTO>> GetAll();
        Task<List<ChiTietMonAnDTO>> GetChiTiet(string monAnId);
    }
}
