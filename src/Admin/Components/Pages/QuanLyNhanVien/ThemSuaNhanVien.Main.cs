/*
 * Provides the logic for a Blazor modal form that either adds a new employee or edits an existing
 * one, working on the `currentnhanvien` copy. On first initialisation it loads the position list
 * from the API, leaving out the one named "admin". In edit mode, `OnParametersSetAsync` copies the
 * incoming `nv` into that working copy. `SaveNhanVien` runs a fixed chain of checks, showing a
 * SweetAlert warning through JS interop and stopping at the first failure. It then writes the user
 * record and the employee record through `apiService` and always ends in `CloseModel`, which
 * resets the form and notifies the parent.
 */
using API.Models;
using API.Models.DTO;
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System.Text.RegularExpressions;
using Microsoft.JSInterop;
using Admin.Service.IService;

namespace Admin.Components.Pages.QuanLyNhanVien
{
    public partial class ThemSuaNhanVien
    {
        [Inject] private IMapper _mapper { get; set; }
        /// <summary>
        /// Every read and write goes through this service, addressed by endpoint names such as
        /// "NhanVien", "NguoiDung" and "ChucVu".
        /// </summary>
        [Inject] private IApiService apiService { get; set; }
        [Inject] private IJSRuntime JS { get; set; }
        /// <summary>
        /// Holds the record being edited; it is read only when `isEdit` is true, both to seed the
        /// working copy and as the existence check in the edit branch of `SaveNhanVien`.
        /// </summary>
        [Parameter] public NhanVienDTO nv { get; set; } = new NhanVienDTO();
        /// <summary>
        /// The form is bound to this working copy, not to `nv`. A fresh copy starts with today's
        /// date of birth, which gives age 0, so the age check rejects it until the user picks a
        /// real date.
        /// </summary>
        private NhanVienDTO currentnhanvien = new NhanVienDTO() { NgaySinh = DateTime.Now };
        private List<ChucVu> chucVus = new List<ChucVu>();

        protected override async Task OnInitializedAsync()
        {
            chucVus = await apiService.GetAsync<List<ChucVu>>("ChucVu");
            // A null response becomes an empty list, so the option builder can still loop over it.
            // The comparison is lower-cased, so "Admin" and "ADMIN" are both removed.
            chucVus = (chucVus ?? new List<ChucVu>()).Where(x => x.Ten.ToLower() != "admin").ToList();
        }

        /// <summary>
        /// Resets the working copy first, then raises `OnLoad` before `OnClose`, so the parent has
        /// been asked to reload before it is told to close.
        /// </summary>
        private async Task CloseModel()
        {
            currentnhanvien = new NhanVienDTO() { NgaySinh = DateTime.Now };
            await OnLoad.InvokeAsync();
            await OnClose.InvokeAsync();
        }

        private async Task SaveNhanVien()
        {
            // The whole employee list is fetched before any check runs, and it is used only for
            // the duplicate-phone tests further down.
            var listNV = await apiService.GetAsync<List<NhanVienDTO>>("NhanVien");
            // Both name parts are required, and a value of only spaces counts as missing.
            if (string.IsNullOrWhiteSpace(currentnhanvien.Ten) || string.IsNullOrWhiteSpace(currentnhanvien.Ho))
            {
                string tb = isEdit ? "Sửa" : "Thêm";
                await JS.InvokeVoidAsync("Swal.fire", new { icon = "warning", title = $"{tb} thất bại!", text = "Chưa nhập thông tin Họ Tên", confirmButtonText = "OK" });
                return;
            }

            // Either pattern branch fails the name: a digit, or any character that is neither a
            // Unicode letter nor whitespace. Vietnamese letters with diacritics pass, while "Anh2"
            // or "Le-Van" are rejected.
            if (Regex.IsMatch(currentnhanvien.Ten, @"[\d]|[^\p{L}\s]") || Regex.IsMatch(currentnhanvien.Ho, @"[\d]|[^\p{L}\s]"))
            {
                string tb = isEdit ? "Sửa" : "Thêm";
                await JS.InvokeVoidAsync("Swal.fire", new { icon = "warning", title = $"{tb} thất bại!", text = "Họ hoặc tên chứa ký tự đặc biệt", confirmButtonText = "OK" });
                return;
            }

            // The phone is optional here, but if given it must be "0" or "+84" followed by exactly
            // nine digits. For example "0912345678" and "+84912345678" pass, while "912345678"
            // fails.
            if (!string.IsNullOrWhiteSpace(currentnhanvien.Sdt) &&
                !Regex.IsMatch(currentnhanvien.Sdt, @"^(0|\+84)[0-9]{9}$"))
            {
                string tb = isEdit ? "Sửa" : "Thêm";
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = $"{tb} thất bại!",
                    text = "Số điện thoại không hợp lệ. Định dạng đúng: 10 số và bắt đầu bằng 0 hoặc +84.",
                    confirmButtonText = "OK"
                });
                return;
            }

            if (!string.IsNullOrWhiteSpace(currentnhanvien.Gmail) &&
                !Regex.IsMatch(currentnhanvien.Gmail, @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$"))
            {
                string tb = isEdit ? "Sửa" : "Thêm";
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = $"{tb} thất bại!",
                    text = "Email không hợp lệ. Vui lòng nhập đúng định dạng (VD: example@gmail.com).",
                    confirmButtonText = "OK"
                });
                return;
            }

            var today = DateTime.Today;
            // Computes age in completed years: subtract the years, then remove one if this year's
            // birthday has not arrived. For someone born in June, a check in March twenty years
            // later gives 20, minus 1, so 19.
            int age = today.Year - currentnhanvien.NgaySinh.Year;
            if (currentnhanvien.NgaySinh.Date > today.AddYears(-age)) age--;
            // Together with the check below, the accepted age range is 16 to 70 inclusive.
            if (age < 16)
            {
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = "Tuổi không hợp lệ!",
                    text = "Nhân viên phải từ 16 tuổi trở lên.",
                    confirmButtonText = "OK"
                });
                return;
            }

            if(age > 70)
            {
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = "Tuổi không hợp lệ!",
                    text = "Nhân viên có tuổi không hợp lệ.",
                    confirmButtonText = "OK"
                });
                return;
            }

            // The placeholder option built in `BuildChucVuOptions` carries `Guid.Empty`, so
            // leaving the position unselected is caught here.
            if (currentnhanvien.ChucVuId == Guid.Empty)
            {
                string tb = isEdit ? "Sửa" : "Thêm";
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    icon = "warning",
                    title = $"{tb} thất bại!",
                    text = "Vui lòng chọn chức vụ cho nhân viên.",
                    confirmButtonText = "OK"
                });
                return;
            }

            if (isEdit)
            {
                if (nv != null)
                {
                    // A duplicate means another employee with the same phone; comparing `Id` keeps
                    // the record from matching itself.
                    if (!string.IsNullOrWhiteSpace(currentnhanvien.Sdt) && listNV.Any(x => x.Sdt == currentnhanvien.Sdt && x.Id != currentnhanvien.Id))
                    {
                        await JS.InvokeVoidAsync("Swal.fire", new
                        {
                            icon = "warning",
                            title = "Trùng số điện thoại!",
                            text = "Số điện thoại đã tồn tại ở nhân viên khác.",
                            confirmButtonText = "OK"
                        });
                        return;
                    }

                    // Built with the linked `NguoiDungId` so that the PUT updates the user row
                    // already attached to this employee.
                    var nguoidung = new NguoiDung()
                    {
                        Id = currentnhanvien.NguoiDungId,
                        Ho = currentnhanvien.Ho,
                        Ten = currentnhanvien.Ten,
                        Sdt = currentnhanvien.Sdt,
                        Gmail = currentnhanvien.Gmail,
                        NgaySinh = currentnhanvien.NgaySinh,
                    };

                    var result = await apiService.PutAsync<NguoiDung>("NguoiDung", _mapper.Map<NguoiDung>(nguoidung));
                    // Both PUTs run even if the first one returns false, and success is reported
                    // only when both return true.
                    bool nd = await apiService.PutAsync<NhanVien>("NhanVien", _mapper.Map<NhanVien>(currentnhanvien));

                    if (result && nd)
                    {
                        Console.WriteLine(currentnhanvien.NgaySinh);
                        await JS.InvokeVoidAsync("Swal.fire", new { icon = "success", title = "Thành công", text = "Sửa nhân viên thành công." });
                    }
                    else
                        await JS.InvokeVoidAsync("Swal.fire", new { icon = "warning", title = "Lỗi!", text = "Có lỗi khi lưu nhân viên." });
                }
                else
                {
                    // Reached when edit mode has no source record; the modal is closed without
                    // saving.
                    await JS.InvokeVoidAsync("Swal.fire", new { icon = "warning", title = "Lỗi hệ thống!", text = "Nhân viên không tồn tại", confirmButtonText = "OK" });
                    CloseModel();
                    return;
                }
            }
            else
            {
                // When adding there is no own `Id` to exclude, so any existing employee with the
                // same phone counts as a duplicate.
                if (!string.IsNullOrWhiteSpace(currentnhanvien.Sdt) && listNV.Any(x => x.Sdt == currentnhanvien.Sdt))
                {
                    await JS.InvokeVoidAsync("Swal.fire", new
                    {
                        icon = "warning",
                        title = "Trùng số điện thoại!",
                        text = "Số điện thoại đã tồn tại trong hệ thống.",
                        confirmButtonText = "OK"
                    });
                    return;
                }

                var ndungtao = new NguoiDung()
                {
                    Ho = currentnhanvien.Ho,
                    Ten = currentnhanvien.Ten,
                    Sdt = currentnhanvien.Sdt,
                    Gmail = currentnhanvien.Gmail,
                    NgaySinh = currentnhanvien.NgaySinh,
                };

                // The user is created first and its returned `Id` is copied into `NguoiDungId`, so
                // the employee row points at it. If the user POST returns null, the employee is
                // never posted and the error message is shown.
                var result = await apiService.PostAsync<NguoiDung, NguoiDung>("NguoiDung", _mapper.Map<NguoiDung>(ndungtao));
                NhanVien add = null;
                if (result != null)
                {
                    currentnhanvien.NguoiDungId = result.Id;
                    add = await apiService.PostAsync<NhanVien, NhanVien>("NhanVien", _mapper.Map<NhanVien>(currentnhanvien));
                }

                if (result != null && add != null)
                    await JS.InvokeVoidAsync("Swal.fire", new { icon = "success", title = "Thành công", text = "Thêm nhân viên thành công." });
                else
                    await JS.InvokeVoidAsync("Swal.fire", new { icon = "warning", title = "Lỗi!", text = "Có lỗi khi lưu nhân viên." });
            }
            // Reached after either the success or the error alert, so the form is reset and the
            // parent notified in both cases.
            CloseModel();
        }

        /// <summary>
        /// Runs each time parameters are set. In edit mode it builds a new DTO field by field from
        /// `nv`, so typing in the form never changes `nv` itself. In add mode the existing working
        /// copy is kept.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (isEdit)
            {
                currentnhanvien = new NhanVienDTO()
                {
                    Id = nv.Id,
                    Ho = nv.Ho,
                    Ten = nv.Ten,
                    Gmail = nv.Gmail,
                    Sdt = nv.Sdt,
                    TrangThai = nv.TrangThai,
                    NgaySinh = nv.NgaySinh,
                    NguoiDungId = nv.NguoiDungId,
                    ChucVuId = nv.ChucVuId
                };
            }
        }
    }
}
