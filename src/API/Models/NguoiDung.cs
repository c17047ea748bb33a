/*
 * Person record holding name, phone, email and birth date, referenced from customers and staff
 * through NguoiDungId.
 */
namespace API.Models;

public class NguoiDung
{
    public Guid Id { get; set; }
    public string Ho { get; set; }
    public string Ten { get; set; }
    public string Sdt { get; set; }
    public string Gmail { get; set; }
    public DateTime NgaySinh { get; set; }
}
