/*
 * Discount form model checked with DataAnnotations and mapped both ways with GiamGia. The name is
 * required, the quantity must be at least 1, and the percentage must lie between 1 and 100.
 */
using System.ComponentModel.DataAnnotations;

namespace API.Models.DTO;

public class Voucher
{
    public string Id { get; set; }
    [Required(ErrorMessage = "Vui lòng nhập tên voucher")]
    public string Ten { get; set; }
    public string MoTa { get; set; }
    [Range(1, int.MaxValue, ErrorMessage = "Số lượng phải từ 1 trở lên")]
    public int Soluong { get; set; }
    public int? DaSuDung { get; set; }
    [Range(1, 100, ErrorMessage = "Phần trăm giảm phải từ 1 đến 100")]
    public int? PhanTramKhuyenMai { get; set; }
    /// <summary>
    /// MinimumIsExclusive makes 0 fail while any positive amount passes. As with the other Range
    /// checks on nullable properties, a null value is not rejected.
    /// </summary>
    [Range(0d, double.MaxValue, MinimumIsExclusive = true, ErrorMessage = "Số tiền giảm phải lớn hơn 0")]
    public decimal? SoTienKhuyenMai { get; set; }
    public decimal? SoTienToiThieu { get; set; }
    public DateTime NgayBatDau { get; set; }
    public DateTime NgayKetThuc { get; set; }
    public bool ApDungSanPham { get; set; }
    public bool TrangThai { get; set; }
}
