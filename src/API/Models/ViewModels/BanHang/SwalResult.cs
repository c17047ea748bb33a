/*
 * Carries a single flag, IsConfirmed, and nothing else.
 */
namespace API.Models.ViewModels.BanHang;

public class SwalResult
{
    public bool IsConfirmed { get; set; }
}
