/*
 * bUnit tests for the QuanLyGiamGia page and its ThemSuaGiamGia form, checking what reaches the
 * GiamGia rows. Buttons are found by their exact trimmed text, either anywhere or only inside the
 * one table row holding given text. The form is filled through its name, percentage and date
 * inputs. Each test expects the two seed vouchers, GG001 and GG002, at its start.
 */
using System.Text.Json.Nodes;
using Admin.Components.Pages.GiamGia;
using Bunit;
using Xunit;

namespace Admin.Tests;

public class GiamGiaTests : KiemThuTrang
{
    private IRenderedComponent<QuanLyGiamGia> MoTrang()
    {
        var cut = Render<QuanLyGiamGia>();
        // The page counts as ready once both seed vouchers are listed.
        cut.WaitForAssertion(() => Assert.Equal(2, DongVoucher(cut).Count));
        return cut;
    }

    private static List<string> DongVoucher(IRenderedComponent<QuanLyGiamGia> cut) =>
        cut.FindAll("tbody tr").Select(r => r.TextContent).ToList();

    /// <summary>
    /// Clicks the first button whose trimmed text equals chu. With trongDong it searches only the
    /// single row containing that text; Single throws if no row or several rows match.
    /// </summary>
    private static void BamNut(IRenderedComponent<QuanLyGiamGia> cut, string chu, string trongDong = null) =>
        Lam(cut, () => (trongDong == null ? cut.FindAll("button") : cut.FindAll("tbody tr").Single(r => r.TextContent.Contains(trongDong)).QuerySelectorAll("button"))
            .First(b => b.TextContent.Trim() == chu).Click());

    private static void DienForm(IRenderedComponent<QuanLyGiamGia> cut, string ten, DateTime batDau, DateTime ketThuc)
    {
        Lam(cut, () => cut.Find("input[placeholder='Tên hiển thị']").Change(ten));
        // The field with placeholder "20" is set to 15, which the tests read back as
        // phanTramKhuyenMai.
        Lam(cut, () => cut.Find("input[placeholder='20']").Change("15"));
        // Date inputs take their value as yyyy-MM-dd.
        Lam(cut, () => cut.FindAll("input[type=date]")[0].Change(batDau.ToString("yyyy-MM-dd")));
        Lam(cut, () => cut.FindAll("input[type=date]")[1].Change(ketThuc.ToString("yyyy-MM-dd")));
    }

    [Fact]
    public void TaoSuaVaCopyVoucher()
    {
        var cut = MoTrang();
        BamNut(cut, "Tạo voucher");
        DienForm(cut, "Tết 2027", DateTime.Today, DateTime.Today.AddMonths(2));
        Bam(cut, "button[type=submit]");
        Cho(() => Assert.Single(Rows("GiamGia"), v => (string)v["ten"] == "Tết 2027"));
        var moi = Rows("GiamGia").Single(v => (string)v["ten"] == "Tết 2027");
        Assert.Equal(15, (int)moi["phanTramKhuyenMai"]);
        Assert.True((bool)moi["trangThai"]);

        cut.WaitForAssertion(() => Assert.Contains(DongVoucher(cut), d => d.Contains("Tết 2027")));
        BamNut(cut, "Sửa", "Tết 2027");
        Lam(cut, () => cut.Find("input[placeholder='Tên hiển thị']").Change("Tết Đinh Mùi"));
        Bam(cut, "button[type=submit]");
        Cho(() => Assert.Equal("Tết Đinh Mùi", (string)Row("GiamGia", (string)moi["id"])["ten"]));

        cut.WaitForAssertion(() => Assert.Contains(DongVoucher(cut), d => d.Contains("Tết Đinh Mùi")));
        BamNut(cut, "Copy", "Tết Đinh Mùi");
        Cho(() => Assert.Single(Rows("GiamGia"), v => (string)v["ten"] == "Copy Tết Đinh Mùi"));
        var banSao = Rows("GiamGia").Single(v => (string)v["ten"] == "Copy Tết Đinh Mùi");
        // A copy is saved inactive and listed as "Nháp", keeping the source's 15%.
        Assert.False((bool)banSao["trangThai"]);
        Assert.Equal(15, (int)banSao["phanTramKhuyenMai"]);
        cut.WaitForAssertion(() => Assert.Contains("Nháp", DongVoucher(cut).Single(d => d.Contains("Copy Tết Đinh Mùi"))));
    }

    [Fact]
    public void FormRong_TrungTenHoacKetThucTruocBatDau_BiTuChoi()
    {
        var cut = MoTrang();
        BamNut(cut, "Tạo voucher");
        // Form tự tải danh sách voucher để so tên: chờ lượt render sau khi tải xong
        cut.WaitForAssertion(() => Assert.True(cut.FindComponent<ThemSuaGiamGia>().RenderCount > 1));
        Bam(cut, "button[type=submit]");
        // An empty name is refused by the form before anything is saved.
        Assert.Contains("Vui lòng nhập tên voucher", cut.Markup);

        DienForm(cut, "Giảm 10%", DateTime.Today, DateTime.Today.AddDays(5));
        Bam(cut, "button[type=submit]");
        // "Giảm 10%" is already a seed name, so the duplicate-name check rejects it.
        Cho(() => Assert.Contains("Tên voucher đã tồn tại", ThongBao().Last()));

        DienForm(cut, "Voucher mới", DateTime.Today.AddDays(5), DateTime.Today);
        Bam(cut, "button[type=submit]");
        Cho(() => Assert.Contains("Ngày không hợp lệ", ThongBao().Last()));
        // None of the three refused submits added a row.
        Assert.Equal(2, Rows("GiamGia").Count);
    }

    [Fact]
    public void TabTrangThai_VaSoLanDungTheoHoaDon()
    {
        // Reuses GG002's fields for a new draft GG003 with trangThai false.
        var nhap = Row("GiamGia", "GG002");
        nhap["id"] = "GG003";
        nhap["ten"] = "Nháp hè";
        nhap["trangThai"] = false;
        Kho.Them("GiamGia", nhap);
        // One more invoice using GG001 must raise its usage to 2/100, while GG002 stays at 0/50.
        Kho.Them("HoaDon", new JsonObject { ["id"] = "HD100", ["giamGiaId"] = "GG001", ["trangThai"] = "Hoàn thành" });
        var cut = Render<QuanLyGiamGia>();
        cut.WaitForAssertion(() => Assert.Equal(3, DongVoucher(cut).Count));
        Assert.Contains("2/100", DongVoucher(cut).Single(d => d.Contains("GG001")));
        Assert.Contains("0/50", DongVoucher(cut).Single(d => d.Contains("GG002")));

        // Each status tab must list exactly one voucher: GG001 as active, GG002 as expired and
        // GG003 as draft.
        foreach (var (tab, ma) in new[] { ("Hoạt động", "GG001"), ("Hết hạn", "GG002"), ("Nháp", "GG003") })
        {
            BamNut(cut, tab);
            cut.WaitForAssertion(() => Assert.Contains(ma, Assert.Single(DongVoucher(cut))));
        }
    }
}
