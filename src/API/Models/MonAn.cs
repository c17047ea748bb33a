/*
 * Dish entity with a string Id, optional category and brand keys, and an active flag that defaults
 * to true.
 */
namespace API.Models;

public class MonAn
{
    public string Id { get; set; }
    public string Ten { get; set; }
    public string Mota { get; set; }
    public Guid? TheLoaiId { get; set; }
    public Guid? ThuongHieuId { get; set; }
    public bool TrangThai { get; set; } = true;
}
