using Admin.Components.Pages.DonHang;
using AngleSharp.Dom;
using Bunit;
using Xunit;

namespace Admin.Tests;

public class QuanLyDonHangTests : KiemThuTrang
{
    private const string BanhMiNho = "90000000-0000-0000-0000-000000000001";
    private const string ChiTietHD001 = "80000000-0000-0000-0000-000000000001";

    private IRenderedComponent<QuanLyDonHang> MoTrang()
    {
        var cut = Render<QuanLyDonHang>();
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tr.border-b").Count));
        return cut;
    }

    private static void BamTrongDong(IRenderedComponent<QuanLyDonHang> cut, string maDon, string nut) =>
        cut.InvokeAsync(() => cut.FindAll("tr.border-b").Single(r => r.TextContent.Contains(maDon))
            .QuerySelectorAll("button").First(b => b.TextContent.Contains(nut)).Click()).GetAwaiter().GetResult();

    private static List<string> MaDon(IRenderedComponent<QuanLyDonHang> cut) =>
        cut.FindAll("tr.border-b").Select(r => r.Children[1].TextContent.Trim()).ToList();

    [Fact]
    public void XacNhanDonOnline_ChoGiao_TruTonKho_GhiLichSu_XemChiTiet()
    {
        TraLoiConfirm(true);
        var cut = MoTrang();
        BamTrongDong(cut, "HD001", "Xác nhận");

        Cho(() => Assert.Equal("Chờ giao", (string)Row("HoaDon", "HD001")["trangThai"]));
        Assert.Equal(18, (int)Row("ChiTietMonAn", BanhMiNho)["soluong"]);
        Cho(() => Assert.Contains(Rows("LichSuTrangThai"), l => (string)l["hoaDonChiTietId"] == ChiTietHD001 && (string)l["trangThai"] == "Chờ giao"));

        cut.WaitForAssertion(() => Assert.Contains("Chờ giao", cut.FindAll("tr.border-b").Single(r => r.TextContent.Contains("HD001")).TextContent));
        BamTrongDong(cut, "HD001", "Xem");
        cut.WaitForAssertion(() => Assert.Contains("Bánh mì thịt", cut.Find(".items-list").TextContent));
        var lichSu = cut.FindAll(".history-status").Select(e => e.TextContent).ToList();
        Assert.Equal(new[] { "Chờ giao", "Chờ xác nhận" }, lichSu);
    }
}
