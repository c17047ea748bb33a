/*
 * Creates a dish record from an admin form. On start it takes an id from monAnService and loads
 * the category and brand lists. On a valid submit it posts the dish, then each detail under the
 * dish id the server returns, then each detail's images under the detail id the server returns,
 * folding every failure into one flag. A modal adds a new category or brand and reloads the lists.
 * ResetForm swaps in a fresh model and reruns initialisation, so the id and lists are fetched
 * again.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using Admin.Service.IService;
using API.HeThong;
using API.Models;
using API.Models.DTO;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Admin.Components.Pages.QuanLySanPham
{
    [Layout(typeof(Layout.MainLayout))]
    [Route("/them-mon-an")]
    public partial class ThemMonAn : ComponentBase
    {
        [Inject]
        private IMapper _mapper { set; get; }
        [Inject]
        XulyId xulyId { get; set; }
        [Inject]
        private IUploadService UploadService { get; set; } = default!;
        [Inject] private IApiService apiService { set; get; }
        [Inject]
        private IMonAnService monAnService { get; set; } = default!;
        [Inject]
        private NavigationManager Navigation { get; set; } = default!;
        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        

        private MonAnFormModel model = new MonAnFormModel();
        private bool showSuccessMessage = false;
        private string successMessage = "";
        /// <summary>
        /// HandleValidSubmit does nothing unless this is true, and its failure paths set it back to
        /// false, so a further attempt needs it set to true again.
        /// </summary>
        private bool submitcheck;

        private int hanSuDung;

        private bool showModal = false;
        /// <summary>
        /// Selects what ConfirmAddNewItem creates; only "TheLoai" and "ThuongHieu" post anything,
        /// and any other value just closes the modal.
        /// </summary>
        private string modalType = "";
        private string newItemTen = "";
        private string newItemMota = "";

        private List<TheLoai> theLoaisList = new();
        private List<ThuongHieu> thuongHieusList = new();

        /// <summary>
        /// Holds the dish together with its details; the details are posted one by one only after
        /// the dish has been saved.
        /// </summary>
        public class MonAnFormModel
        {
            public MonAn MonAn { get; set; } = new MonAn();
            public List<ChiTietMonAnDTO> DanhSachChiTiet { get; set; } = new();
        }

        protected override async Task OnInitializedAsync()
        {
            // Runs again on every ResetForm; OnTenChanged later overwrites this id whenever the
            // name field is non-empty.
            model.MonAn.Id = await monAnService.GetIdMonAn();
            await LoadDropdownData();
        }

        /// <summary>
        /// Clears both inputs so text from an earlier entry does not carry into the new one.
        /// </summary>
        private void ShowModal(string type)
        {
            modalType = type;
            newItemTen = "";
            newItemMota = "";
            showModal = true;
        }

        private async Task HandleValidSubmit()
        {
            try
            {
                if (submitcheck == true)
                {
                    // The dish is posted first because every detail needs the Id the server
                    // returns for it.
                    var monAnResponse = await apiService.PostAsync<MonAn, MonAn>("MonAn", model.MonAn);

                    if (monAnResponse == null)
                    {
                        successMessage = "❌ Lỗi khi thêm món ăn.";
                        showSuccessMessage = true;
                        submitcheck = false;
                        return;
                    }
                    // Collects failures instead of stopping, so the remaining details and images
                    // are still posted after one of them fails.
                    var loiChiTiet = false;
                    foreach (var chiTiet in model.DanhSachChiTiet)
                    {
                        chiTiet.MonAnId = monAnResponse.Id;
                        var chiTietResponse = await apiService.PostAsync<ChiTietMonAn, ChiTietMonAn>("ChiTietMonAn", _mapper.Map<ChiTietMonAn>(chiTiet));
                        loiChiTiet |= chiTietResponse == null;

                        if (chiTiet.DanhSachAnh != null)
                        {
                            foreach (var anh in chiTiet.DanhSachAnh)
                            {
                                try
                                {
                                    // If the detail post returned null, reading its Id throws
                                    // here, and the catch counts that image as a failure.
                                    anh.ChiTietMonAnId = chiTietResponse.Id;
                                    var result = await apiService.PostAsync<Anh, Anh>("Anh", _mapper.Map<Anh>(anh));
                                    loiChiTiet |= result == null;
                                }
                                catch (Exception)
                                {
                                    loiChiTiet = true;
                                }
                            }
                        }
                    }
                    // By this point the dish itself is already saved, so this message reports only
                    // the detail or image failures.
                    if (loiChiTiet)
                    {
                        successMessage = "❌ Đã thêm món ăn nhưng lỗi khi thêm chi tiết hoặc ảnh.";
                        showSuccessMessage = true;
                        submitcheck = false;
                        return;
                    }

                    // The navigation is requested before the message is set and the form is reset,
                    // so those state changes apply to this component instance.
                    Navigation.NavigateTo("/quanlysanpham");
                    successMessage = "✅ Đã thêm món ăn và các chi tiết thành công.";
                    showSuccessMessage = true;

                    await ResetForm();
                }
                else { return; }


            }
            catch (Exception ex)
            {
                // Catches throws from the dish and detail posts; submitcheck keeps its value on
                // this path.
                successMessage = "❌ Lỗi: " + ex.Message;
                showSuccessMessage = true;
            }
        }


        private void CloseModal()
        {
            showModal = false;
            modalType = "";
        }

        private async Task LoadDropdownData()
        {
            var theLoaisResponse = await apiService.GetAsync<List<TheLoai>>("TheLoai");
            // A null response becomes an empty list, so the dropdown renders empty instead of
            // failing.
            theLoaisList = theLoaisResponse ?? new List<TheLoai>();

            var thuongHieusResponse = await apiService.GetAsync<List<ThuongHieu>>("ThuongHieu");
            thuongHieusList = thuongHieusResponse ?? new List<ThuongHieu>();

            // Needed because the modal handler also calls this, and the refreshed lists have to
            // render.
            StateHasChanged();
        }

        private async Task ConfirmAddNewItem()
        {
            // A blank name is rejected with a message that names modalType, and the modal stays
            // open.
            if (string.IsNullOrWhiteSpace(newItemTen))
            {
                successMessage = "❌ Lỗi khi thêm " + modalType;
                showSuccessMessage = true;

                return;
            }
            // The new id is made on the client and sent with the record.
            var newId = Guid.NewGuid();
            switch (modalType)
            {
                case "TheLoai":
                    var newTheLoai = new TheLoai
                    {
                        Id = newId,
                        Ten = newItemTen,
                        Mota = newItemMota
                    };
                    // The response is not checked; the reload that follows shows whether the new
                    // entry is there.
                    await apiService.PostAsync<TheLoai, TheLoai>("TheLoai", newTheLoai);
                    await LoadDropdownData();
                    break;

                case "ThuongHieu":
                    var newThuongHieu = new ThuongHieu
                    {
                        Id = newId,
                        Ten = newItemTen,
                        Mota = newItemMota
                    };
                    await apiService.PostAsync<ThuongHieu, ThuongHieu>("ThuongHieu", newThuongHieu);
                    await LoadDropdownData();
                    break;
            }

            CloseModal();
        }

        private async Task ResetForm()
        {
            // Discards every detail that was entered along with the dish.
            model = new MonAnFormModel();
            // Fetches a fresh id and reloads the dropdown lists for the next dish.
            await OnInitializedAsync();
            StateHasChanged();
        }

        /// <summary>
        /// Derives the id from the name. For example, "Phở Đặc Biệt" becomes "phở đặc biệt" after
        /// lowercasing, FormD splits off the tone and vowel marks, the spaces are removed, and "đ",
        /// which has no decomposition, is replaced by "d". The regex then strips the combining
        /// marks, leaving "phodacbiet". An empty value leaves the id unchanged.
        /// </summary>
        private void OnTenChanged(ChangeEventArgs e)
        {
            var currentValue = e.Value?.ToString() ?? "";
            if (!string.IsNullOrEmpty(currentValue))
            {
                // Loại bỏ dấu tiếng Việt và chuyển thành không dấu
                var normalized = currentValue.ToLower().Normalize(System.Text.NormalizationForm.FormD)
                    .Replace(" ", "")
                    .Replace("đ", "d")
                    .Replace("ă", "a")
                    .Replace("â", "a")
                    .Replace("ê", "e")
                    .Replace("ô", "o")
                    .Replace("ơ", "o")
                    .Replace("ư", "u");

                // Loại bỏ tất cả ký tự không phải chữ cái và số
                model.MonAn.Id = Regex.Replace(normalized, @"[^a-z0-9]", "");
            }
        }

        // Xử lý khi chi tiết được thêm
        private async Task OnChiTietAdded(ChiTietMonAnDTO chiTiet)
        {
            // Only writes to the console and changes no component state.
            Console.WriteLine($"Đã thêm chi tiết: {chiTiet.Id}");
        }

        // Xử lý khi chi tiết bị xóa
        private async Task OnChiTietRemoved(ChiTietMonAnDTO chiTiet)
        {
            Console.WriteLine($"Đã xóa chi tiết: {chiTiet.Id}");
        }

        // Xử lý khi chi tiết bị thay đổi
        private async Task OnChiTietEdited(ChiTietMonAnDTO chiTiet)
        {
            Console.WriteLine($"Đã sửa chi tiết: {chiTiet.Id}");
        }

        private void GoBack()
        {
            // Passing false navigates without forcing a full page reload.
            Navigation.NavigateTo("/quanlysanpham", false);
        }
    }
}
