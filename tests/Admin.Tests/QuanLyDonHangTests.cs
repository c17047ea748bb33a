using Admin.Components.Pages.DonHang;
using System.Text.Json.Nodes;
using AngleSharp.Dom;
using Bunit;
using Xunit;

namespace Admin.Tests;

public class QuanLyDonHangTests : KiemThuTrang
{
    private const string BanhMiNho = "90000000-0000-0000-0000-000000000001";
    private const string TraSua = "90000000-0000-0000-0000-000000000003";
    /// <summary>
    /// Id of HD001's detail row; history rows are keyed by detail id, not by order id.
    /// </summary>
    private const string ChiTietHD001 = "80000000-0000-0000-0000-000000000001";

    private IRenderedComponent<QuanLyDonHang> MoTrang()
    {
        var cut = Render<QuanLyDonHang>();
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tr.border-b").Count));
        return cut;
    }

    /// <summary>
    /// First is used, so a label that is part of another button's text could hit the wrong button.
    /// </summary>
    private static void BamTrongDong(IRenderedComponent<QuanLyDonHang> cut, string maDon, string nut) =>
        Lam(cut, () => cut.FindAll("tr.border-b").Single(r => r.TextContent.Contains(maDon))
            .QuerySelectorAll("button").First(b => b.TextContent.Contains(nut)).Click());

    /// <summary>
    /// Column index 1 holds the order code.
    /// </summary>
    private static List<string> MaDon(IRenderedComponent<QuanLyDonHang> cut) =>
        cut.FindAll("tr.border-b").Select(r => r.Children[1].TextContent.Trim()).ToList();

    [Fact]
    public void XacNhanDonOnline_ChoGiao_TruTonKho_GhiLichSu_XemChiTiet_GiaoChuaThanhToanThiChuaHoanThanh()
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
        // History is listed newest first.
        var lichSu = cut.FindAll(".history-status").Select(e => e.TextContent).ToList();
        Assert.Equal(new[] { "Chờ giao", "Chờ xác nhận" }, lichSu);

        // Đơn mở "Xem" sau cùng (HD002) đã thanh toán; HD001 chưa: giao xong vẫn là "Đã giao"
        Kho.Them("LichSuTrangThai", new JsonObject { ["hoaDonChiTietId"] = "80000000-0000-0000-0000-000000000002", ["trangThai"] = "Đã thanh toán", ["thoiGian"] = DateTime.Now });
        // Opening HD002's view after adding its paid history row is needed before the loop below,
        // per the comment above.
        BamTrongDong(cut, "HD002", "Xem");
        cut.WaitForAssertion(() => Assert.Contains("Đã thanh toán", cut.Find(".history-status").TextContent));
        // HD001 is unpaid, so after "Đã giao" it still needs "Thanh toán" before "Hoàn thành" is
        // reached.
        foreach (var (nut, trangThai) in new[] { ("Giao hàng", "Vận chuyển"), ("Đã giao", "Đã giao"), ("Thanh toán", "Đã thanh toán"), ("Hoàn thành", "Hoàn thành") })
        {
            // Cho retries the click, because the next button only exists after the row re-renders
            // with the new status.
            Cho(() => BamTrongDong(cut, "HD001", nut));
            Cho(() => Assert.Equal(trangThai, (string)Row("HoaDon", "HD001")["trangThai"]));
        }
    }

    [Fact]
    public void ThieuTonKho_BaoLoiKhongDoiGi()
    {
        // The added detail asks 16 of an item stocked at 15, so confirming must fail.
        TraLoiConfirm(true);
        // Món sau thiếu hàng: món trước (bánh mì) đã trừ kho phải được trả lại
        Kho.Them("HoaDonChiTiet", new JsonObject { ["hoaDonId"] = "HD001", ["chiTietMonAnId"] = TraSua, ["soluong"] = 16, ["thanhTien"] = 560000, ["trangThai"] = true });
        var cut = MoTrang();
        BamTrongDong(cut, "HD001", "Xác nhận");
        // The shortage is reported through alert, not Swal.fire.
        Cho(() => Assert.Contains("không đủ số lượng", ThongBao("alert").Single()));
        // Full rollback: status unchanged, the first item back at 20, the short item still at 15,
        // and only the 2 seeded history rows.
        Assert.Equal("Chờ xác nhận", (string)Row("HoaDon", "HD001")["trangThai"]);
        Assert.Equal(20, (int)Row("ChiTietMonAn", BanhMiNho)["soluong"]);
        Assert.Equal(15, (int)Row("ChiTietMonAn", TraSua)["soluong"]);
        Assert.Equal(2, Rows("LichSuTrangThai").Count);
    }

    [Fact]
    public void HuyDon_DaHuy_GhiLichSu()
    {
        TraLoiConfirm(true);
        var cut = MoTrang();
        // HD003 is added after the page loaded, so its row is not in the list yet.
        Kho.Them("HoaDon", new JsonObject { ["id"] = "HD003", ["loaiHoaDon"] = "Online", ["trangThai"] = "Chờ giao" });
        Kho.Them("HoaDonChiTiet", new JsonObject { ["hoaDonId"] = "HD003", ["chiTietMonAnId"] = TraSua, ["soluong"] = 3, ["thanhTien"] = 105000, ["trangThai"] = true });
        BamTrongDong(cut, "HD001", "Huỷ");
        Cho(() => Assert.Equal("Đã huỷ", (string)Row("HoaDon", "HD001")["trangThai"]));
        Cho(() => Assert.Contains(Rows("LichSuTrangThai"), l => (string)l["hoaDonChiTietId"] == ChiTietHD001 && (string)l["trangThai"] == "Đã huỷ"));
        // Cancelling an unconfirmed order leaves stock alone.
        Assert.Equal(20, (int)Row("ChiTietMonAn", BanhMiNho)["soluong"]);

        // Huỷ đơn đã xác nhận (chờ giao): trả lại tồn kho đã trừ
        Cho(() => BamTrongDong(cut, "HD003", "Huỷ"));
        Cho(() => Assert.Equal("Đã huỷ", (string)Row("HoaDon", "HD003")["trangThai"]));
        // Stock returns on cancel: 15 + 3 = 18.
        Cho(() => Assert.Equal(18, (int)Row("ChiTietMonAn", TraSua)["soluong"]));
    }

    [Fact]
    public void TimTheoTenKhach_VaTabTrangThai()
    {
        var cut = MoTrang();
        // Only HD001's customer name matches this search.
        Lam(cut, () => cut.Find(".search-row input").Input("bình"));
        Lam(cut, () => cut.FindAll(".search-row button").First().Click());
        cut.WaitForAssertion(() => Assert.Equal(new[] { "HD001" }, MaDon(cut)));
        // Clears the search so the tab filters below see all orders.
        Lam(cut, () => cut.Find(".search-row input").Input(""));

        // An empty expected array for "Đã huỷ" means no rows shown; "TẤT CẢ" brings both back.
        foreach (var (tab, ma) in new[] { ("Hoàn thành", new[] { "HD002" }), ("Chờ xác nhận", new[] { "HD001" }), ("Đã huỷ", new string[0]), ("TẤT CẢ", new[] { "HD001", "HD002" }) })
        {
            // Tab labels are matched exactly.
            Lam(cut, () => cut.FindAll(".tabs button").Single(b => b.TextContent == tab).Click());
            cut.WaitForAssertion(() => Assert.Equal(ma, MaDon(cut)));
        }
    }
}
