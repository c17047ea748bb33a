/*
 * Covers the product pages: the item list with search and status filters, creating an item with
 * details and an image through ThemMonAn, the local detail list of ThemChiTietMonAn, and editing
 * in DanhSachChiTietMonAn. DienMonBanhBao fills the add form in a set order that the other tests
 * reuse. Tests that upload an image delete the file written under wwwroot/uploads before they end.
 */
using Admin.Components.Pages.QuanLySanPham;
using System.Text.Json.Nodes;
using API.Models.DTO;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Admin.Tests;

public class QuanLySanPhamTests : KiemThuTrang
{
    /// <summary>
    /// Seed ids: a category, a size and the two details of MA001.
    /// </summary>
    private const string TheLoaiBanhMi = "e0000000-0000-0000-0000-000000000001";
    private const string KichCoNho = "b2000000-0000-0000-0000-000000000001";
    private const string BanhMiNho = "90000000-0000-0000-0000-000000000001";
    private const string BanhMiLon = "90000000-0000-0000-0000-000000000002";

    /// <summary>
    /// Card titles in display order.
    /// </summary>
    private static List<string> TenThe(IRenderedComponent<QuanLySanPham> cut) =>
        cut.FindAll(".product-card .product-title").Select(e => e.TextContent).ToList();

    [Fact]
    public void DanhSachMonAn_TimKiemVaLocTrangThai()
    {
        // MA002 is made inactive before rendering, so the active and inactive filters each show
        // one item.
        var traSua = Row("MonAn", "MA002");
        traSua["trangThai"] = false;
        Kho.Sua("MonAn", traSua);
        var cut = Render<QuanLySanPham>();
        cut.WaitForAssertion(() => Assert.Equal(2, TenThe(cut).Count));

        Lam(cut, () => cut.Find(".search-box input").Input("trà sữa"));
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Trà sữa trân châu" }, TenThe(cut)));
        Lam(cut, () => cut.Find(".search-box input").Input(""));
        Bam(cut, ".stat-card.inactive");
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Trà sữa trân châu" }, TenThe(cut)));
        Bam(cut, ".stat-card.active");
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Bánh mì thịt" }, TenThe(cut)));
        // The inactive stat card counts the one item set inactive.
        Assert.Contains("1", cut.Find(".stat-card.inactive h3").TextContent);
    }

    // Form chi tiết điền trước, rồi mới nhập tên và thể loại món (trang render lại không xoá form chi tiết)
    private static IRenderedComponent<ThemMonAn> DienMonBanhBao(IRenderedComponent<ThemMonAn> cut)
    {
        // Waits for the brand and packaging options to load, so later selections find their
        // options.
        cut.WaitForAssertion(() => Assert.Contains("Sunbeam", cut.Find("select#thuonghieu").TextContent));
        cut.WaitForAssertion(() => Assert.Contains("Thịt heo", cut.Find("select#donggoi").TextContent));
        Lam(cut, () => cut.Find("select#kichco").Change(KichCoNho));
        Lam(cut, () => cut.Find("input[placeholder='Số lượng']").Change("10"));
        Lam(cut, () => cut.Find("input[placeholder='Giá']").Change("25000"));
        // A 3-byte file is enough; the "1 ảnh" text shows the image was staged.
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 1, 2, 3 }, "banhbao.png"));
        cut.WaitForAssertion(() => Assert.Contains("1 ảnh", cut.Markup));
        // Both Input and Change are raised on the name field.
        Lam(cut, () => cut.Find(".form-section input").Input("Bánh bao"));
        Lam(cut, () => cut.Find(".form-section input").Change("Bánh bao"));
        // Index 0 takes the first select with that id.
        Lam(cut, () => cut.FindAll("select#loaivi")[0].Change(TheLoaiBanhMi));
        Lam(cut, () => cut.Find("select#thuonghieu").Change("f0000000-0000-0000-0000-000000000001"));
        Lam(cut, () => cut.Find("select#thuonghieu").Change(cut.Find("select#thuonghieu option").GetAttribute("value"))); // chọn lại "-- Thương Hiệu --"
        // Stages the detail in the form's list; nothing is saved until submit.
        Lam(cut, () => cut.FindAll("button").First(b => b.TextContent == "+ Tạm thêm").Click());
        return cut;
    }

    [Fact]
    public void ThemMonAn_LuuMonChiTietVaAnh()
    {
        var cut = DienMonBanhBao(Render<ThemMonAn>());
        Bam(cut, "button[type=submit]");

        Cho(() => Assert.Single(Rows("MonAn"), m => (string)m["ten"] == "Bánh bao"));
        var monAn = Rows("MonAn").Single(m => (string)m["ten"] == "Bánh bao");
        // The saved item must get the id "banhbao".
        Assert.Equal("banhbao", (string)monAn["id"]);
        Assert.Equal("Bánh mì", (string)monAn["theLoai"]);
        Assert.Null(monAn["thuongHieuId"]);
        Cho(() => Assert.Single(Rows("ChiTietMonAn"), c => (string)c["monAnId"] == (string)monAn["id"]));
        var chiTiet = Rows("ChiTietMonAn").Single(c => (string)c["monAnId"] == (string)monAn["id"]);
        Assert.Equal(10, (int)chiTiet["soluong"]);
        Assert.Equal(25000m, (decimal)chiTiet["gia"]);
        Assert.Equal("Nhỏ", (string)chiTiet["kichCo"]);
        Assert.True((bool)chiTiet["trangThai"]);
        // The sales picker must list the new item under a group titled "Bánh bao".
        var chonSanPham = Render<Admin.Components.Pages.BanHang.ProductSelect>(p => p.Add(c => c.Visible, true));
        chonSanPham.WaitForAssertion(() => Assert.Contains(chonSanPham.FindAll(".product-select-item"), e => e.Closest(".product-group").QuerySelector(".product-title").TextContent.Trim() == "Bánh bao"));
        Cho(() => Assert.Single(Rows("Anh"), a => (string)a["chiTietMonAnId"] == (string)chiTiet["id"]));
        // Single on the whole table: this image must be the only one stored.
        var anh = Rows("Anh").Single();
        Assert.StartsWith("/uploads/", (string)anh["duongDan"]);
        // Removes the uploaded file the save wrote to disk.
        File.Delete(Path.Combine(ThuMucAdmin, "wwwroot", "uploads", (string)anh["ten"]));
    }

    [Fact]
    public void ThemMonAn_AnhKhongLuuDuoc_BaoLoiKhongRoiTrang()
    {
        var cut = DienMonBanhBao(Render<ThemMonAn>());
        // Reads the staged image's id so a row with the same id can be stored first.
        var anh = cut.FindComponent<ThemChiTietMonAn>().Instance.DanhSachChiTiet.Single().DanhSachAnh.Single();
        Kho.Them("Anh", new JsonObject { ["id"] = anh.Id.ToString(), ["ten"] = "khac.png" }); // API từ chối ảnh trùng mã
        Bam(cut, "button[type=submit]");
        // The error is shown on the page.
        cut.WaitForAssertion(() => Assert.Contains("lỗi khi thêm chi tiết hoặc ảnh", cut.Find(".success-message").TextContent));
        // The URI not containing "quanlysanpham" shows the page did not navigate to the list.
        Assert.DoesNotContain("quanlysanpham", Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().Uri);
        File.Delete(Path.Combine(ThuMucAdmin, "wwwroot", anh.DuongDan.TrimStart('/')));
    }

    [Fact]
    public void SuaMonAn_SuaChiTietXoaAnh_VaDoiTrangThaiChiTiet()
    {
        // Gives the large detail one image so it can be removed later.
        TraLoiConfirm(true);
        Kho.Them("Anh", new JsonObject { ["chiTietMonAnId"] = BanhMiLon, ["ten"] = "lon.jpg", ["duongDan"] = "/uploads/lon.jpg" });
        var cut = Render<DanhSachChiTietMonAn>(p => p.Add(c => c.MonAnId, "MA001"));
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".detail-card").Count));
        Bam(cut, ".action-btn.btn-edit");
        Lam(cut, () => cut.Find(".product-title-input").Change("Bánh mì đặc biệt"));
        Lam(cut, () => cut.Find("select#theloai").Change(cut.Find("select#theloai option").GetAttribute("value"))); // bỏ thể loại
        Bam(cut, ".action-btn.btn-save");
        Cho(() => Assert.Equal("Bánh mì đặc biệt", (string)Row("MonAn", "MA001")["ten"]));
        Assert.Null(Row("MonAn", "MA001")["theLoaiId"]);
        // The success message must still be visible after one second.
        Thread.Sleep(1000);
        Assert.Contains("Cập nhật món ăn thành công!", cut.Find(".message-box").TextContent); // thông báo còn đủ lâu để đọc

        // Cập nhật chi tiết: đổi số lượng và xoá ảnh trong cùng một lần (sau khi thông báo lưu món đã tắt)
        cut.WaitForAssertion(() => { cut.Find(".edit-actions .btn-edit"); Assert.Empty(cut.FindAll(".message-overlay")); });
        // The card containing "30000" is taken as the large detail.
        Lam(cut, () => cut.FindAll(".detail-card").First(c => c.TextContent.Contains("30000")).QuerySelector(".btn-edit").Click());
        cut.WaitForAssertion(() => cut.Find(".modal-body .btn-delete-image")); // form điền xong dữ liệu của chi tiết
        Lam(cut, () => cut.Find(".modal-body input[placeholder='Số lượng']").Change("11"));
        Bam(cut, ".modal-body .btn-delete-image");
        Lam(cut, () => cut.FindAll(".modal-body button").First(b => b.TextContent == "Cập nhật").Click());
        // Quantity change and image removal are sent in one update; both must reach the store.
        Cho(() => Assert.Empty(Rows("Anh")));
        Cho(() => Assert.Equal(11, (int)Row("ChiTietMonAn", BanhMiLon)["soluong"]));

        Lam(cut, () => cut.FindAll(".detail-card").First(c => c.TextContent.Contains("20")).QuerySelector(".btn-delete").Click());
        Cho(() => Assert.False((bool)Row("ChiTietMonAn", BanhMiNho)["trangThai"]));

        // API từ chối cập nhật (chi tiết đã bị xoá): báo lỗi, form còn mở
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".message-overlay")));
        Lam(cut, () => cut.FindAll(".detail-card").First(c => c.TextContent.Contains("30000")).QuerySelector(".btn-edit").Click());
        cut.WaitForAssertion(() => Assert.Equal("11", cut.Find(".modal-body input[placeholder='Số lượng']").GetAttribute("value"))); // form điền xong
        // Removes the detail after the form is filled, so the update request is refused.
        Kho.Xoa("ChiTietMonAn", BanhMiLon);
        Lam(cut, () => cut.FindAll(".modal-body button").First(b => b.TextContent == "Cập nhật").Click());
        cut.WaitForAssertion(() => Assert.Contains("Lỗi khi cập nhật chi tiết!", cut.Find(".message-box.error").TextContent));
        // On failure the modal stays open.
        Assert.NotEmpty(cut.FindAll(".modal-body"));
    }

    [Fact]
    public void ThemChiTiet_CungThuocTinhCongSoLuong_ThieuThuocTinhHoacMaMonThiBaoLoi()
    {
        // The component edits this list in place, so the test reads it directly.
        var danhSach = new List<ChiTietMonAnDTO>();
        var cut = Render<ThemChiTietMonAn>(p => p.Add(c => c.DanhSachChiTiet, danhSach).Add(c => c.MonAnId, "MA009"));
        cut.WaitForAssertion(() => Assert.Contains("Nhỏ", cut.Find("select#kichco").TextContent));
        void Them(string soLuong)
        {
            Lam(cut, () => cut.Find("select#kichco").Change(KichCoNho));
            Lam(cut, () => cut.Find("input[placeholder='Số lượng']").Change(soLuong));
            Lam(cut, () => cut.FindAll("button").First(b => b.TextContent == "+ Tạm thêm").Click());
        }
        Them("5");
        Them("3");
        // Adding size Nhỏ twice merges into one row: 5 + 3 = 8.
        Assert.Equal(8, Assert.Single(danhSach).Soluong);

        // Clicking again without reselecting a size is rejected, so the size choice is cleared
        // after each add.
        Lam(cut, () => cut.FindAll("button").First(b => b.TextContent == "+ Tạm thêm").Click());
        Assert.Contains("Vui lòng thêm thuộc tính", ThongBao("alert").Last());
        Lam(cut, () => cut.Find("select#kichco").Change(KichCoNho));
        // Choosing a size and then the placeholder again must also be rejected.
        Lam(cut, () => cut.Find("select#kichco").Change(cut.Find("select#kichco option").GetAttribute("value"))); // chọn lại "-- Kích Cỡ --"
        Lam(cut, () => cut.FindAll("button").First(b => b.TextContent == "+ Tạm thêm").Click());
        // Two rejections in total, and still one row.
        Assert.Equal(2, ThongBao("alert").Count(t => t.Contains("Vui lòng thêm thuộc tính")));
        Assert.Single(danhSach);

        // Sửa đúng dòng đang có trong danh sách: không cộng dồn vào chính nó, không thêm dòng
        var sua = Render<ThemChiTietMonAn>(p => p.Add(c => c.DanhSachChiTiet, danhSach).Add(c => c.MonAnId, "MA009")
            .Add(c => c.ChiTietMonAnSua, danhSach[0]).Add(c => c.ButtonText, "Cập nhật"));
        sua.WaitForAssertion(() => Assert.Contains("Nhỏ", sua.Find("select#kichco").TextContent));
        // Saving the row being edited must not add its quantity to itself: still 8, and no new
        // alert.
        Lam(sua, () => sua.FindAll("button").First(b => b.TextContent == "Cập nhật").Click());
        Assert.Equal(8, Assert.Single(danhSach).Soluong);
        Assert.Equal(2, ThongBao("alert").Count);

        // With an empty MonAnId, adding is refused before any detail is staged.
        var khongMa = Render<ThemChiTietMonAn>(p => p.Add(c => c.DanhSachChiTiet, danhSach).Add(c => c.MonAnId, ""));
        Lam(khongMa, () => khongMa.FindAll("button").First(b => b.TextContent == "+ Tạm thêm").Click());
        Assert.Contains("Vui lòng nhập thông tin món ăn trước", ThongBao("alert").Last());
        Assert.Single(danhSach);
    }

    [Fact]
    public void ThemTheLoaiTenRong_BaoLoiKhongLuu()
    {
        var cut = Render<ThemMonAn>();
        cut.WaitForAssertion(() => Assert.Contains("Bánh mì", cut.FindAll("select#loaivi")[0].TextContent));
        Bam(cut, ".form-section .btn-add");
        // Submits the category modal with an empty name.
        Lam(cut, () => cut.FindAll(".modal-box button").First(b => b.TextContent == "Thêm").Click());
        Assert.Contains("❌ Lỗi khi thêm TheLoai", cut.Find(".modal-box").TextContent);
        // The 2 seeded categories are unchanged.
        Assert.Equal(2, Rows("TheLoai").Count);
    }
}
