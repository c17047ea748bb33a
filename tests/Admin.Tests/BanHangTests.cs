/*
 * bUnit tests for the BanHang sales page and its ProductSelect and Payment parts. Each test clicks
 * through the rendered markup, then reads the rows saved behind the API to check invoices, invoice
 * lines, stock, status history and voucher use. Every test expects the seed counts at its start:
 * two HoaDon rows, two KhachHang rows, and stock of 20 bread and 15 tea. The VNPay test signs the
 * generated URL again with the configured HashSecret and follows the gateway route's redirect back
 * into Payment.
 */
using Admin.Components.Pages.BanHang;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Text.Json.Nodes;
using API.HeThong;
using API.Models.DTO;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Admin.Tests;

public class BanHangTests : KiemThuTrang
{
    /// <summary>
    /// ChiTietMonAn ids for the two sold items. The asserts below work out that the bread costs
    /// 20000 with 20 in stock and the tea costs 35000 with 15 in stock.
    /// </summary>
    private const string BanhMiNho = "90000000-0000-0000-0000-000000000001";
    private const string TraSua = "90000000-0000-0000-0000-000000000003";

    // Trang mở lại với một đơn trống đã lưu trong localStorage (chờ trang nạp xong mới thao tác)
    private IRenderedComponent<BanHang> MoDonMoi()
    {
        // The saved order holds only a creation time in round-trip "O" format, so it has no items
        // when the page opens.
        JSInterop.Setup<string>("localStorage.getItem", "banhang_orders")
            .SetResult($"[{{\"thoiGianTao\":\"{DateTime.Now:O}\"}}]");
        var cut = Render<BanHang>();
        cut.WaitForAssertion(() => cut.Find(".order-actions"));
        return cut;
    }

    /// <summary>
    /// Opens the product picker from the current order and waits for its list to fill. It then
    /// clicks the add button of the first item whose group title, trimmed, equals ten exactly, so
    /// when several sizes share a title the first one listed is taken.
    /// </summary>
    private static void ThemSanPham(IRenderedComponent<BanHang> cut, string ten)
    {
        Bam(cut, ".order-actions .add-btn");
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".product-select-item")));
        Lam(cut, () => cut.FindAll(".product-select-item").First(e => e.Closest(".product-group").QuerySelector(".product-title").TextContent.Trim() == ten)
            .QuerySelector(".add-btn").Click());
    }

    [Fact]
    public void BanTaiQuay_TraTienMat_LuuHoaDonChiTietTonKhoVaLichSu()
    {
        var cut = MoDonMoi();
        ThemSanPham(cut, "Bánh mì thịt");
        Assert.Contains("Nguyên liệu: Thịt heo", cut.Find(".order-item .order-size").TextContent);
        // One increase makes 2 × 20000 = 40000 of bread; adding the 35000 tea gives 75000, which
        // is then paid exactly in cash.
        Bam(cut, ".increase-btn");
        ThemSanPham(cut, "Trà sữa trân châu");
        Lam(cut, () => cut.Find(".cash-payment input").Input("75000"));
        Bam(cut, ".confirm-btn");
        Bam(cut, ".confirm-btn"); // bấm lần hai khi đơn đang ghi: không thêm hoá đơn nào

        // The seed holds two invoices, so a count of 3 means exactly one sale was written.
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
        // Stock drops by the quantity sold: 20 − 2 = 18 for the bread and 15 − 1 = 14 for the tea.
        Assert.Equal(18, (int)Row("ChiTietMonAn", BanhMiNho)["soluong"]);
        Assert.Equal(14, (int)Row("ChiTietMonAn", TraSua)["soluong"]);
        // Each saved line must get exactly one LichSuTrangThai row that points to it by
        // hoaDonChiTietId.
        Cho(() => Assert.All(chiTiet, c => Assert.Single(Rows("LichSuTrangThai"), l => (string)l["hoaDonChiTietId"] == (string)c["id"])));
        // The count is taken again after all the waits, so a late write from the second click
        // would still show up here.
        Assert.Equal(3, Rows("HoaDon").Count);
    }

    [Fact]
    public async Task ThanhToanQR_QuaCongVnPay_VeTrangKetQua()
    {
        var cut = MoDonMoi();
        ThemSanPham(cut, "Trà sữa trân châu");
        // GG001 takes 10% off, so the 35000 tea must show a total of 31500.
        Lam(cut, () => cut.Find("#voucher").Change("GG001"));
        cut.WaitForAssertion(() => Assert.Contains(Tien(31500), Tong(cut)));
        Lam(cut, () => cut.FindAll(".payment-method button").Single(b => b.TextContent.Contains("Quét QR")).Click());
        Bam(cut, ".confirm-btn");

        var nav = Services.GetRequiredService<NavigationManager>();
        // Confirming with QR navigates the browser to the configured VnPay:BaseUrl, and the test
        // waits for that URI.
        Cho(() => Assert.StartsWith(Config["VnPay:BaseUrl"], nav.Uri));
        var url = new Uri(nav.Uri);
        var query = HttpUtility.ParseQueryString(url.Query);
        // The amount is in hundredths: 31500 × 100 = 3150000.
        Assert.Equal("3150000", query["vnp_Amount"]);
        Assert.Equal(Config["VnPay:ReturnUrl"], query["vnp_ReturnUrl"]);
        // The signed text is the raw query up to the vnp_SecureHash parameter. The HMAC is
        // recomputed over it with the same secret and compared as lowercase hex.
        var daKy = url.Query.TrimStart('?').Split("&vnp_SecureHash=")[0];
        using var hmac = new HMACSHA512(Encoding.UTF8.GetBytes(Config["VnPay:HashSecret"]));
        Assert.Equal(Convert.ToHexStringLower(hmac.ComputeHash(Encoding.UTF8.GetBytes(daKy))), query["vnp_SecureHash"]);

        // Sends the payment URL to the gateway route and takes the Location of its redirect, which
        // must start with ReturnUrl. It then renders Payment on payment-result with that signed
        // query string.
        async Task<IRenderedComponent<Payment>> QuaCong()
        {
            var traVe = (await ApiServer.CreateClient().GetAsync(url.PathAndQuery)).Headers.Location;
            Assert.StartsWith(Config["VnPay:ReturnUrl"], traVe.ToString());
            nav.NavigateTo("payment-result" + traVe.Query);
            return Render<Payment>();
        }

        // The gateway answers unpaid until the flag is set, so the first trip must show failure
        // and still echo vnp_TxnRef.
        var thatBai = await QuaCong();
        Assert.Contains("Thanh toán thất bại!", thatBai.Markup);
        Assert.Contains(query["vnp_TxnRef"], thatBai.Markup);
        nav.NavigateTo($"payment-result?vnp_TxnRef={query["vnp_TxnRef"]}&vnp_ResponseCode=00&vnp_TransactionStatus=00"); // không có chữ ký của cổng
        Assert.Contains("Thanh toán thất bại!", Render<Payment>().Markup);

        // From now on the gateway answers 00/00 and signs its redirect with the shared HashSecret,
        // so Payment must report success.
        Kho.VnPayDaThanhToan = true;
        var thanhCong = await QuaCong();
        Assert.Contains("Thanh toán thành công!", thanhCong.Markup);
        // On success, Payment must store a status entry whose value contains "success".
        Cho(() => Assert.Contains(JSInterop.Invocations["localStorage.setItem"],
            i => (string)i.Arguments[0] == "status" && ((string)i.Arguments[1]).Contains("success")));

        // Payment chuyển về /banhang: trang mở lại với đơn và trạng thái đã lưu, ghi nhận hoá đơn
        string DaLuu(string khoa) => (string)JSInterop.Invocations["localStorage.setItem"].Last(i => (string)i.Arguments[0] == khoa).Arguments[1];
        JSInterop.Setup<string>("localStorage.getItem", "banhang_orders").SetResult(DaLuu("banhang_orders"));
        JSInterop.Setup<string>("localStorage.getItem", "status").SetResult(DaLuu("status"));
        Render<BanHang>();
        // Re-rendering with the saved orders and success status must add one invoice carrying
        // GG001 and the discounted 31500.
        Cho(() => Assert.Equal(3, Rows("HoaDon").Count));
        Assert.Equal("GG001", (string)Rows("HoaDon").Last()["giamGiaId"]);
        Assert.Equal(31500m, (decimal)Rows("HoaDon").Last()["tongTienSauKhiGiam"]);
    }

    /// <summary>
    /// Text of the total row; asserts compare it with Contains against Tien's format.
    /// </summary>
    private static string Tong(IRenderedComponent<BanHang> cut) => cut.Find(".order-row.total").TextContent;

    /// <summary>
    /// N0 prints no decimals and uses the current culture's group separator, so under en-US 31500
    /// gives "31,500 VND".
    /// </summary>
    private static string Tien(decimal soTien) => string.Format("{0:N0} VND", soTien);

    [Fact]
    public void TienMatThieu_CanhBao_KhongLuuGi()
    {
        var cut = MoDonMoi();
        ThemSanPham(cut, "Trà sữa trân châu");
        // Paying 30000 against the 35000 tea leaves 5000 short, and the warning must name that
        // amount.
        Lam(cut, () => cut.Find(".cash-payment input").Input("30000"));
        Bam(cut, ".confirm-btn");
        Cho(() => Assert.Contains("Chưa đủ tiền!", ThongBao().Last()));
        Assert.Contains(Tien(5000), ThongBao().Last());
        // Nothing is saved: the invoice count stays at the seed's two and the tea stock stays at
        // 15.
        Assert.Equal(2, Rows("HoaDon").Count);
        Assert.Equal(15, (int)Row("ChiTietMonAn", TraSua)["soluong"]);
    }

    [Fact]
    public void Voucher_PhanTramVaCoDinhGiamTien_HetHanHoacChuaDuToiThieuBiTuChoi()
    {
        // Adds GG009, a fixed 5000 off with no minimum, valid from yesterday for ten days, so it
        // fits any total.
        Kho.Them("GiamGia", new JsonObject { ["id"] = "GG009", ["ten"] = "Giảm 5k", ["soluong"] = 10, ["soTienKhuyenMai"] = 5000, ["soTienToiThieu"] = 0,
            ["ngayBatDau"] = DateTime.Today.AddDays(-1), ["ngayKetThuc"] = DateTime.Today.AddDays(10), ["trangThai"] = true });
        var cut = MoDonMoi();
        ThemSanPham(cut, "Bánh mì thịt");
        void ChonVoucher(string id) => Lam(cut, () => cut.Find("#voucher").Change(id));

        // With a single bread at 20000, GG001 is refused as not applicable and the total stays at
        // 20000.
        ChonVoucher("GG001");
        Cho(() => Assert.Contains("Voucher không áp dụng", ThongBao().Last()));
        cut.WaitForAssertion(() => Assert.Contains(Tien(20000), Tong(cut)));

        // At 40000 the same voucher is accepted and takes 10%, giving 36000.
        Bam(cut, ".increase-btn");
        ChonVoucher("GG001");
        cut.WaitForAssertion(() => Assert.Contains(Tien(36000), Tong(cut)));

        // GG002 is past its end date. After the refusal no discount remains, so the full 40000
        // shows.
        ChonVoucher("GG002");
        Cho(() => Assert.Contains("đã hết hạn", ThongBao().Last()));
        cut.WaitForAssertion(() => Assert.Contains(Tien(40000), Tong(cut)));

        // The fixed discount applies: 40000 − 5000 = 35000.
        ChonVoucher("GG009");
        cut.WaitForAssertion(() => Assert.Contains(Tien(35000), Tong(cut)));

        // Voucher theo đơn của nó: đơn mới không được giảm, quay lại đơn một thì vẫn còn
        Bam(cut, ".order-tabs .create-order-btn");
        ThemSanPham(cut, "Bánh mì thịt");
        cut.WaitForAssertion(() => Assert.Contains(Tien(20000), Tong(cut)));
        // The fresh order has no voucher, so the select has no value attribute.
        Assert.Null(cut.Find("#voucher").GetAttribute("value"));
        Lam(cut, () => cut.FindAll(".order-tab")[0].Click());
        cut.WaitForAssertion(() => Assert.Contains(Tien(35000), Tong(cut)));
        Assert.Equal("GG009", cut.Find("#voucher").GetAttribute("value"));
        // Paying order one must record GG009, the pre-discount 40000 and the 35000 charged, and
        // GG009's daSuDung must then read 1.
        Lam(cut, () => cut.Find(".cash-payment input").Input("35000"));
        Bam(cut, ".confirm-btn");
        Cho(() => Assert.Equal(3, Rows("HoaDon").Count));
        var hoaDon = Rows("HoaDon").Last();
        Assert.Equal("GG009", (string)hoaDon["giamGiaId"]);
        Assert.Equal(40000m, (decimal)hoaDon["tongTien"]);
        Assert.Equal(35000m, (decimal)hoaDon["tongTienSauKhiGiam"]);
        Assert.Equal(1, (int)Row("GiamGia", "GG009")["daSuDung"]);

        // The remaining order, bread at 20000 with no voucher, shows next; paying it saves an
        // invoice without giamGiaId.
        cut.WaitForAssertion(() => Assert.Contains(Tien(20000), Tong(cut)));
        Lam(cut, () => cut.Find(".cash-payment input").Input("20000"));
        Bam(cut, ".confirm-btn");
        Cho(() => Assert.Equal(4, Rows("HoaDon").Count));
        Assert.Null((string)Rows("HoaDon").Last()["giamGiaId"]);
        Assert.Equal(20000m, (decimal)Rows("HoaDon").Last()["tongTienSauKhiGiam"]);
    }

    [Fact]
    public void GiaoHang_Them20000_VaCanDuThongTinNguoiNhanDiaChi()
    {
        var cut = MoDonMoi();
        ThemSanPham(cut, "Bánh mì thịt");
        // Delivery adds a 20000 fee, so 20000 + 20000 = 40000.
        Lam(cut, () => cut.Find("#GiaoHang").Change(true));
        cut.WaitForAssertion(() => Assert.Contains(Tien(40000), Tong(cut)));
        Lam(cut, () => cut.Find(".cash-payment input").Input("40000"));

        // Confirms and waits for exactly one new Swal.fire call, then checks that the newest
        // notice holds the expected error. Counting the calls stops an older notice with the same
        // text from passing the check.
        void XacNhan(string loi)
        {
            var truoc = JSInterop.Invocations["Swal.fire"].Count;
            Bam(cut, ".confirm-btn");
            Cho(() => Assert.Equal(truoc + 1, JSInterop.Invocations["Swal.fire"].Count));
            Assert.Contains(loi, ThongBao().Last());
        }
        // The checks come in order: receiver name, phone format, area, then street detail. Each
        // fix below uncovers the next error.
        XacNhan("Chưa nhập thông tin người nhận");
        Lam(cut, () => cut.Find(".receiver-name-input").Change("Chị Hoa"));
        Lam(cut, () => cut.Find(".receiver-phone-input").Change("09x"));
        XacNhan("Số điện thoại không hợp lệ");
        Lam(cut, () => cut.Find(".receiver-phone-input").Change("0988777666"));
        XacNhan("Chưa chọn địa chỉ khu vực");
        Lam(cut, () => cut.Find("#TinhThanh").Change("Thành phố Hà Nội"));
        // Choosing a city fills the district datalist, and choosing a district then fills the ward
        // datalist.
        cut.WaitForAssertion(() => Assert.Contains("Quận Cầu Giấy", cut.Find("datalist#Quan").InnerHtml));
        Lam(cut, () => cut.Find("#QuanHuyen").Change("Quận Cầu Giấy"));
        cut.WaitForAssertion(() => Assert.Contains("Phường Dịch Vọng", cut.Find("datalist#XaPhuong").InnerHtml));
        Lam(cut, () => cut.Find("#XaPhuongThiTran").Change("Phường Dịch Vọng"));
        XacNhan("Địa chỉ cụ thể chưa thêm");
        // Failed confirmations write no invoice.
        Assert.Equal(2, Rows("HoaDon").Count);

        Lam(cut, () => cut.Find(".address-detail-input").Change("144 Xuân Thủy"));
        Bam(cut, ".confirm-btn");
        Cho(() => Assert.Equal(3, Rows("HoaDon").Count));
        Assert.Equal(40000m, (decimal)Rows("HoaDon").Last()["tongTienSauKhiGiam"]);

        // Khách lẻ giao hàng được ghi thành khách hàng mới, đang hoạt động, có địa chỉ giao
        var khachHang = Row("KhachHang", (string)Rows("HoaDon").Last()["khachHangId"]);
        Assert.Equal(("Chị Hoa", "0988777666", true), ((string)khachHang["ten"], (string)khachHang["sdt"], (bool)khachHang["trangThai"]));
        // The saved customer's diaChis must hold this street detail as its only address.
        Assert.Equal("144 Xuân Thủy", (string)Assert.Single(khachHang["diaChis"].AsArray())["diaChiCuThe"]);
    }

    [Fact]
    public void ToiDa5DonMo_SoLuongTu1DenTonKho()
    {
        var cut = MoDonMoi();
        // Starting from one order, five create clicks would make six. The page stops at five and
        // warns.
        for (int i = 0; i < 5; i++) Bam(cut, ".order-tabs .create-order-btn");
        cut.WaitForAssertion(() => Assert.Equal(5, cut.FindAll(".order-tab").Count));
        Assert.Contains("tối đa 5 đơn hàng", ThongBao().Last());

        Lam(cut, () => cut.FindAll(".order-tab")[0].Click());
        ThemSanPham(cut, "Bánh mì thịt");
        // A new line starts at quantity 1, and decreasing below that is refused.
        Bam(cut, ".decrease-btn");
        Assert.Contains("Không thể giảm dưới 1", ThongBao().Last());
        var tonKho = (int)Row("ChiTietMonAn", BanhMiNho)["soluong"];
        // Raises the quantity to the stored stock, 19 clicks for a stock of 20. The next click
        // must be refused and leave the value at the stock count.
        for (int i = 1; i < tonKho; i++) Bam(cut, ".increase-btn");
        cut.WaitForAssertion(() => Assert.Equal(tonKho.ToString(), cut.Find(".qty-input").GetAttribute("value")));
        Bam(cut, ".increase-btn");
        Assert.Contains("Số lượng tối đa đã đạt", ThongBao().Last());
        Assert.Equal(tonKho.ToString(), cut.Find(".qty-input").GetAttribute("value"));
    }

    [Fact]
    public void ChonSanPham_LocVaAnMonHetHangHoacNgungBan()
    {
        // Sets detail 000002's stock to 0, and adds MonAn MA003 with trangThai false whose only
        // detail is in stock. Neither may appear in the picker.
        var lon = Row("ChiTietMonAn", "90000000-0000-0000-0000-000000000002");
        lon["soluong"] = 0;
        Kho.Sua("ChiTietMonAn", lon);
        Kho.Them("MonAn", new JsonObject { ["id"] = "MA003", ["ten"] = "Bánh bao", ["trangThai"] = false });
        Kho.Them("ChiTietMonAn", new JsonObject { ["monAnId"] = "MA003", ["soluong"] = 5, ["gia"] = 15000, ["trangThai"] = true });
        var cut = Render<ProductSelect>(p => p.Add(c => c.Visible, true));
        // Each visible item as "title/size", where the size text is the item's second .order-size
        // element.
        string[] Hien() => cut.FindAll(".product-select-item").Select(e => e.Closest(".product-group").QuerySelector(".product-title").TextContent.Trim() + "/" + e.QuerySelectorAll(".order-size")[1].TextContent.Trim()).ToArray();
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Bánh mì thịt/Cỡ: Nhỏ", "Trà sữa trân châu/Cỡ: Lớn" }, Hien()));

        Lam(cut, () => cut.FindAll(".filter-select")[0].Change("Lớn"));
        Assert.Equal(new[] { "Trà sữa trân châu/Cỡ: Lớn" }, Hien());
        Lam(cut, () => cut.FindAll(".filter-select")[0].Change(""));
        Lam(cut, () => cut.FindAll(".filter-select")[2].Change("Mặn"));
        Assert.Equal(new[] { "Bánh mì thịt/Cỡ: Nhỏ" }, Hien());
        // The filters combine: with "Mặn" still set, searching "trà" leaves no item, and the
        // empty-list message shows.
        Lam(cut, () => cut.Find(".filter-input").Input("trà"));
        Assert.Empty(Hien());
        Assert.Contains("Không có sản phẩm nào phù hợp.", cut.Markup);
    }

    [Fact]
    public void ChonKhachHang_TimKiem_KhongChonKhachNgung_ChonDiaChiDienGiaoHang()
    {
        var cut = MoDonMoi();
        ThemSanPham(cut, "Bánh mì thịt");
        Bam(cut, ".choose-customer-btn");
        // Both seed customers are listed. Searching the phone prefix leaves only Lê Văn Cường,
        // whose row is disabled, so clicking it keeps "Khách lẻ".
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".customer-select-item").Count));
        Lam(cut, () => cut.Find(".customer-search").Input("098765"));
        Assert.Contains("Lê Văn Cường", Assert.Single(cut.FindAll(".customer-select-item")).TextContent);
        Bam(cut, ".customer-select-item.disabled");
        Assert.Equal("Khách lẻ", cut.Find(".customer-name").TextContent);

        // The search ignores case: "bình" finds Trần Thị Bình.
        Lam(cut, () => cut.Find(".customer-search").Input("bình"));
        Bam(cut, ".customer-select-item");
        cut.WaitForAssertion(() => Assert.Equal("Trần Thị Bình", cut.Find(".customer-name").TextContent));
        Lam(cut, () => cut.Find("#GiaoHang").Change(true));
        // Turning on delivery pre-fills the receiver name from the chosen customer.
        Assert.Equal("Trần Thị Bình", cut.Find(".receiver-name-input").GetAttribute("value"));
        Bam(cut, ".address-change-btn");
        // Picking a saved address fills all four address fields and closes the address list.
        Lam(cut, () => cut.FindAll(".address-select-item").Single(e => e.TextContent.Contains("5 Bạch Đằng")).Click());
        cut.WaitForAssertion(() => Assert.Equal("Thành phố Đà Nẵng", cut.Find("#TinhThanh").GetAttribute("value")));
        Assert.Equal("Quận Hải Châu", cut.Find("#QuanHuyen").GetAttribute("value"));
        Assert.Equal("Phường Thạch Thang", cut.Find("#XaPhuongThiTran").GetAttribute("value"));
        Assert.Equal("5 Bạch Đằng", cut.Find(".address-detail-input").GetAttribute("value"));
        Assert.Empty(cut.FindAll(".address-select-item"));

        // Bán giao hàng cho khách đã chọn: hoá đơn của khách đó, không tạo khách trùng
        Lam(cut, () => cut.Find(".cash-payment input").Input("40000"));
        Bam(cut, ".confirm-btn");
        Cho(() => Assert.Equal(3, Rows("HoaDon").Count));
        Assert.Equal("KH001", (string)Rows("HoaDon").Last()["khachHangId"]);
        Assert.Equal(2, Rows("KhachHang").Count);
    }

    [Fact]
    public async Task XuLyDiaChi_DocFileThanhCay()
    {
        // Parses the address file under the Admin folder into a three-level tree of cities,
        // districts and wards. The last assert checks that every ward is a leaf.
        var tinh = await new XuLyDiaChi(ThuMucAdmin).ParseDiaChiAsync("wwwroot/Files/ThanhPho.txt");
        Assert.Equal(new[] { "Thành phố Hà Nội", "Thành phố Hồ Chí Minh", "Thành phố Đà Nẵng" }, tinh.Select(t => t.Ten));
        Assert.Equal(new[] { "Quận Ba Đình", "Quận Hoàn Kiếm", "Quận Cầu Giấy" }, tinh[0].Con.Select(h => h.Ten));
        Assert.Equal(new[] { "Phường Thạch Thang", "Phường Phước Ninh" }, tinh[2].Con[0].Con.Select(x => x.Ten));
        Assert.All(tinh.SelectMany(t => t.Con).SelectMany(h => h.Con), x => Assert.Empty(x.Con));
    }
}
