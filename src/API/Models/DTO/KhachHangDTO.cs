/*
 * Customer view that adds name, phone and an address list to the keys of KhachHang.
 * AutoMapperProfile maps it both ways with KhachHang.
 */
namespace API.Models.DTO;

public class KhachHangDTO
{
    public string Id { get; set; }
    public Guid NguoiDungId { get; set; }
    public string Ho { get; set; }
    public string Ten { get; set; }
    public string HoTen { get; set; }
    public string Sdt { get; set; }
    public bool TrangThai { get; set; } = true;
    public List<DiaChiDTO> DiaChis { get; set; }
}
