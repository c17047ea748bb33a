/*
 * Page component for the /mon-an/{MonAnId} route. It loads one MonAnDTO and its ChiTietMonAnDTO
 * rows from the API, lets the user edit the MonAn fields in place, and lets them add, edit or
 * toggle detail rows along with their images. LoadData is the central refresh: it fetches the
 * MonAn, snapshots it into originalMonAn for CancelEdit, reloads the detail list and then fills
 * the lookup lists through LoadDropdownData. The detail modal is driven by showDetailModal,
 * isEditingDetail, editingChiTiet and tempChiTietList, which ShowAddDetailModal, EditChiTiet and
 * CloseDetailModal always set together. AnhXoa records deletion failures in loiXoaAnh and
 * OnChiTietEdited reads that flag later, so deletions must finish before the edit is submitted for
 * their outcome to be reported.
 */
using AutoMapper;
using API.Models.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Admin.Service.IService;
using Admin.Components.Layout;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components;

namespace Admin.Components.Pages.QuanLySanPham
{
    [Layout(typeof(MainLayout))]
    [Route("/mon-an/{MonAnId}")]
    public partial class DanhSachChiTietMonAn : ComponentBase
    {
        /// <summary>
        /// Converts the DTOs into API.Models entities before they are sent with PUT or POST.
        /// </summary>
        [Inject] private IMapper _mapper { get; set; }
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private IChiTietMonAnService ChiTietMonAnService { get; set; }
        [Inject] private IMonAnService monAnService { get; set; }
        [Inject] private IApiService apiService { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        /// <summary>
        /// Route parameter inserted as-is into the "MonAn/{MonAnId}" URL and passed to GetChiTiet;
        /// it defaults to an empty string until routing sets it.
        /// </summary>
        [Parameter] public string MonAnId { get; set; } = "";
        private MonAnDTO monAn;
        /// <summary>
        /// Holds only Id, Ten, Mota and TrangThai, in a separate object so that edits bound to
        /// monAn leave it untouched; CancelEdit restores from it.
        /// </summary>
        private MonAnDTO originalMonAn;
        private bool isEditMode;
        private bool showDetailModal;
        private bool isEditingDetail;
        private bool showMessage;
        private bool isSuccess;
        private bool loiXoaAnh; // AnhXoa gặp lỗi, OnChiTietEdited báo trong thông báo cập nhật
        private List<ChiTietMonAnDTO> danhSachChiTiet = new List<ChiTietMonAnDTO>();
        /// <summary>
        /// List handed to the detail modal: it is empty when adding and holds one element when
        /// editing.
        /// </summary>
        private List<ChiTietMonAnDTO> tempChiTietList = new List<ChiTietMonAnDTO>();
        private ChiTietMonAnDTO editingChiTiet = new ChiTietMonAnDTO();
        private List<API.Models.LoaiVi> loaiViList = new List<API.Models.LoaiVi>();
        private List<API.Models.KichCo> kichCoList = new List<API.Models.KichCo>();
        private List<API.Models.NhaCungCap> nhaCungCapList = new List<API.Models.NhaCungCap>();
        private List<API.Models.NguyenLieu> nguyenLieuList = new List<API.Models.NguyenLieu>();
        private string messageContent = "";

        private List<API.Models.TheLoai> theLoaisList = new List<API.Models.TheLoai>();

        private List<API.Models.ThuongHieu> thuongHieusList = new List<API.Models.ThuongHieu>();


        protected override async Task OnInitializedAsync()
        {
            await LoadData();
        }

        private async Task LoadData()
        {
            // Any exception in the chain, including one from the six lookup requests, ends here.
            // Fields assigned before the failure keep their new values and later ones keep their
            // previous values.
            try
            {
                // Lấy thông tin món ăn bằng phương thức GetAsync mới
                monAn = await apiService.GetAsync<MonAnDTO>($"MonAn/{MonAnId}");
                if (monAn != null)
                {
                    originalMonAn = new MonAnDTO
                    {
                        Id = monAn.Id,
                        Ten = monAn.Ten,
                        Mota = monAn.Mota,
                        TrangThai = monAn.TrangThai
                    };
                }

                // Lấy danh sách chi tiết
                var chiTietList = await ChiTietMonAnService.GetChiTiet(MonAnId);
                // A null result from the service becomes an empty list, so the markup can always
                // iterate it.
                danhSachChiTiet = chiTietList?.ToList() ?? new List<ChiTietMonAnDTO>();

                // Lấy dữ liệu cho các dropdown
                await LoadDropdownData();
            }
            catch (Exception ex)
            {
                ShowMessage("Lỗi khi tải dữ liệu: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Six sequential requests, and each null result is replaced with an empty list. Exceptions
        /// are not caught here; they reach the caller's catch block (LoadData or OnChiTietAdded).
        /// </summary>
        private async Task LoadDropdownData()
        {
            var loaiVi = await apiService.GetAsync<List<API.Models.LoaiVi>>("LoaiVi");
            loaiViList = loaiVi ?? new List<API.Models.LoaiVi>();

            var kichCo = await apiService.GetAsync<List<API.Models.KichCo>>("KichCo");
            kichCoList = kichCo ?? new List<API.Models.KichCo>();

            var nhacungcap = await apiService.GetAsync<List<API.Models.NhaCungCap>>("NhaCungCap");
            nhaCungCapList = nhacungcap ?? new List<API.Models.NhaCungCap>();

            var nguyenLieu = await apiService.GetAsync<List<API.Models.NguyenLieu>>("NguyenLieu");
            nguyenLieuList = nguyenLieu ?? new List<API.Models.NguyenLieu>();
            var theLoai = await apiService.GetAsync<List<API.Models.TheLoai>>("TheLoai");
            theLoaisList = theLoai ?? new List<API.Models.TheLoai>();
            var thuongHieu = await apiService.GetAsync<List<API.Models.ThuongHieu>>("ThuongHieu");
            thuongHieusList = thuongHieu ?? new List<API.Models.ThuongHieu>();
        }

        /// <summary>
        /// One button serves both purposes: it enters edit mode and, while in edit mode, saves. If
        /// the save fails, edit mode stays on so the user can retry or cancel.
        /// </summary>
        private async Task ToggleEditMode()
        {
            if (isEditMode)
            {
                await SaveMonAn();
            }
            else
            {
                isEditMode = true;
            }
        }

        private void GoBack()
        {
            Navigation.NavigateTo("/quanlysanpham", false);
        }

        private async Task SaveMonAn()
        {
            try
            {
                // With no loaded MonAn, nothing is sent and no message is shown.
                if (monAn != null)
                {
                    var success = await apiService.PutAsync("MonAn", monAn);
                    if (success)
                    {
                        isEditMode = false;
                        // The snapshot is refreshed here so that a later CancelEdit reverts to the
                        // values just saved, not to those first loaded.
                        originalMonAn = new MonAnDTO
                        {
                            Id = monAn.Id,
                            Ten = monAn.Ten,
                            Mota = monAn.Mota,
                            TrangThai = monAn.TrangThai
                        };
                        ShowMessage("Cập nhật món ăn thành công!", true);
                    }
                    else
                    {
                        ShowMessage("Lỗi khi cập nhật món ăn!", false);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessage("Lỗi: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Restores Ten, Mota and TrangThai from the snapshot; Id is left unchanged. Leaving edit
        /// mode does not call the API.
        /// </summary>
        private void CancelEdit()
        {
            if (originalMonAn != null && monAn != null)
            {
                monAn.Ten = originalMonAn.Ten;
                monAn.Mota = originalMonAn.Mota;
                monAn.TrangThai = originalMonAn.TrangThai;
            }
            isEditMode = false;
        }

        /// <summary>
        /// A null editingChiTiet together with an empty temp list marks the modal as being in add
        /// mode.
        /// </summary>
        private void ShowAddDetailModal()
        {
            isEditingDetail = false;
            editingChiTiet = null;
            tempChiTietList = new List<ChiTietMonAnDTO>();
            showDetailModal = true;
        }

        private void EditChiTiet(ChiTietMonAnDTO chiTiet)
        {
            isEditingDetail = true;
            editingChiTiet = chiTiet;
            // The temp list holds the same instance that was passed in, not a copy.
            tempChiTietList = new List<ChiTietMonAnDTO> { chiTiet };
            showDetailModal = true;
        }

        private void CloseDetailModal()
        {
            showDetailModal = false;
            isEditingDetail = false;
            editingChiTiet = null;
            tempChiTietList = new List<ChiTietMonAnDTO>();
        }

        /// <summary>
        /// Asks through the browser's confirm dialog, and cancelling changes nothing. The flag is
        /// flipped locally before the PUT and flipped back when the PUT returns false or throws.
        /// For example, a row that is true is sent as false, and if the request fails it shows true
        /// again, matching what is stored.
        /// </summary>
        private async Task DoiTrangThai(ChiTietMonAnDTO chiTiet)
        {
            var confirmed = await JSRuntime.InvokeAsync<bool>("confirm", "Bạn có chắc muốn đổi trạng thái không?");
            if (confirmed)
            {
                try
                {
                    chiTiet.TrangThai = !chiTiet.TrangThai; // Đảo trạng thái
                    var success = await apiService.PutAsync("ChiTietMonAn", _mapper.Map<API.Models.ChiTietMonAn>(chiTiet));
                    if (success)
                    {
                        // Replaces danhSachChiTiet with server data, so the list shows what was
                        // actually saved.
                        await LoadData();
                        ShowMessage("Đổi trạng thái thành công!", true);
                    }
                    else
                    {
                        chiTiet.TrangThai = !chiTiet.TrangThai; // giữ trạng thái đã lưu
                        ShowMessage("Lỗi khi đổi trạng thái!", false);
                    }
                }
                catch (Exception ex)
                {
                    chiTiet.TrangThai = !chiTiet.TrangThai;
                    ShowMessage("Lỗi: " + ex.Message, false);
                }
            }
        }
        /// <summary>
        /// Handles the modal's submit in add mode. A row that matches an existing one on all four
        /// of LoaiViId, NguyenLieuId, NhaCungCapId and KichCoId is not created again; it takes the
        /// existing row's Id and is sent as an update.
        /// </summary>
        private async Task OnChiTietAdded(ChiTietMonAnDTO chiTiet)
        {
            try
            {
                // Kiểm tra xem có chiết xuất trùng không
                var existingDetail = danhSachChiTiet.Find(x =>
                    x.LoaiViId == chiTiet.LoaiViId &&
                    x.NguyenLieuId == chiTiet.NguyenLieuId &&
                    x.NhaCungCapId == chiTiet.NhaCungCapId &&
                    x.KichCoId == chiTiet.KichCoId);

                if (existingDetail != null)
                {
                    chiTiet.Id = existingDetail.Id; // Cập nhật ID để chỉnh sửa thay vì thêm mới
                    var update = await apiService.PutAsync("ChiTietMonAn", _mapper.Map<API.Models.ChiTietMonAn>(chiTiet));
                    if (update)
                    {
                        var loiAnh = false;
                        if (chiTiet.DanhSachAnh != null)
                        {
                            // Each image is linked to the detail's Id and posted on its own. A
                            // failed image does not stop the remaining ones; it only turns the
                            // final message into a partial-success warning.
                            foreach (var anh in chiTiet.DanhSachAnh)
                            {
                                anh.ChiTietMonAnId = chiTiet.Id;
                                try
                                {
                                    var result = await apiService.PostAsync<API.Models.Anh, API.Models.Anh>(
                                        "Anh", _mapper.Map<API.Models.Anh>(anh));
                                    // Using |= keeps the flag true once any image has failed, even
                                    // if later images succeed.
                                    loiAnh |= result == null;
                                }
                                catch (Exception ex)
                                {
                                    loiAnh = true;
                                }
                            }
                        }
                        await LoadData();
                        ShowMessage(loiAnh ? "Đã cập nhật chi tiết nhưng lỗi khi thêm ảnh!" : "Cập nhật chi tiết thành công!", !loiAnh);
                        CloseDetailModal();
                    }
                    else
                    {
                        ShowMessage("Lỗi khi cập nhật chi tiết!", false);
                    }
                }
                else
                {
                    // The created entity returned by the POST supplies the Id that the new images
                    // are linked to.
                    var result = await apiService.PostAsync<API.Models.ChiTietMonAn, API.Models.ChiTietMonAn>(
                        "ChiTietMonAn", _mapper.Map<API.Models.ChiTietMonAn>(chiTiet));
                    var loiAnh = false;
                    // If the POST returned null, no images are sent and the error branch below
                    // reports the failure.
                    if (result != null && chiTiet.DanhSachAnh != null)
                    {
                        foreach (var anh in chiTiet.DanhSachAnh)
                        {
                            try
                            {
                                anh.ChiTietMonAnId = result.Id;
                                var resultAnh = await apiService.PostAsync<API.Models.Anh, API.Models.Anh>(
                                  "Anh", _mapper.Map<API.Models.Anh>(anh));
                                if (resultAnh == null)
                                {
                                    loiAnh = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                throw;
                            }

                        }

                    }
                    if (result != null)
                    {
                        // Nếu thêm mới thành công, cập nhật danh sách dropdown
                        await LoadDropdownData();
                        ShowMessage(loiAnh ? "Đã thêm chi tiết nhưng lỗi khi thêm ảnh!" : "Thêm chi tiết thành công!", !loiAnh);
                        CloseDetailModal();
                        await LoadData();
                    }
                    else
                    {
                        ShowMessage("Lỗi khi thêm chi tiết!", false);
                    }

                }
            }
            catch (Exception ex)
            {
                ShowMessage("Lỗi: " + ex.Message, false);
            }

        }

        private async Task OnChiTietRemoved(ChiTietMonAnDTO chiTiet)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Handles the modal's submit in edit mode. The Id is taken from editingChiTiet, which
        /// EditChiTiet set, so the PUT targets the row that was opened. If the PUT fails, the
        /// method returns early: the modal stays open and no images are posted.
        /// </summary>
        private async Task OnChiTietEdited(ChiTietMonAnDTO chiTiet)
        {
            chiTiet.Id = editingChiTiet.Id;
            var update = await apiService.PutAsync("ChiTietMonAn", _mapper.Map<API.Models.ChiTietMonAn>(chiTiet));
            if (!update)
            {
                ShowMessage("Lỗi khi cập nhật chi tiết!", false);
                return;
            }
            // Starting from loiXoaAnh folds earlier image-deletion failures from AnhXoa into the
            // same warning.
            var loiAnh = loiXoaAnh;
            if (chiTiet.DanhSachAnh != null)
            {


                foreach (var anh  in chiTiet.DanhSachAnh)

                {
                   
                    try
                    {
                        anh.ChiTietMonAnId = chiTiet.Id;

                        var resultAnh = await apiService.PostAsync<API.Models.Anh, API.Models.Anh>(
                            "Anh", _mapper.Map<API.Models.Anh>(anh));
                        loiAnh |= resultAnh == null;
                    }
                    catch (Exception ex)
                    {
                        loiAnh = true;
                    }
                }
            }
            await LoadData();
            ShowMessage(loiAnh ? "Đã cập nhật chi tiết nhưng lỗi khi thêm hoặc xoá ảnh!" : "Cập nhật chi tiết thành công!", !loiAnh);
            CloseDetailModal();
        }
        /// <summary>
        /// Resets the flag first so that only this batch's result counts. Each image is deleted by
        /// Id, and a false result or an exception marks the batch as failed without stopping the
        /// remaining deletions.
        /// </summary>
        public async Task AnhXoa(List<AnhDTO> anh)
        {
            loiXoaAnh = false;
            foreach (var anhXoa in anh)
            {
                try
                {
                    var success = await apiService.DeleteAsync("Anh", anhXoa.Id);
                    loiXoaAnh |= !success;
                }
                catch (Exception ex)
                {
                    loiXoaAnh = true;
                }
            }
        }
        /// <summary>
        /// Calls a page-level JavaScript function, imageGallery.showLightbox, which must be defined
        /// in the page's scripts.
        /// </summary>
        private async Task ShowImageLightbox(string imageSrc)
        {
            await JSRuntime.InvokeVoidAsync("imageGallery.showLightbox", imageSrc);
        }

        /// <summary>
        /// Shows the banner at once through StateHasChanged, then hides it three seconds later on a
        /// background task that returns to the renderer through InvokeAsync.
        /// </summary>
        private void ShowMessage(string message, bool success)
        {
            messageContent = message;
            isSuccess = success;
            showMessage = true;
            StateHasChanged();

            Task.Run(async () =>
            {
                await Task.Delay(3000);
                await InvokeAsync(() =>
                {
                    // The text comparison keeps an older timer from hiding a newer message. For
                    // example, if message A is shown at 0 s and message B at 2 s, A's timer at 3 s
                    // sees B's text and leaves the banner visible, and B's timer hides it at 5 s.
                    if (messageContent == message) showMessage = false; // thông báo mới hơn có hẹn tắt riêng
                    StateHasChanged();
                });
            });
        }
    }
}
