/*
 * A tab with a key for code and a label for display.
 */
namespace API.Models.ViewModels.QuanLyGiamGia;

public class TabItem
{
    public string Key { get; set; }
    public string Label { get; set; }
}
