/*
 * Invoice entity with string keys to staff, customer and discount, totals before and after
 * discount, and a navigation to the customer.
 */
namespace API.Models;

public class HoaDon
{
    public string Id { get; set; }
    public string NhanVienId { get; set; }
    public string KhachHangId { get; set; }
    public string GiamGiaId { get; set; }
    public string LoaiHoaDon { get; set; }
    public string TrangThai { get; set; }
    public string GhiChu { get; set; }
    public decimal TongTien { get; set; }
    public decimal TongTienSauKhiGiam { get; set; }
    /// <summary>
    /// The value comes from the local clock when the object is constructed. A deserialized invoice
    /// whose data lacks this field therefore gets the time it was created in memory.
    /// </summary>
    public DateTime NgayTao { get; set; } = DateTime.Now;
    public KhachHang KhachHang { get; set; }
}
