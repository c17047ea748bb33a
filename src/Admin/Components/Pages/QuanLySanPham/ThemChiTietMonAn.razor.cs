/*
 * Blazor form component, with a hand-built render tree, for composing the detail rows of one dish.
 * Each row is a combination of four optional lookup ids plus a quantity, a price, a shelf-life day
 * count, images and an optional description and status. OnInitializedAsync fills the four lookup
 * lists through the API service. OnParametersSetAsync copies any row passed in for editing into
 * the working object chiTietMoi, which every input binds to. ThemChiTiet validates that object,
 * merges it into or appends it to the list shared with the parent, raises the add or edit callback
 * and resets the form. Side paths handle image upload and removal through the upload service, and
 * a modal that posts a new lookup item and then reloads all four lists.
 */
using API.Models;
using API.Models.DTO;
using Admin.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Linq.Expressions;

namespace Admin.Components.Pages.QuanLySanPham
{
    public class ThemChiTietMonAn : ComponentBase
    {
        /// <summary>
        /// Working object that every form input binds to. OnParametersSetAsync and ResetChiTietMoi
        /// replace it with a new instance rather than clearing it, so a row that ThemChiTiet has
        /// already added to DanhSachChiTiet is no longer touched by later typing.
        /// </summary>
        private ChiTietMonAnDTO chiTietMoi = new ChiTietMonAnDTO
        {
            DanhSachAnh = new List<AnhDTO>(),
            
            TrangThai = true
        };

        // Modal variables
        private bool showModal = false;
        /// <summary>
        /// Names which lookup the modal creates: "LoaiVi", "KichCo", "NhaCungCap" or "DongGoi", as
        /// passed from RenderSelect. It picks the branch in ConfirmAddNewItem and is printed in the
        /// modal heading.
        /// </summary>
        private string modalType = "";
        /// <summary>
        /// Name and description typed in the modal. ShowModal blanks both each time the modal
        /// opens.
        /// </summary>
        private string newItemTen = "";
        private string newItemMota = "";
        /// <summary>
        /// Set only by the empty-name branch of ConfirmAddNewItem, and shown inside the modal while
        /// it is open.
        /// </summary>
        private bool showSuccessMessage = false;
        private string successMessage = "";

        // Dropdown data
        private List<LoaiVi> loaiViList = new List<LoaiVi>();
        /// <summary>
        /// Like loaiViList, these lookup lists are replaced as whole lists by LoadDropdownData and
        /// are never null. They feed both the select options and the names shown in the table,
        /// where an id missing from its list renders as an empty cell.
        /// </summary>
        private List<KichCo> kichCoList = new List<KichCo>();
        private List<NhaCungCap> nhaCungCapList = new List<NhaCungCap>();
        private List<NguyenLieu> nguyenLieuList = new List<NguyenLieu>();

        /// <summary>
        /// List shared with the parent by reference. It is changed in place by Add, Remove,
        /// quantity merging and inline table edits, so the parent sees changes through the same
        /// instance.
        /// </summary>
        [Parameter]
        public List<ChiTietMonAnDTO> DanhSachChiTiet { get; set; } = new List<ChiTietMonAnDTO>();

        /// <summary>
        /// Must be non-empty before ThemChiTiet accepts a row, and is copied onto each row it
        /// handles.
        /// </summary>
        [Parameter]
        public string MonAnId { get; set; } = "";

        /// <summary>
        /// Also acts as the mode switch in ThemChiTiet. Exactly "Thêm" or "+ Tạm thêm" takes the
        /// add path; any other text takes the edit path.
        /// </summary>
        [Parameter]
        public string ButtonText { get; set; } = "+ Tạm thêm";

        [Parameter]
        public bool ShowDescription { get; set; } = false;

        [Parameter]
        public bool ShowStatus { get; set; } = false;

        [Parameter]
        public bool ShowFileUpload { get; set; } = true;

        [Parameter]
        public bool ShowCancelButton { get; set; } = true;

        /// <summary>
        /// When true, the table renders quantity, price and day count as live inputs and shows the
        /// Sửa button; otherwise those cells are plain text.
        /// </summary>
        [Parameter]
        public bool AllowEditInTable { get; set; } = true;

        /// <summary>
        /// Raised by ThemChiTiet on the add path with the form object.
        /// </summary>
        [Parameter]
        public EventCallback<ChiTietMonAnDTO> OnThemChiTiet { get; set; }

        /// <summary>
        /// Raised by ThemChiTiet on the edit path, and by the table's Sửa button with the row
        /// itself.
        /// </summary>
        [Parameter]
        public EventCallback<ChiTietMonAnDTO> OnSuaChiTiet { get; set; }

        /// <summary>
        /// Raised after XoaChiTiet has already removed the row from DanhSachChiTiet.
        /// </summary>
        [Parameter]
        public EventCallback<ChiTietMonAnDTO> OnXoaChiTiet { get; set; }

        [Parameter]
        public EventCallback OnHuyChiTiet { get; set; }

        /// <summary>
        /// When non-null, the form is in edit mode. OnParametersSetAsync copies this row into
        /// chiTietMoi, and XoaAnh defers image deletion instead of calling the server.
        /// </summary>
        [Parameter]
        public ChiTietMonAnDTO ChiTietMonAnSua { get; set; }
        [Parameter]
        public EventCallback<List<ChiTietMonAnDTO>> DanhSachChiTietChanged { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private IUploadService UploadService { get; set; }
        [Inject]
        private IApiService apiService { get; set; }
        /// <summary>
        /// Receives listAnh, the images removed during an edit, just before OnSuaChiTiet is raised.
        /// </summary>
        [Parameter]
        public EventCallback<List<AnhDTO>> AnhXoa { get; set; }

        /// <summary>
        /// listAnh collects images removed while editing; listAnhThem collects images uploaded
        /// since the last reset. ResetChiTietMoi empties both.
        /// </summary>
        List<AnhDTO> listAnh = new List<AnhDTO>();
        List<AnhDTO> listAnhThem = new List<AnhDTO>();
        /// <summary>
        /// Runs once per component instance, so the lookup lists load a single time unless
        /// RefreshDropdownData or ConfirmAddNewItem reloads them.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Load dropdown data
           await LoadDropdownData();
        }
        /// <summary>
        /// Issues the four GET requests one after another and awaits each. A null response becomes
        /// an empty list, so rendering and the name lookups in the table never see null.
        /// </summary>
        private async Task LoadDropdownData()
        {
            var loaiViResponse = await apiService.GetAsync<List<LoaiVi>>("LoaiVi");
            loaiViList = loaiViResponse ?? new List<LoaiVi>();
            // KichCo
            var kichCoResponse = await apiService.GetAsync<List<KichCo>>("KichCo");
            kichCoList = kichCoResponse ?? new List<KichCo>();

            // NhaCungCap
            var nhaCungCapResponse = await apiService.GetAsync<List<NhaCungCap>>("NhaCungCap");
            nhaCungCapList = nhaCungCapResponse ?? new List<NhaCungCap>();

            // NguyenLieu
            var nguyenLieuResponse = await apiService.GetAsync<List<NguyenLieu>>("NguyenLieu");
            nguyenLieuList = nguyenLieuResponse ?? new List<NguyenLieu>();


            // Re-renders so the selects and table name cells pick up the new lists.
            StateHasChanged();

        }

        /// <summary>
        /// Runs on first render and whenever the parent re-renders this component with parameters.
        /// While ChiTietMonAnSua stays set, each such pass rebuilds chiTietMoi from it, which
        /// restores the form to the parent's values.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // With no row to edit, chiTietMoi is left as it is, so a partly filled add form
            // survives parent re-renders.
            if (ChiTietMonAnSua != null)
            {
                // Copies field by field into a new DTO. DanhSachAnh is copied with ToList, so
                // removing an image from the form does not remove it from the parent's row list,
                // although the AnhDTO objects themselves are shared.
                chiTietMoi = new ChiTietMonAnDTO
                {
                    Id= ChiTietMonAnSua.Id,
                    MonAnId = ChiTietMonAnSua.MonAnId,
                    LoaiViId = ChiTietMonAnSua.LoaiViId,
                    KichCoId = ChiTietMonAnSua.KichCoId,
                    NhaCungCapId = ChiTietMonAnSua.NhaCungCapId,
                    NguyenLieuId = ChiTietMonAnSua.NguyenLieuId,
                    Soluong = ChiTietMonAnSua.Soluong,
                    Gia = ChiTietMonAnSua.Gia,
                    TrangThai = ChiTietMonAnSua.TrangThai,
                    Mota = ChiTietMonAnSua.Mota,
                    DanhSachAnh = ChiTietMonAnSua.DanhSachAnh?.ToList() ?? new List<AnhDTO>(),
                    SoNgayHSD=ChiTietMonAnSua.SoNgayHSD
                };
            }
        }

        /// <summary>
        /// Order: check MonAnId, require at least one attribute, stamp MonAnId, then merge with a
        /// matching row or append. After that it notifies the parent on the add or edit path and
        /// finally resets the form. Each alert returns early and leaves the form untouched.
        /// </summary>
        private async Task ThemChiTiet()
        {
            // Validation
            if (string.IsNullOrEmpty(MonAnId))
            {
                // An empty MonAnId means the parent has no dish yet, so nothing is added or
                // raised.
                await JSRuntime.InvokeVoidAsync("alert", "Vui lòng nhập thông tin món ăn trước");
                return;
            }

            // VALIDATE: Yêu cầu chọn ít nhất một thuộc tính
            if (!chiTietMoi.LoaiViId.HasValue &&
                !chiTietMoi.KichCoId.HasValue &&
                !chiTietMoi.NhaCungCapId.HasValue &&
                !chiTietMoi.NguyenLieuId.HasValue)
            {
                // Reached only when all four ids are null. Quantity, price and day count are not
                // range-checked here.
                await JSRuntime.InvokeVoidAsync("alert", "Vui lòng thêm thuộc tính");
                return;
            }

            // Check duplicate combination
            chiTietMoi.MonAnId = MonAnId;

            // Check if combination already exists (on another row than the one being edited)
            var existingDetail = DanhSachChiTiet.FirstOrDefault(x =>
                x.Id != chiTietMoi.Id &&
                x.LoaiViId == chiTietMoi.LoaiViId &&
                x.KichCoId == chiTietMoi.KichCoId &&
                x.NhaCungCapId == chiTietMoi.NhaCungCapId &&
                x.NguyenLieuId == chiTietMoi.NguyenLieuId);

            // A match needs all four nullable ids equal, with null equal to null, on a row whose
            // Id differs from the form's. Example: row A has LoaiVi X, other ids null, Soluong 5;
            // a new entry with the same ids and Soluong 3 makes A.Soluong 8 and appends the new
            // images. A keeps its own price, and the form object is not added.
            if (existingDetail != null)
            {
                // Update quantity and add image if exists
                existingDetail.Soluong += chiTietMoi.Soluong;
                // existingDetail.DanhSachAnh is used without a null check, so rows in the list are
                // expected to carry a list.
                if (chiTietMoi.DanhSachAnh != null)
                {
                    existingDetail.DanhSachAnh.AddRange(chiTietMoi.DanhSachAnh);
                }
            }
            else if (DanhSachChiTiet.All(x => x.Id != chiTietMoi.Id))
            {
                // Reached when no row matches and no row shares the form's Id, as with a freshly
                // reset form. A new Guid is assigned, then the form object itself is appended.
                // When editing a row already in the list, nothing is added or replaced here; the
                // changes reach the parent only through OnSuaChiTiet.
                chiTietMoi.Id = Guid.NewGuid();
                DanhSachChiTiet.Add(chiTietMoi);
            }

            // Notify parent

            if (ButtonText == "Thêm" || ButtonText == "+ Tạm thêm")
            {
                // On the add path the form object is passed whether it was appended or merged into
                // an existing row.
                await OnThemChiTiet.InvokeAsync(chiTietMoi);
            }
            else
            {             
                // chiTietSua is the same reference as chiTietMoi. Replacing its DanhSachAnh with
                // listAnhThem means OnSuaChiTiet receives only the images uploaded in this
                // session, while AnhXoa has already received the removed ones.
                var chiTietSua = chiTietMoi;
                await AnhXoa.InvokeAsync(listAnh);
                chiTietSua.DanhSachAnh = listAnhThem;
                await OnSuaChiTiet.InvokeAsync(chiTietSua);
            }


            // Reset for next input
            ResetChiTietMoi();
            // Re-renders the form, now bound to the fresh object from ResetChiTietMoi.
            StateHasChanged();
        }

        /// <summary>
        /// Does not load the row into the form. The form shows it only if the parent passes it back
        /// as ChiTietMonAnSua, which OnParametersSetAsync then copies.
        /// </summary>
        private async Task SuaChiTiet(ChiTietMonAnDTO chiTiet)
        {
            await OnSuaChiTiet.InvokeAsync(chiTiet);
        }

        /// <summary>
        /// Removes by reference from the shared list before the parent hears of it, so the parent's
        /// handler already sees the list without the row.
        /// </summary>
        private async Task XoaChiTiet(ChiTietMonAnDTO chiTiet)
        {
            DanhSachChiTiet.Remove(chiTiet);
            await OnXoaChiTiet.InvokeAsync(chiTiet);
        }

        /// <summary>
        /// Clears the form first and then notifies the parent. If the parent keeps ChiTietMonAnSua
        /// set, the next parameter pass fills the form again.
        /// </summary>
        private async Task HuyChiTiet()
        {
            // Reset when canceling
            ResetChiTietMoi();
            await OnHuyChiTiet.InvokeAsync();
        }

        /// <summary>
        /// New object with Id unset, TrangThai true and Soluong 0. Clearing listAnh and listAnhThem
        /// keeps deferred deletions and uploads from an abandoned edit from being reported on the
        /// next save.
        /// </summary>
        private void ResetChiTietMoi()
        {
            chiTietMoi = new ChiTietMonAnDTO
            {
                DanhSachAnh = new List<AnhDTO>(),
                TrangThai = true,
                Soluong = 0
            };
            listAnh = new List<AnhDTO>();
            listAnhThem = new List<AnhDTO>();
        }

        // XỬ LÝ CHỌN FILE ẢNH
        private async Task OnFileSelected(InputFileChangeEventArgs e)
        {
            // If more than 10 files are chosen, GetMultipleFiles throws instead of truncating the
            // selection.
            var files = e.GetMultipleFiles(10); // Tối đa 10 ảnh

            foreach (var file in files)
            {
                // Uploads run one at a time in selection order. A null result or empty Url skips
                // that file without any message.
                var result = await UploadService.UploadImageAsync(file);
                if (result != null && !string.IsNullOrEmpty(result.Url))
                {
                    var image = new AnhDTO
                    {
                        Id = Guid.NewGuid(),
                        Ten = result.FileName,
                        DuongDan = result.Url,
                    };
                    // The image goes into both the form and listAnhThem, so the edit path can
                    // report it as new. StateHasChanged after each file shows previews one by one
                    // while later uploads are still running.
                    chiTietMoi.DanhSachAnh.Add(image);
                    listAnhThem.Add(image);
                    // CẬP NHẬT UI
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Behaviour depends on edit mode. While editing, deletion is deferred until save;
        /// otherwise the file is deleted on the server at once, using the image's Ten as its key.
        /// </summary>
        private async Task XoaAnh(AnhDTO anh)
        {
            if (ChiTietMonAnSua != null)
            {
                // Only the form's copy of the list loses the image (see OnParametersSetAsync). The
                // stored file is untouched until AnhXoa is raised in ThemChiTiet.
                chiTietMoi.DanhSachAnh.Remove(anh);

                // Lưu listAnh để sau này cần api thì sửa có sẵn api xóa ảnh
                listAnh.Add(anh);
            }
            else
            {
                // GỌI API XÓA ẢNH TỪ SERVER
                var success = await UploadService.DeleteImageAsync(anh.Ten);
                // XÓA KHỎI UI
                // XÓA KHỎI LIST
                if (success)
                {
                    // The image leaves the preview only after the server reports success.
                    chiTietMoi.DanhSachAnh.Remove(anh);
                }
                else
                {
                    // On failure the image stays in the form and in the preview.
                    await JSRuntime.InvokeVoidAsync("alert", "Xóa ảnh thất bại");
                }

            }


        }

        /// <summary>
        /// Relies on a page-level JavaScript function imageGallery.showLightbox that takes the
        /// image URL.
        /// </summary>
        private async Task ShowImageLightbox(string imageSrc)
        {
            await JSRuntime.InvokeVoidAsync("imageGallery.showLightbox", imageSrc);
        }

        // MODAL METHODS
        private void ShowModal(string type)
        {
            // Blanks the previous input so each opening starts empty. showSuccessMessage is not
            // cleared here.
            modalType = type;
            newItemTen = "";
            newItemMota = "";
            showModal = true;

        }

        /// <summary>
        /// Only hides the modal; the typed text is discarded on the next ShowModal.
        /// </summary>
        private void CloseModal()
        {
            showModal = false;
            modalType = "";
        }

        /// <summary>
        /// The Id is generated on the client before posting. After a post, all four lookup lists
        /// are reloaded so the new entry appears in its select, but it is not selected in the form.
        /// </summary>
        private async Task ConfirmAddNewItem()
        {

            // A blank or whitespace name posts nothing, shows the message and keeps the modal
            // open.
            if (string.IsNullOrWhiteSpace(newItemTen))
            {
                successMessage = $"❌ Lỗi khi thêm {modalType}";
                showSuccessMessage = true;

                return;
            }

            var newId = Guid.NewGuid();

            // A modalType outside the four cases posts nothing, and the modal still closes.
            switch (modalType)
            {
                case "LoaiVi":
                    var loaiVi = new LoaiVi { Id = newId, Ten = newItemTen, Mota = newItemMota };
                    await apiService.PostAsync<LoaiVi, LoaiVi>("LoaiVi", loaiVi);
                    await LoadDropdownData();
                    break;

                case "KichCo":
                    var kichCo = new KichCo { Id = newId, Ten = newItemTen, Mota = newItemMota };
                    await apiService.PostAsync<KichCo, KichCo>("KichCo",kichCo);
                    await LoadDropdownData();
                    break;

                case "NhaCungCap":
                    var nhaCungCap = new NhaCungCap { Id = newId, Ten = newItemTen, Mota = newItemMota };
                    await apiService.PostAsync<NhaCungCap, NhaCungCap>("NhaCungCap", nhaCungCap);
                    await LoadDropdownData();
                    break;

                // "DongGoi" is the key passed by the ingredient select in BuildRenderTree; it
                // posts to the NguyenLieu endpoint.
                case "DongGoi":
                    var nguyenLieu = new NguyenLieu { Id = newId, Ten = newItemTen, Mota = newItemMota };
                    await apiService.PostAsync<NguyenLieu, NguyenLieu>("NguyenLieu", nguyenLieu);
                    await LoadDropdownData();
                    break;
            }


            CloseModal();
        }
        /// <summary>
        /// Public so a parent holding a reference to this component can clear it; it has the same
        /// effect as canceling, without the OnHuyChiTiet callback.
        /// </summary>
        public void ClearForm()
        {
            // Reset ChiTietMonAn
            ResetChiTietMoi();

            
            // Refresh UI
            StateHasChanged();
        }

        // Method để refresh dropdown data từ parent
        public async Task RefreshDropdownData()
        {
            // Public reload for a parent holding a component reference, for example after lookups
            // change elsewhere.
            await LoadDropdownData();
            StateHasChanged();
        }

        // GIAO DIỆN
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so the renderer's diff can match the same
            // position across renders. They must stay unique and constant within this method when
            // elements are added or moved.
            builder.AddMarkupContent(0, "<link href=\"/css/ThemChiTiet.css\" rel=\"stylesheet\">");

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "form-section");
            builder.AddMarkupContent(3, "<h3>➕ Chi tiết món ăn</h3>");

            // Form nhập chi tiết
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "form-inline");

            // Each helper call is wrapped in a region because RenderSelect and RenderNumber reuse
            // sequence numbers from 0. A region gives them their own numbering space, so they
            // cannot clash with the numbers here.
            builder.OpenRegion(6);
            // Each select gets the current id, a setter and a getter expression on chiTietMoi,
            // plus (Id, Ten) pairs taken from its lookup list at render time.
            RenderSelect(builder, "loaivi", "Loại Vị", "-- Loại Vị --", "LoaiVi",
                chiTietMoi.LoaiViId, v => chiTietMoi.LoaiViId = v, () => chiTietMoi.LoaiViId,
                loaiViList.Select(x => (x.Id, x.Ten)));
            builder.CloseRegion();

            builder.OpenRegion(7);
            RenderSelect(builder, "kichco", "Kích Cỡ", "-- Kích Cỡ --", "KichCo",
                chiTietMoi.KichCoId, v => chiTietMoi.KichCoId = v, () => chiTietMoi.KichCoId,
                kichCoList.Select(x => (x.Id, x.Ten)));
            builder.CloseRegion();

            builder.OpenRegion(8);
            RenderSelect(builder, "nhacungcap", "Nhà Cung Cấp", "-- Nhà cung cấp --", "NhaCungCap",
                chiTietMoi.NhaCungCapId, v => chiTietMoi.NhaCungCapId = v, () => chiTietMoi.NhaCungCapId,
                nhaCungCapList.Select(x => (x.Id, x.Ten)));
            builder.CloseRegion();

            builder.OpenRegion(9);
            RenderSelect(builder, "donggoi", "Nguyên Liệu", "-- Nguyên Liệu --", "DongGoi",
                chiTietMoi.NguyenLieuId, v => chiTietMoi.NguyenLieuId = v, () => chiTietMoi.NguyenLieuId,
                nguyenLieuList.Select(x => (x.Id, x.Ten)));
            builder.CloseRegion();

            builder.OpenElement(10, "div");
            builder.AddMarkupContent(11, "Số lượng<br>");
            builder.OpenRegion(12);
            // Quantity, price and shelf-life day inputs share RenderNumber, and its type argument
            // is inferred from each property's type.
            RenderNumber(builder, "Số lượng", chiTietMoi.Soluong, v => chiTietMoi.Soluong = v, () => chiTietMoi.Soluong);
            builder.CloseRegion();
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddMarkupContent(14, "Giá<br>");
            builder.OpenRegion(15);
            RenderNumber(builder, "Giá", chiTietMoi.Gia, v => chiTietMoi.Gia = v, () => chiTietMoi.Gia);
            builder.CloseRegion();
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddMarkupContent(17, "Số ngày sử dụng<br>");
            builder.OpenRegion(18);
            RenderNumber(builder, "Số ngày sử dụng", chiTietMoi.SoNgayHSD, v => chiTietMoi.SoNgayHSD = v, () => chiTietMoi.SoNgayHSD);
            builder.CloseRegion();
            builder.CloseElement();

            // The checkbox and the description field appear only when the parent enables them;
            // otherwise TrangThai keeps its reset value true and Mota is left unset.
            if (ShowStatus)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "form-group");
                builder.OpenElement(21, "label");
                builder.OpenComponent<InputCheckbox>(22);
                builder.AddComponentParameter(23, "Value", chiTietMoi.TrangThai);
                builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => chiTietMoi.TrangThai = v));
                builder.AddComponentParameter(25, "ValueExpression", (Expression<Func<bool>>)(() => chiTietMoi.TrangThai));
                builder.CloseComponent();
                builder.AddContent(26, " Trạng thái hoạt động");
                builder.CloseElement();
                builder.CloseElement();
            }

            if (ShowFileUpload)
            {
                // InputFile passes the extra "multiple" and "accept" parameters through as
                // attributes of the file input element.
                builder.OpenComponent<InputFile>(27);
                builder.AddComponentParameter(28, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelected));
                builder.AddComponentParameter(29, "multiple", true);
                builder.AddComponentParameter(30, "accept", "image/*");
                builder.CloseComponent();
            }

            if (ShowDescription)
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "form-group full-width");
                builder.AddMarkupContent(33, "<label>Mô tả chi tiết</label>");
                builder.OpenComponent<InputTextArea>(34);
                builder.AddComponentParameter(35, "rows", "2");
                builder.AddComponentParameter(36, "placeholder", "Nhập mô tả chi tiết");
                builder.AddComponentParameter(37, "Value", chiTietMoi.Mota);
                builder.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<string>(this, v => chiTietMoi.Mota = v));
                builder.AddComponentParameter(39, "ValueExpression", (Expression<Func<string>>)(() => chiTietMoi.Mota));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Closes the form-inline container opened before the selects.
            builder.CloseElement();

            // Xem trước ảnh đã chọn
            if (chiTietMoi.DanhSachAnh?.Any() == true)
            {
                // Shown only when the form object holds images, whether uploaded now or copied
                // from the edited row.
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "image-preview");
                builder.AddMarkupContent(42, "<h4>Ảnh đã chọn</h4>");
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "image-count-badge");
                builder.AddContent(45, chiTietMoi.DanhSachAnh.Count);
                builder.AddContent(46, " ảnh");
                builder.CloseElement();

                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "image-gallery");
                // Each iteration has its own image variable, so every click handler below targets
                // its own image.
                foreach (var image in chiTietMoi.DanhSachAnh)
                {
                    builder.OpenElement(49, "div");
                    builder.AddAttribute(50, "class", "image-item");
                    builder.AddAttribute(51, "data-title", image.Ten);

                    builder.OpenElement(52, "img");
                    builder.AddAttribute(53, "src", image.DuongDan);
                    builder.AddAttribute(54, "alt", image.Ten);
                    builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowImageLightbox(image.DuongDan)));
                    builder.CloseElement();

                    builder.OpenElement(56, "button");
                    builder.AddAttribute(57, "type", "button");
                    builder.AddAttribute(58, "class", "btn-delete-image");
                    builder.AddAttribute(59, "title", "Xóa ảnh: " + image.Ten);
                    // XoaAnh decides between deferred and immediate deletion based on
                    // ChiTietMonAnSua.
                    builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => XoaAnh(image)));
                    builder.AddContent(61, "×");
                    builder.CloseElement();

                    builder.OpenElement(62, "div");
                    builder.AddAttribute(63, "class", "image-info");
                    builder.AddContent(64, image.Ten);
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // Nút thêm / hủy
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "style", "text-align: center");
            builder.OpenElement(67, "button");
            builder.AddAttribute(68, "class", "btn btn-success");
            builder.AddAttribute(69, "type", "button");
            // ThemChiTiet performs both add and save-edit; ButtonText decides which path runs.
            builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ThemChiTiet));
            builder.AddContent(71, ButtonText);
            builder.CloseElement();
            if (ShowCancelButton)
            {
                builder.OpenElement(72, "button");
                builder.AddAttribute(73, "class", "btn btn-secondary");
                builder.AddAttribute(74, "type", "button");
                builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HuyChiTiet));
                builder.AddContent(76, "Hủy");
                builder.CloseElement();
            }
            builder.CloseElement();

            // Bảng chi tiết
            if (DanhSachChiTiet.Any())
            {
                // The table is rendered only when the shared list has at least one row.
                builder.OpenElement(77, "table");
                builder.AddAttribute(78, "class", "table");
                builder.OpenElement(79, "thead");
                builder.OpenElement(80, "tr");
                builder.AddMarkupContent(81, "<th>Loại Vị</th><th>Kích Cỡ</th><th>Nhà CC</th><th>Nguyên Liệu</th><th>Số lượng</th><th>Giá</th><th>Số ngày sử dụng</th>");
                if (ShowDescription)
                {
                    builder.AddMarkupContent(82, "<th>Mô tả</th>");
                }
                if (ShowStatus)
                {
                    builder.AddMarkupContent(83, "<th>Trạng thái</th>");
                }
                builder.AddMarkupContent(84, "<th>Ảnh</th><th>Thao tác</th>");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(85, "tbody");
                foreach (var ct in DanhSachChiTiet)
                {
                    builder.OpenElement(86, "tr");

                    builder.OpenElement(87, "td");
                    // Each name cell does a linear search of its lookup list. A null id or an id
                    // not in the list renders an empty cell.
                    builder.AddContent(88, loaiViList.FirstOrDefault(x => x.Id == ct.LoaiViId)?.Ten);
                    builder.CloseElement();

                    builder.OpenElement(89, "td");
                    builder.AddContent(90, kichCoList.FirstOrDefault(x => x.Id == ct.KichCoId)?.Ten);
                    builder.CloseElement();

                    builder.OpenElement(91, "td");
                    builder.AddContent(92, nhaCungCapList.FirstOrDefault(x => x.Id == ct.NhaCungCapId)?.Ten);
                    builder.CloseElement();

                    builder.OpenElement(93, "td");
                    builder.AddContent(94, nguyenLieuList.FirstOrDefault(x => x.Id == ct.NguyenLieuId)?.Ten);
                    builder.CloseElement();

                    builder.OpenElement(95, "td");
                    // Inline inputs bind straight to the row object in the shared list, so edits
                    // change the parent's data immediately without ThemChiTiet or any callback.
                    if (AllowEditInTable)
                    {
                        builder.OpenRegion(96);
                        RenderNumber(builder, "Số lượng", ct.Soluong, v => ct.Soluong = v, () => ct.Soluong);
                        builder.CloseRegion();
                    }
                    else
                    {
                        builder.AddContent(97, ct.Soluong);
                    }
                    builder.CloseElement();

                    builder.OpenElement(98, "td");
                    if (AllowEditInTable)
                    {
                        builder.OpenRegion(99);
                        RenderNumber(builder, "Giá", ct.Gia, v => ct.Gia = v, () => ct.Gia);
                        builder.CloseRegion();
                    }
                    else
                    {
                        builder.AddContent(100, ct.Gia);
                    }
                    builder.CloseElement();

                    builder.OpenElement(101, "td");
                    if (AllowEditInTable)
                    {
                        builder.OpenRegion(102);
                        RenderNumber(builder, "Số ngày sử dụng", ct.SoNgayHSD, v => ct.SoNgayHSD = v, () => ct.SoNgayHSD);
                        builder.CloseRegion();
                    }
                    else
                    {
                        builder.AddContent(103, ct.SoNgayHSD);
                    }
                    builder.CloseElement();

                    if (ShowDescription)
                    {
                        builder.OpenElement(104, "td");
                        builder.AddContent(105, ct.Mota);
                        builder.CloseElement();
                    }

                    if (ShowStatus)
                    {
                        builder.OpenElement(106, "td");
                        builder.OpenElement(107, "span");
                        builder.AddAttribute(108, "class", "badge " + (ct.TrangThai ? "badge-success" : "badge-secondary"));
                        builder.AddContent(109, ct.TrangThai ? "Hoạt động" : "Tạm dừng");
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.OpenElement(110, "td");
                    // Shows the first image as a thumbnail and the count of the rest. For example,
                    // 3 images render the first one plus "(+2)"; a single image shows no count.
                    if (ct.DanhSachAnh?.Any() == true)
                    {
                        builder.OpenElement(111, "img");
                        builder.AddAttribute(112, "src", ct.DanhSachAnh.First().DuongDan);
                        builder.AddAttribute(113, "width", "50");
                        builder.CloseElement();
                        if (ct.DanhSachAnh.Count > 1)
                        {
                            builder.OpenElement(114, "small");
                            builder.AddContent(115, "(+");
                            builder.AddContent(116, ct.DanhSachAnh.Count - 1);
                            builder.AddContent(117, ")");
                            builder.CloseElement();
                        }
                    }
                    builder.CloseElement();

                    builder.OpenElement(118, "td");
                    if (AllowEditInTable)
                    {
                        builder.OpenElement(119, "button");
                        builder.AddAttribute(120, "type", "button");
                        // Passes the row object itself, not a copy, to the parent.
                        builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SuaChiTiet(ct)));
                        builder.AddAttribute(122, "class", "btn btn-warning btn-sm");
                        builder.AddContent(123, "Sửa");
                        builder.CloseElement();
                    }
                    builder.OpenElement(124, "button");
                    builder.AddAttribute(125, "type", "button");
                    // Available even when AllowEditInTable is false.
                    builder.AddAttribute(126, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => XoaChiTiet(ct)));
                    builder.AddAttribute(127, "class", "btn btn-danger btn-sm");
                    builder.AddContent(128, "Xóa");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the form-section div; the modal is rendered after it as a sibling.
            builder.CloseElement();

            // Modal thêm mới thuộc tính
            if (showModal)
            {
                // The modal is plain markup toggled by showModal, with no focus or keyboard
                // handling in this component.
                builder.OpenElement(129, "div");
                builder.AddAttribute(130, "class", "modal-overlay");
                builder.OpenElement(131, "div");
                builder.AddAttribute(132, "class", "modal-box");

                builder.OpenElement(133, "h4");
                builder.AddContent(134, "Thêm mới ");
                builder.AddContent(135, modalType);
                builder.CloseElement();

                if (showSuccessMessage)
                {
                    builder.OpenElement(136, "div");
                    builder.AddAttribute(137, "class", "success-message");
                    builder.AddContent(138, successMessage);
                    builder.CloseElement();
                }

                builder.OpenElement(139, "div");
                builder.AddAttribute(140, "class", "form-group");
                builder.AddMarkupContent(141, "<label>Tên</label>");
                builder.OpenComponent<InputText>(142);
                builder.AddComponentParameter(143, "class", "form-control");
                // Binds newItemTen, which ConfirmAddNewItem reads and validates.
                builder.AddComponentParameter(144, "Value", newItemTen);
                builder.AddComponentParameter(145, "ValueChanged", EventCallback.Factory.Create<string>(this, v => newItemTen = v));
                builder.AddComponentParameter(146, "ValueExpression", (Expression<Func<string>>)(() => newItemTen));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(147, "div");
                builder.AddAttribute(148, "class", "form-group");
                builder.AddMarkupContent(149, "<label>Mô tả</label>");
                builder.OpenComponent<InputTextArea>(150);
                builder.AddComponentParameter(151, "class", "form-control");
                builder.AddComponentParameter(152, "rows", "3");
                builder.AddComponentParameter(153, "Value", newItemMota);
                builder.AddComponentParameter(154, "ValueChanged", EventCallback.Factory.Create<string>(this, v => newItemMota = v));
                builder.AddComponentParameter(155, "ValueExpression", (Expression<Func<string>>)(() => newItemMota));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(156, "div");
                builder.AddAttribute(157, "class", "text-end");
                builder.OpenElement(158, "button");
                builder.AddAttribute(159, "class", "btn btn-secondary");
                // Cancel closes without posting.
                builder.AddAttribute(160, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
                builder.AddContent(161, "Hủy");
                builder.CloseElement();
                builder.OpenElement(162, "button");
                builder.AddAttribute(163, "class", "btn btn-primary");
                // ConfirmAddNewItem closes the modal itself after a post or an unmatched
                // modalType, but not when the name is blank.
                builder.AddAttribute(164, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmAddNewItem));
                builder.AddContent(165, "Thêm");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        // Dropdown chọn thuộc tính kèm nút thêm mới
        private void RenderSelect(RenderTreeBuilder builder, string id, string label, string placeholder, string modal,
            Guid? value, Action<Guid?> setValue, Expression<Func<Guid?>> valueExpression, IEnumerable<(Guid Id, string Ten)> items)
        {
            // Uses sequence numbers 0 to 21, which is safe only because every caller wraps the
            // call in its own region.
            builder.OpenElement(0, "div");
            // id and label are interpolated as raw markup, so callers pass fixed literals.
            builder.AddMarkupContent(1, $"<label for=\"{id}\">{label}</label>");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "select-with-add row-layout ");

            // InputSelect<Guid?> parses each option value into Guid?, so the placeholder's empty
            // value binds as null, which means no attribute chosen.
            builder.OpenComponent<InputSelect<Guid?>>(4);
            builder.AddComponentParameter(5, "id", id);
            builder.AddComponentParameter(6, "Value", value);
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, setValue));
            builder.AddComponentParameter(8, "ValueExpression", valueExpression);
            // Options are built inside the select's child content. The placeholder always comes
            // first, followed by one option per (Id, Ten) pair.
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(options =>
            {
                options.OpenElement(10, "option");
                options.AddAttribute(11, "selected");
                options.AddAttribute(12, "value", "");
                options.AddContent(13, placeholder);
                options.CloseElement();
                foreach (var item in items)
                {
                    options.OpenElement(14, "option");
                    options.AddAttribute(15, "value", item.Id);
                    options.AddContent(16, item.Ten);
                    options.CloseElement();
                }
            }));
            builder.CloseComponent();

            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", "btn-add");
            // The modal key given by the caller becomes modalType and decides which lookup
            // ConfirmAddNewItem posts.
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowModal(modal)));
            builder.AddContent(21, "+");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        // Ô nhập số không âm
        private void RenderNumber<T>(RenderTreeBuilder builder, string placeholder, T value, Action<T> setValue, Expression<Func<T>> valueExpression)
        {
            // InputNumber<T> supports only numeric types and their nullable forms, so each bound
            // property must be one of those.
            builder.OpenComponent<InputNumber<T>>(0);
            builder.AddComponentParameter(1, "placeholder", placeholder);
            // The lower bound of 0 is passed only as an attribute of the rendered input;
            // ThemChiTiet does no numeric range check.
            builder.AddMultipleAttributes(2, new Dictionary<string, object> { { "min", "0" } });
            builder.AddComponentParameter(3, "Value", value);
            // setValue writes straight to the bound object, either the form's chiTietMoi or a row
            // in the shared list.
            builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
            builder.AddComponentParameter(5, "ValueExpression", valueExpression);
            builder.CloseComponent();
        }
    }
}
