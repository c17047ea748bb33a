using System.Text.Json.Nodes;
using Admin.Components.Pages.ThongKe;
using Bunit;
using Xunit;

namespace Admin.Tests;

public class ThongKeTests : KiemThuTrang
{
    private void ThemDon(string id, string trangThai, decimal tong, string chiTietMonAnId, int soLuong)
    {
        Kho.Them("HoaDon", new JsonObject { ["id"] = id, ["loaiHoaDon"] = "Tại quầy", ["trangThai"] = trangThai, ["tongTien"] = tong, ["tongTienSauKhiGiam"] = tong });
        Kho.Them("HoaDonChiTiet", new JsonObject { ["hoaDonId"] = id, ["chiTietMonAnId"] = chiTietMonAnId, ["soluong"] = soLuong, ["thanhTien"] = tong, ["trangThai"] = true });
    }

    /// <summary>
    /// Column 1 is the item name and column 2 the quantity.
    /// </summary>
    private static List<string> BanChay(IRenderedComponent<ThongKe> cut) =>
        cut.FindAll(".product-table")[0].QuerySelectorAll("tbody tr").Select(r => r.Children[1].TextContent + " x" + r.Children[2].TextContent).ToList();

    [Fact]
    public void HomNay_DoanhThuSanPhamDonThanhCongDonHuy_VaBanChayTheoBoLoc()
    {
        ThemDon("HD100", "Hoàn thành", 60000, "90000000-0000-0000-0000-000000000001", 3);
        // A cancelled order, counted as a cancellation but not as revenue or items sold.
        ThemDon("HD101", "Đã huỷ", 30000, "90000000-0000-0000-0000-000000000002", 1);
        var cut = Render<ThongKe>();

        // The expected revenue is formatted with N0 in the current culture, matching the page's
        // formatting.
        cut.WaitForAssertion(() => Assert.Contains(60000m.ToString("N0"), cut.Find(".stat-card.today .stat-value").TextContent));
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Bánh mì thịt x3" }, BanChay(cut)));
        var homNay = cut.Find(".stat-card.today .stat-detail").TextContent;
        // Items sold counts only the completed order's 3 units.
        Assert.Contains("Sản phẩm 3", homNay);
        Assert.Contains("Đơn thành công 1", homNay);
        Assert.Contains("Đơn huỷ 1", homNay);
        Assert.Contains("Đã huỷ (50)", cut.Markup);

        Lam(cut, () => cut.FindAll(".filter-btn").Single(b => b.TextContent == "NĂM").Click());
        // The year filter shows a wider range, so a second item with quantity 1 appears after the
        // first.
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Bánh mì thịt x3", "Trà sữa trân châu x1" }, BanChay(cut)));
    }

    [Fact]
    public void DonTra_DemMotLanMoiHoaDon()
    {
        // One completed order with one active line of quantity 1.
        ThemDon("HD100", "Hoàn thành", 75000, "90000000-0000-0000-0000-000000000001", 1);
        foreach (var chiTiet in new[] { "90000000-0000-0000-0000-000000000002", "90000000-0000-0000-0000-000000000003" })
            Kho.Them("HoaDonChiTiet", new JsonObject { ["hoaDonId"] = "HD100", ["chiTietMonAnId"] = chiTiet, ["soluong"] = 1, ["thanhTien"] = 30000, ["trangThai"] = false });
        var cut = Render<ThongKe>();
        // Two returned lines on one order count as one returned order.
        cut.WaitForAssertion(() => Assert.Contains("Đơn trả 1", cut.Find(".stat-card.today .stat-detail").TextContent));
        // Returned lines do not add to items sold: only the active line's 1 unit counts.
        Assert.Contains("Sản phẩm 1", cut.Find(".stat-card.today .stat-detail").TextContent);
    }
}
