/*
 * Node of the address tree built by XuLyDiaChi; Con starts empty, so children can be appended at
 * once.
 */
namespace API.Models.ViewModels.BanHang;

public class DiaChiNhap
{
    public string Ten { get; set; }
    public List<DiaChiNhap> Con { get; set; } = new();
}
