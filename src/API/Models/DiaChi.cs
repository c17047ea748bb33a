/*
 * Stored address for one user, split into province, district, ward and a free-text street line.
 */
namespace API.Models;

public class DiaChi
{
    public Guid Id { get; set; }
    public Guid NguoiDungId { get; set; }
    public string Tinh { get; set; }
    public string QuanHuyen { get; set; }
    public string XaPhuong { get; set; }
    public string DiaChiCuThe { get; set; }
}
