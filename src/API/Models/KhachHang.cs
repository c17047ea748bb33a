/*
 * Customer entity whose personal details live in the linked NguoiDung.
 */
namespace API.Models;

public class KhachHang
{
    public string Id { get; set; }
    public Guid NguoiDungId { get; set; }
    public bool TrangThai { get; set; } = true;
    public NguoiDung NguoiDung { get; set; }
}
