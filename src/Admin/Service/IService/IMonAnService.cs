/*
 * Lists dishes and proposes a dish code that is not yet in use.
 */
using API.Models.DTO;

namespace Admin.Service.IService
{
    public interface IMonAnService
    {
        Task<List<MonAnDTO>> GetAll();
        Task<string> GetIdMonAn();
    }
}
