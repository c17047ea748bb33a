namespace API.Models.DTO;

public class Voucher
{
    public string Id { get; set; }
    public string Ten { get; set; }
    public string MoTa { get; set; }
    public int Soluong { get; set; }
    public int? DaSuDung { get; set; }
    public int? PhanTramKhuyenMai { get; set; }
    public decimal? SoTienKhuyenMai { get; set; }
    public decimal? SoTienToiThieu { get; set; }
    public DateTime NgayBatDau { get; set; }
    public DateTime NgayKetThuc { get; set; }
    public bool ApDungSanPham { get; set; }
    public bool TrangThai { get; set; }
}
