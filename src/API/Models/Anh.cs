/*
 * Plain record that ties a Ten and a DuongDan to one ChiTietMonAn row through ChiTietMonAnId.
 */
namespace API.Models;

public class Anh
{
    public Guid Id { get; set; }
    public Guid ChiTietMonAnId { get; set; }
    public string Ten { get; set; }
    public string DuongDan { get; set; }
}
