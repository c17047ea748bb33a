/*
 * Order details: a delivery flag, a boolean payment choice, recipient and phone, three address
 * levels plus a street line, a note and a discount key.
 */
namespace API.Models.ViewModels.BanHang;

public class ThongTinHoaDon
{
    public bool IsDelivery { get; set; }
    /// <summary>
    /// Because this is a bool, only two payment methods can be told apart.
    /// </summary>
    public bool PhuongThucThanhToan { get; set; }
    public string TenNguoiNhan { get; set; }
    public string Sdt { get; set; }
    public string TinhThanhPho { get; set; }
    public string QuanHuyen { get; set; }
    public string XaPhuongThiTran { get; set; }
    public string DiaChiCuThe { get; set; }
    public string GhiChu { get; set; }
    public string GiamGiaId { get; set; }
}
