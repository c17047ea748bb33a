using Admin.Components.Pages.BanHang;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Admin.Tests;

public class BanHangTests : KiemThuTrang
{
    private const string BanhMiNho = "90000000-0000-0000-0000-000000000001";
    private const string TraSua = "90000000-0000-0000-0000-000000000003";

    // Trang mở lại với một đơn trống đã lưu trong localStorage (chờ trang nạp xong mới thao tác)
    private IRenderedComponent<BanHang> MoDonMoi()
    {
        JSInterop.Setup<string>("localStorage.getItem", "banhang_orders")
            .SetResult($"[{{\"thoiGianTao\":\"{DateTime.Now:O}\"}}]");
        var cut = Render<BanHang>();
        cut.WaitForAssertion(() => cut.Find(".order-actions"));
        return cut;
    }

    private static void ThemSanPham(IRenderedComponent<BanHang> cut, string ten)
    {
        Bam(cut, ".order-actions .add-btn");
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".product-select-item")));
        cut.InvokeAsync(() => cut.FindAll(".product-select-item").First(e => e.Closest(".product-group").QuerySelector(".product-title").TextContent.Trim() == ten)
            .QuerySelector(".add-btn").Click()).GetAwaiter().GetResult();
    }

    [Fact]
    public void BanTaiQuay_TraTienMat_LuuHoaDonChiTietTonKhoVaLichSu()
    {
        var cut = MoDonMoi();
        ThemSanPham(cut, "Bánh mì thịt");
        Bam(cut, ".increase-btn");
        ThemSanPham(cut, "Trà sữa trân châu");
        Lam(cut, () => cut.Find(".cash-payment input").Input("75000"));
        Bam(cut, ".confirm-btn");

        Cho(() => Assert.Equal(3, Rows("HoaDon").Count));
        var hoaDon = Rows("HoaDon").Last();
        Assert.Equal("Tại quầy", (string)hoaDon["loaiHoaDon"]);
        Assert.Equal("Hoàn thành", (string)hoaDon["trangThai"]);
        Assert.Equal(75000m, (decimal)hoaDon["tongTien"]);
        Assert.Equal(75000m, (decimal)hoaDon["tongTienSauKhiGiam"]);
        Cho(() => Assert.Equal(2, Rows("HoaDonChiTiet").Count(c => (string)c["hoaDonId"] == (string)hoaDon["id"])));
        var chiTiet = Rows("HoaDonChiTiet").Where(c => (string)c["hoaDonId"] == (string)hoaDon["id"]).ToList();
        Assert.Equal(2, (int)chiTiet.Single(c => (string)c["chiTietMonAnId"] == BanhMiNho)["soluong"]);
        Assert.Equal(40000m, (decimal)chiTiet.Single(c => (string)c["chiTietMonAnId"] == BanhMiNho)["thanhTien"]);
        Assert.Equal(18, (int)Row("ChiTietMonAn", BanhMiNho)["soluong"]);
        Assert.Equal(14, (int)Row("ChiTietMonAn", TraSua)["soluong"]);
        Cho(() => Assert.All(chiTiet, c => Assert.Single(Rows("LichSuTrangThai"), l => (string)l["hoaDonChiTietId"] == (string)c["id"])));
    }

    [Fact]
    public async Task ThanhToanQR_QuaCongVnPay_VeTrangKetQua()
    {
        var cut = MoDonMoi();
        ThemSanPham(cut, "Trà sữa trân châu");
        Lam(cut, () => cut.FindAll(".payment-method button").Single(b => b.TextContent.Contains("Quét QR")).Click());
        Bam(cut, ".confirm-btn");

        var nav = Services.GetRequiredService<NavigationManager>();
        Cho(() => Assert.StartsWith(Config["VnPay:BaseUrl"], nav.Uri));
        var url = new Uri(nav.Uri);
        var query = HttpUtility.ParseQueryString(url.Query);
        Assert.Equal("3500000", query["vnp_Amount"]);
        Assert.Equal(Config["VnPay:ReturnUrl"], query["vnp_ReturnUrl"]);
        var daKy = url.Query.TrimStart('?').Split("&vnp_SecureHash=")[0];
        using var hmac = new HMACSHA512(Encoding.UTF8.GetBytes(Config["VnPay:HashSecret"]));
        Assert.Equal(Convert.ToHexStringLower(hmac.ComputeHash(Encoding.UTF8.GetBytes(daKy))), query["vnp_SecureHash"]);

        async Task<IRenderedComponent<Payment>> QuaCong()
        {
            var traVe = (await ApiServer.CreateClient().GetAsync(url.PathAndQuery)).Headers.Location;
            Assert.StartsWith(Config["VnPay:ReturnUrl"], traVe.ToString());
            nav.NavigateTo("payment-result" + traVe.Query);
            return Render<Payment>();
        }

        var thatBai = await QuaCong();
        Assert.Contains("Thanh toán thất bại!", thatBai.Markup);
        Assert.Contains(query["vnp_TxnRef"], thatBai.Markup);

        Kho.VnPayDaThanhToan = true;
        var thanhCong = await QuaCong();
        Assert.Contains("Thanh toán thành công!", thanhCong.Markup);
        Cho(() => Assert.Contains(JSInterop.Invocations["localStorage.setItem"],
            i => (string)i.Arguments[0] == "status" && ((string)i.Arguments[1]).Contains("success")));
    }
}
