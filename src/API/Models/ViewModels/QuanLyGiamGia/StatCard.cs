/*
 * Display card data held as strings: label, value, icon name and colour.
 */
namespace API.Models.ViewModels.QuanLyGiamGia;

public class StatCard
{
    public string Label { get; set; }
    public string Value { get; set; }
    public string Icon { get; set; }
    public string Color { get; set; }
}
