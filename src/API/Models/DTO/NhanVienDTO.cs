/*
 * Flattened NhanVien view with its own string Id and the linked NguoiDungId. It carries that
 * user's Ho, Ten, Sdt, Gmail and NgaySinh, plus TrangThai and an optional ChucVuId.
 */
namespace API.Models.DTO;

public class NhanVienDTO
{
    public string Id { get; set; }
    public Guid NguoiDungId { get; set; }
    public string Ho { get; set; }
    public string Ten { get; set; }
    public string Sdt { get; set; }
    public string Gmail { get; set; }
    public DateTime NgaySinh { get; set; }
    public bool TrangThai { get; set; }
    public Guid? ChucVuId { get; set; }
}
