/*
 * Lookup record of a Guid Id, a Ten and a Mota; ChiTietMonAn refers to it through NguyenLieuId.
 */
namespace API.Models;

public class NguyenLieu
{
    public Guid Id { get; set; }
    public string Ten { get; set; }
    public string Mota { get; set; }
}
