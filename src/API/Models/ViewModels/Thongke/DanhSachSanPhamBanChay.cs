/*
 * Row of a best-seller list: image, product name, size, quantity and price.
 */
namespace API.Models.ViewModels.Thongke;

public class DanhSachSanPhamBanChay
{
    public string Anh { get; set; }
    public string TenSanPham { get; set; }
    public string KichCo { get; set; }
    public int SoLuong { get; set; }
    public decimal GiaTien { get; set; }
}
