/*
 * Image record tied to one dish variant by ChiTietMonAnId, with its name and path.
 */
namespace API.Models.DTO;

public class AnhDTO
{
    public Guid Id { get; set; }
    public Guid ChiTietMonAnId { get; set; }
    public string Ten { get; set; }
    public string DuongDan { get; set; }
}
