/*
 * Status-change entry for one invoice line, with reason and time; HoaDonService writes and filters
 * these.
 */
namespace API.Models;

public class LichSuTrangThai
{
    public Guid Id { get; set; }
    public Guid HoaDonChiTietId { get; set; }
    public string TrangThai { get; set; }
    public string LyDo { get; set; }
    public DateTime ThoiGian { get; set; }
}
