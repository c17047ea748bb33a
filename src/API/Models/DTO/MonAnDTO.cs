/*
 * Dish view that combines the MonAn columns with category and brand names and an uploaded image
 * path. MonAnService.GetIdMonAn reads its string Id to find codes already taken.
 */
namespace API.Models.DTO;

public class MonAnDTO
{
    public string Id { get; set; }
    public string Ten { get; set; }
    public string Mota { get; set; }
    public string TheLoai { get; set; }
    public string ThuongHieu { get; set; }
    public string AnhDaTai { get; set; }
    public Guid? TheLoaiId { get; set; }
    public Guid? ThuongHieuId { get; set; }
    public bool TrangThai { get; set; }
}
