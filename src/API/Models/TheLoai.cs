namespace API.Models;

/// <summary>
/// Category lookup with a Guid key, a name and a description.
/// </summary>
public class TheLoai
{
    public Guid Id { get; set; }
    public string Ten { get; set; }
    public string Mota { get; set; }
}
