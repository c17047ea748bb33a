/*
 * One invoice line that links an invoice (string key) to a dish variant (Guid key), with quantity
 * and line total.
 */
namespace API.Models;

public class HoaDonChiTiet
{
    public Guid Id { get; set; }
    public Guid ChiTietMonAnId { get; set; }
    public string HoaDonId { get; set; }
    public int Soluong { get; set; }
    public decimal ThanhTien { get; set; }
    public bool TrangThai { get; set; } = true;
}
