/*
 * Staff entity linking a person and an optional position; TrangThai has no default.
 */
namespace API.Models;

public class NhanVien
{
    public string Id { get; set; }
    public Guid NguoiDungId { get; set; }
    public Guid? ChucVuId { get; set; }
    public bool TrangThai { get; set; }
}
