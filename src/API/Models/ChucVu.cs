/*
 * Plain record holding only a Guid Id and a Ten.
 */
namespace API.Models;

public class ChucVu
{
    public Guid Id { get; set; }
    public string Ten { get; set; }
}
