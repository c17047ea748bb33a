using Admin.Components.Pages.QuanLyNhanVien;
using Bunit;
using Xunit;

namespace Admin.Tests;

public class NhanVienTests : KiemThuTrang
{
    private const string BanHangVien = "c0000000-0000-0000-0000-000000000003";
    /// <summary>
    /// Used as a valid position in the invalid-input cases, so only the field under test fails.
    /// </summary>
    private const string QuanLy = "c0000000-0000-0000-0000-000000000002";

    private IRenderedComponent<QuanLyNhanVien> MoTrang()
    {
        var cut = Render<QuanLyNhanVien>();
        // Data arrives over HTTP after the first render, so this waits; exactly one row is the
        // seeded state the tests start from.
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".nhanvien-table tbody tr")));
        return cut;
    }

    /// <summary>
    /// The date is written as yyyy-MM-dd because that is the value format of an HTML date input;
    /// the position is passed as an option value (an id), not its label.
    /// </summary>
    private static void Dien(IRenderedComponent<QuanLyNhanVien> cut, string ho, string ten, string sdt, string gmail, DateTime ngaySinh, string chucVu)
    {
        Lam(cut, () => cut.Find("input[placeholder='Nhập họ']").Change(ho));
        Lam(cut, () => cut.Find("input[placeholder='Nhập tên']").Change(ten));
        Lam(cut, () => cut.Find("input[placeholder='Nhập số điện thoại']").Change(sdt));
        Lam(cut, () => cut.Find("input[placeholder='Nhập email']").Change(gmail));
        Lam(cut, () => cut.Find(".modal-body input[type=date]").Change(ngaySinh.ToString("yyyy-MM-dd")));
        Lam(cut, () => cut.Find(".modal-body select").Change(chucVu));
        Bam(cut, ".modal-body button[type=submit]");
    }

    [Fact]
    public void SuaNhanVien_ThemChucVu_RoiThemNhanVienMoi()
    {
        var cut = MoTrang();
        // Picks the edit button of the one row whose text holds that name; Single fails if the
        // name matches zero or several rows.
        Lam(cut, () => cut.FindAll(".nhanvien-table tbody tr").Single(r => r.TextContent.Contains("Nguyễn Văn An")).QuerySelector(".btn-sua").Click());
        // Waits until the positions reach the form's select, so the edit happens on a populated
        // form.
        cut.WaitForAssertion(() => Assert.Contains("Quản lý", cut.Find(".modal-body select").TextContent));
        Lam(cut, () => cut.Find("input[placeholder='Nhập tên']").Change("Ân"));
        Bam(cut, ".modal-body button[type=submit]");
        // The save is an async HTTP call, so the store is polled rather than checked once.
        Cho(() => Assert.Equal("Ân", (string)Row("NguoiDung", "d0000000-0000-0000-0000-000000000001")["ten"]));
        Assert.Equal(BanHangVien, (string)Row("NhanVien", "NV001")["chucVuId"]);
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".modal-body"))); // lưu xong thì form đóng

        Lam(cut, () => cut.FindAll("button").First(b => b.TextContent.Contains("Thêm chức vụ")).Click());
        Lam(cut, () => cut.Find(".chucvu-ten").Change("Thu ngân"));
        Bam(cut, ".chucvu-ten + button");
        Cho(() => Assert.Single(Rows("ChucVu"), c => (string)c["ten"] == "Thu ngân"));
        var thuNgan = (string)Rows("ChucVu").Single(c => (string)c["ten"] == "Thu ngân")["id"];

        // "+ Thêm" sau khi sửa: form trống, có chức vụ vừa thêm, lưu thành nhân viên mới
        Bam(cut, ".btn-them");
        // After an edit, "+ Thêm" must show a fresh form: the new position is offered, "Admin" is
        // not, and the name input has no value carried over.
        cut.WaitForAssertion(() => Assert.Contains("Thu ngân", cut.Find(".modal-body select").TextContent));
        Assert.DoesNotContain("Admin", cut.Find(".modal-body select").TextContent);
        Assert.Null(cut.Find("input[placeholder='Nhập tên']").GetAttribute("value"));
        Dien(cut, "Phạm Thị", "Dung", "0933333333", "dung.pham@gmail.com", new DateTime(2000, 3, 8), thuNgan);

        // Two employees: the seeded one plus the new one.
        Cho(() => Assert.Equal(2, Rows("NhanVien").Count));
        var nv = Rows("NhanVien").Single(n => (string)n["sdt"] == "0933333333");
        Assert.Equal("Dung", (string)nv["ten"]);
        Assert.Equal(thuNgan, (string)nv["chucVuId"]);
        // Three seeded users plus one for the new employee gives 4.
        Assert.Equal(4, Rows("NguoiDung").Count);
        cut.WaitForAssertion(() => Assert.Contains("Phạm Thị Dung", cut.Find(".nhanvien-table").TextContent));

        // Số điện thoại không bắt buộc: hai nhân viên cùng để trống vẫn thêm được
        foreach (var ten in new[] { "Em", "Giang" })
        {
            // The previous modal must have closed before "+ Thêm" is clicked again.
            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".modal-body")));
            Bam(cut, ".btn-them");
            cut.WaitForAssertion(() => Assert.Contains("Thu ngân", cut.Find(".modal-body select").TextContent));
            // Phone and email are both empty for both employees; Single per name proves each one
            // was saved.
            Dien(cut, "Võ Thị", ten, "", "", new DateTime(1999, 5, 5), thuNgan);
            Cho(() => Assert.Single(Rows("NhanVien"), n => (string)n["ten"] == ten));
        }
    }

    [Fact]
    public void DuLieuSai_BiTuChoi_KhongLuuGi()
    {
        var cut = MoTrang();
        Bam(cut, ".btn-them");
        cut.WaitForAssertion(() => Assert.Contains("Quản lý", cut.Find(".modal-body select").TextContent));
        // A birth date 30 years back passes the age rule, so each case fails on one field only.
        var tuoi30 = DateTime.Today.AddYears(-30);
        // Each tuple breaks one rule and carries a substring of the expected message; the last
        // case uses a phone number expected to exist already.
        var truongHop = new (string Ho, string Ten, string Sdt, string Gmail, DateTime NgaySinh, string ChucVu, string Loi)[]
        {
            (" ", " ", "0933333333", "a@gmail.com", tuoi30, QuanLy, "Chưa nhập thông tin Họ Tên"),
            ("Phạm", "Dung2", "0933333333", "a@gmail.com", tuoi30, QuanLy, "ký tự đặc biệt"),
            ("Phạm", "Dung", "12345", "a@gmail.com", tuoi30, QuanLy, "Số điện thoại không hợp lệ"),
            ("Phạm", "Dung", "0933333333", "a@gmail", tuoi30, QuanLy, "Email không hợp lệ"),
            ("Phạm", "Dung", "0933333333", "a@gmail.com", DateTime.Today.AddYears(-15), QuanLy, "từ 16 tuổi"),
            ("Phạm", "Dung", "0933333333", "a@gmail.com", DateTime.Today.AddYears(-71), QuanLy, "tuổi không hợp lệ"),
            ("Phạm", "Dung", "0933333333", "a@gmail.com", tuoi30, Guid.Empty.ToString(), "chọn chức vụ"),
            ("Phạm", "Dung", "0901234567", "a@gmail.com", tuoi30, QuanLy, "Số điện thoại đã tồn tại"),
        };
        foreach (var t in truongHop)
        {
            // Counting the calls before each attempt makes each case require exactly one new
            // message; the modal is not reopened, so it must stay open after a rejection.
            var truoc = JSInterop.Invocations["Swal.fire"].Count;
            Dien(cut, t.Ho, t.Ten, t.Sdt, t.Gmail, t.NgaySinh, t.ChucVu);
            Cho(() => Assert.Equal(truoc + 1, JSInterop.Invocations["Swal.fire"].Count));
            Assert.Contains(t.Loi, ThongBao().Last());
        }
        // Nothing was stored: still one employee and the three seeded users.
        Assert.Single(Rows("NhanVien"));
        Assert.Equal(3, Rows("NguoiDung").Count);
    }
}
