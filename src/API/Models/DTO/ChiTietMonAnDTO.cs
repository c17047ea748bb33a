/*
 * Transfer shape for one dish variant. It holds the dish key, optional lookup keys, stock, shelf
 * life and prices, plus text fields for the looked-up names and a list of images. TrangThai starts
 * true.
 */
namespace API.Models.DTO;

public class ChiTietMonAnDTO
{
    public Guid Id { get; set; }
    /// <summary>
    /// ChiTietMonAnService.GetChiTiet matches this string by exact equality.
    /// </summary>
    public string MonAnId { get; set; }
    public Guid? LoaiViId { get; set; }
    public Guid? KichCoId { get; set; }
    public Guid? NhaCungCapId { get; set; }
    public Guid? NguyenLieuId { get; set; }
    public int Soluong { get; set; }
    public int SoNgayHSD { get; set; }
    public decimal Gia { get; set; }
    public decimal? GiaGiam { get; set; }
    public string Mota { get; set; }
    public bool TrangThai { get; set; } = true;
    public string Ten { get; set; }
    public string LoaiVi { get; set; }
    public string KichCo { get; set; }
    public string NguyenLieu { get; set; }
    public int SoLuongDat { get; set; }
    public List<AnhDTO> DanhSachAnh { get; set; }
}
