/*
 * Invoice fields without an Id or creation time; AutoMapperProfile maps them onto HoaDon by
 * property name.
 */
namespace API.Models.DTO;

public class HoaDonDTO
{
    public string NhanVienId { get; set; }
    public string KhachHangId { get; set; }
    public string GiamGiaId { get; set; }
    public string LoaiHoaDon { get; set; }
    public string TrangThai { get; set; }
    public string GhiChu { get; set; }
    public decimal TongTien { get; set; }
    public decimal TongTienSauKhiGiam { get; set; }
}
