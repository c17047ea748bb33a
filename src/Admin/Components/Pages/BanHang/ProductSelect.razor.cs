/*
 * Renders a modal product picker for the BanHang page. At initialization it loads MonAnDTO and
 * ChiTietMonAnDTO lists and keeps only rows that are in stock, active and whose parent MonAn is
 * also active. It then builds the KichCo, NguyenLieu and LoaiVi dropdown options from those rows.
 * On each render it re-applies the three dropdowns and the search box through IsMatchAllFilters,
 * groups the remaining rows by Ten, and shows each row's image, attributes, price, quantity
 * stepper and line total. The stepper writes SoLuongDat into the shown DTO itself, so the instance
 * passed to OnAddProduct carries the chosen quantity.
 */
using API.Models.DTO;
using Admin.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net.Http.Json;
namespace Admin.Components.Pages.BanHang
{
    /// <summary>
    /// Keeps all picker state in private fields; Blazor re-renders the component after each handler
    /// created with this as receiver, which is how dropdown and search changes refresh the list.
    /// </summary>
    public class ProductSelect : ComponentBase
    {
        // ==========================
        // Tiêm dịch vụ
        // ==========================
        [Inject] private IJSRuntime JS { get; set; } = default!;
        /// <summary>
        /// Supplies the ChiTietMonAnDTO rows through GetAll; apiService supplies the MonAnDTO rows,
        /// which are used only to check that each row's parent MonAn is active.
        /// </summary>
        [Inject] IChiTietMonAnService ChiTietMonAnService { get; set; } = default!;
        [Inject] private IApiService apiService { get; set; } = default!;
        // ==========================
        // Danh sách dữ liệu
        // ==========================
        private List<MonAnDTO> allProducts = new();
        /// <summary>
        /// Pickable rows left after the initialization filter; every render filters this list
        /// again, and quantity changes are written into its elements.
        /// </summary>
        private List<ChiTietMonAnDTO> Products = new();

        // ==========================
        // Các biến lọc
        // ==========================
        private string selectedDongGoi = string.Empty;
        private List<string> allDongGoi = new();
        /// <summary>
        /// Currently chosen dropdown values; an empty or whitespace value turns that filter off,
        /// and that is what the blank first option of each select sends.
        /// </summary>
        private string selectedKichCo = string.Empty;
        private string selectedNguyenLieu = string.Empty;
        private string selectedLoaiVi = string.Empty;
        private string searchText = string.Empty;

        /// <summary>
        /// Option lists for the three dropdowns, filled once in OnInitializedAsync from Products
        /// with blank values removed, duplicates dropped and the rest sorted.
        /// </summary>
        private List<string> allKichCo = new();
        private List<string> allNguyenLieu = new();
        private List<string> allLoaiVi = new();

        // ==========================
        // Tham số & sự kiện
        // ==========================
        [Parameter] public bool Visible { get; set; }
        /// <summary>
        /// Receives the chosen row, including its SoLuongDat, when the Thêm button is pressed;
        /// AddToOrder then raises OnClose.
        /// </summary>
        [Parameter] public EventCallback<ChiTietMonAnDTO> OnAddProduct { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }

        // ==========================
        // Giao diện
        // ==========================
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is emitted while Visible is false, so the overlay, filters and list exist in
            // the DOM only while the parent sets Visible to true.
            if (!Visible)
                return;

            // The integer in each builder call is a fixed sequence number that the diff uses to
            // match elements between renders; numbers inside loops repeat for each item, and
            // reusing a number at another source position would confuse the diff.
            builder.AddMarkupContent(0, "<div class=\"customer-select-overlay\"></div>\r\n    ");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "product-select-box");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "product-select-list");

            // Bộ lọc
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "filter-group");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "filter-item");
            builder.AddMarkupContent(9, "<label class=\"filter-label\">Kích Cỡ:</label>\r\n                    ");
            builder.OpenElement(10, "select");
            builder.AddAttribute(11, "class", "filter-select");
            // The value attribute, change binder and SetUpdatesAttributeName together form two-way
            // binding: the change event writes the chosen string into selectedKichCo, and the
            // re-render reflects it back into the select.
            builder.AddAttribute(12, "value", BindConverter.FormatValue(selectedKichCo));
            builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, value => selectedKichCo = value, selectedKichCo));
            builder.SetUpdatesAttributeName("value");
            // The empty-valued first option is the no-filter choice; IsMatchAllFilters treats an
            // empty selection as matching every row.
            builder.OpenElement(14, "option");
            builder.AddAttribute(15, "value");
            builder.AddAttribute(16, "selected");
            builder.CloseElement();
            foreach (var kichCo in allKichCo)
            {
                builder.OpenElement(17, "option");
                builder.AddAttribute(18, "value", kichCo);
                builder.AddContent(19, kichCo);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n\r\n                ");

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "filter-item");
            builder.AddMarkupContent(23, "<label class=\"filter-label\">Nguyên Liệu:</label>\r\n                    ");
            builder.OpenElement(24, "select");
            builder.AddAttribute(25, "class", "filter-select");
            builder.AddAttribute(26, "value", BindConverter.FormatValue(selectedNguyenLieu));
            builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, value => selectedNguyenLieu = value, selectedNguyenLieu));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(28, "option");
            builder.AddAttribute(29, "value");
            builder.AddAttribute(30, "selected");
            builder.CloseElement();
            // Only values present in Products are offered, so picking one leaves at least one row
            // unless another filter excludes it.
            foreach (var nguyenLieu in allNguyenLieu)
            {
                builder.OpenElement(31, "option");
                builder.AddAttribute(32, "value", nguyenLieu);
                builder.AddContent(33, nguyenLieu);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(34, "\r\n\r\n                ");

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "filter-item");
            builder.AddMarkupContent(37, "<label class=\"filter-label\">Loại Vị:</label>\r\n                    ");
            builder.OpenElement(38, "select");
            builder.AddAttribute(39, "class", "filter-select");
            builder.AddAttribute(40, "value", BindConverter.FormatValue(selectedLoaiVi));
            builder.AddAttribute(41, "onchange", EventCallback.Factory.CreateBinder(this, value => selectedLoaiVi = value, selectedLoaiVi));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(42, "option");
            builder.AddAttribute(43, "value");
            builder.AddAttribute(44, "selected");
            builder.CloseElement();
            foreach (var loaiVi in allLoaiVi)
            {
                builder.OpenElement(45, "option");
                builder.AddAttribute(46, "value", loaiVi);
                builder.AddContent(47, loaiVi);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(48, "\r\n\r\n                ");

            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "filter-item");
            builder.AddMarkupContent(51, "<label class=\"filter-label\">Tìm Kiếm:</label>\r\n                    ");
            builder.OpenElement(52, "input");
            builder.AddAttribute(53, "type", "text");
            builder.AddAttribute(54, "placeholder", "Nhập tên món ăn...");
            builder.AddAttribute(55, "class", "filter-input");
            builder.AddAttribute(56, "value", BindConverter.FormatValue(searchText));
            // Bound on oninput rather than onchange, so searchText updates and the list re-filters
            // on each keystroke instead of when the box loses focus.
            builder.AddAttribute(57, "oninput", EventCallback.Factory.CreateBinder(this, value => searchText = value, searchText));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Danh sách sản phẩm
            var filtered = Products.Where(IsMatchAllFilters).ToList();
            // The filtered list is rebuilt on every render from the current field values; when
            // nothing matches, a single empty notice takes the place of the groups.
            if (filtered.Any())
            {
                // Groups keep the order in which each Ten first appears in Products, and rows
                // within a group keep their Products order; rows whose Ten is null share one group
                // with an empty heading.
                foreach (var group in filtered.GroupBy(p => p.Ten))
                {
                    builder.OpenElement(58, "div");
                    builder.AddAttribute(59, "class", "product-group");
                    builder.OpenElement(60, "h4");
                    builder.AddAttribute(61, "class", "product-title");
                    builder.AddContent(62, group.Key);
                    builder.CloseElement();

                    foreach (var product in group)
                    {
                        builder.OpenElement(63, "div");
                        builder.AddAttribute(64, "class", "product-select-item");

                        builder.OpenElement(65, "img");
                        // Uses the first image path when DanhSachAnh is non-null and non-empty;
                        // otherwise src is empty.
                        builder.AddAttribute(66, "src", product.DanhSachAnh?.FirstOrDefault()?.DuongDan ?? "");
                        builder.AddAttribute(67, "class", "order-img");
                        builder.AddAttribute(68, "alt", product.Ten);
                        builder.CloseElement();
                        builder.AddMarkupContent(69, "\r\n                                ");

                        builder.OpenElement(70, "div");
                        builder.AddAttribute(71, "class", "item-info");
                        builder.OpenElement(72, "div");
                        builder.AddAttribute(73, "class", "order-size");
                        builder.AddMarkupContent(74, "Vị: ");
                        builder.OpenElement(75, "strong");
                        builder.AddContent(76, product.LoaiVi);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(77, "\r\n                                    ");
                        builder.OpenElement(78, "div");
                        builder.AddAttribute(79, "class", "order-size");
                        builder.AddMarkupContent(80, "Cỡ: ");
                        builder.OpenElement(81, "strong");
                        builder.AddContent(82, product.KichCo);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(83, "\r\n                                    ");
                        builder.OpenElement(84, "div");
                        builder.AddAttribute(85, "class", "order-size");
                        builder.AddMarkupContent(86, "Nguyên Liệu: ");
                        builder.OpenElement(87, "strong");
                        builder.AddContent(88, product.NguyenLieu);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(89, "\r\n                                    ");
                        builder.OpenElement(90, "div");
                        builder.AddAttribute(91, "class", "order-price");
                        builder.AddMarkupContent(92, "Giá: ");
                        builder.OpenElement(93, "strong");
                        builder.AddContent(94, FormatMoney(product.Gia));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(95, "\r\n                                ");

                        builder.OpenElement(96, "div");
                        builder.AddAttribute(97, "class", "order-qty");
                        builder.OpenElement(98, "button");
                        // Each lambda captures its own product, so these buttons change only this
                        // row's quantity.
                        builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeQty(product, -1)));
                        builder.AddContent(100, "-");
                        builder.CloseElement();
                        builder.AddMarkupContent(101, "\r\n                                    ");
                        builder.OpenElement(102, "input");
                        builder.AddAttribute(103, "type", "number");
                        builder.AddAttribute(104, "value", product.SoLuongDat);
                        // Read-only, so the quantity changes only through ChangeQty and its bounds
                        // checks.
                        builder.AddAttribute(105, "readonly");
                        builder.CloseElement();
                        builder.AddMarkupContent(106, "\r\n                                    ");
                        builder.OpenElement(107, "button");
                        builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeQty(product, 1)));
                        builder.AddContent(109, "+");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(110, "\r\n                                ");

                        builder.OpenElement(111, "div");
                        builder.AddAttribute(112, "class", "order-total");
                        // Line total recomputed on each render; for example, Gia 25000 with
                        // SoLuongDat 3 shows FormatMoney(75000).
                        builder.AddContent(113, FormatMoney(product.Gia * product.SoLuongDat));
                        builder.CloseElement();
                        builder.AddMarkupContent(114, "\r\n                                ");

                        builder.OpenElement(115, "button");
                        builder.AddAttribute(116, "class", "add-btn");
                        // Hands this row to the parent and then asks the parent to close the
                        // picker.
                        builder.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddToOrder(product)));
                        builder.AddMarkupContent(118, "Thêm");
                        builder.CloseElement();

                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }
            }
            else
            {
                builder.AddMarkupContent(119, "<div class=\"empty-notice\">Không có sản phẩm nào phù hợp.</div>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(120, "\r\n        ");

            builder.OpenElement(121, "button");
            builder.AddAttribute(122, "class", "close-customer-select");
            builder.AddAttribute(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddMarkupContent(124, "Đóng");
            builder.CloseElement();
            builder.CloseElement();
        }

        // ==========================
        // Khởi tạo
        // ==========================
        protected override async Task OnInitializedAsync()
        {
            // Runs once when the component initializes; a null MonAn response becomes an empty
            // list, which then rejects every detail row below.
            var data = await apiService.GetAsync<List<MonAnDTO>>("MonAn");
            allProducts = data ?? new List<MonAnDTO>();
            // A row is kept only if Soluong is at least 1, its own TrangThai is true, and some
            // MonAn whose Id equals its MonAnId also has TrangThai true. A null GetAll result
            // gives an empty Products. The parent lookup scans allProducts once per row.
            var listAll = await ChiTietMonAnService.GetAll();
            // ✅ Lọc số lượng >= 1 và trạng thái sẵn sàng
            Products = listAll?.Where(p =>
               p.Soluong >= 1 &&
               p.TrangThai &&
               allProducts.FirstOrDefault(m => m.Id == p.MonAnId && m.TrangThai) != null)
               .ToList() ?? new();

            // ✅ Tạo dropdown filter: chỉ lấy các giá trị không null, không rỗng
            allKichCo = Products
                .Select(p => p.KichCo)
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Distinct()
                .OrderBy(s => s)
                .ToList();

            // Derived the same way as allKichCo: Distinct compares case-sensitively and OrderBy
            // uses the default culture-aware comparer, so values that differ only in case appear
            // as separate options.
            allNguyenLieu = Products
                .Select(p => p.NguyenLieu)
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Distinct()
                .OrderBy(s => s)
                .ToList();

            allLoaiVi = Products
                .Select(p => p.LoaiVi)
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Distinct()
                .OrderBy(s => s)
                .ToList();

            // Clears the selections so the first render after loading shows every row.
            selectedKichCo = "";
            selectedNguyenLieu = "";
            selectedLoaiVi = "";
        }

        // ==========================
        // Hàm xử lý
        // ==========================
        private async void ChangeQty(ChiTietMonAnDTO g, int delta)
        {
            // Refuses to go below 1 and shows a two-second toast through the SweetAlert2 Swal.fire
            // global, which must be loaded on the page for InvokeVoidAsync to succeed.
            if (delta < 0 && g.SoLuongDat <= 1)
            {
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    toast = true,
                    position = "top-end",
                    icon = "info",
                    title = "Không thể giảm dưới 1",
                    showConfirmButton = false,
                    timer = 2000
                });
                return;
            }

            // Refuses to go above the stock Soluong; for example, with Soluong 5 and SoLuongDat 5,
            // pressing + only shows the toast.
            if (delta > 0 && g.SoLuongDat >= g.Soluong)
            {
                await JS.InvokeVoidAsync("Swal.fire", new
                {
                    toast = true,
                    position = "top-end",
                    icon = "info",
                    title = "Số lượng tối đa đã đạt",
                    showConfirmButton = false,
                    timer = 2000
                });
                return;
            }

            // Clamp keeps SoLuongDat within 1..Soluong even if it started outside that range; for
            // example, a row at 0 goes to 1 on +. The initialization filter guarantees Soluong is
            // at least 1, which Math.Clamp needs because it throws when its minimum exceeds its
            // maximum.
            g.SoLuongDat += delta;
            g.SoLuongDat = Math.Clamp(g.SoLuongDat, 1, g.Soluong);
            // Requests a re-render so the quantity input and the line total show the new value.
            StateHasChanged();
        }

        /// <summary>
        /// Awaits the parent's handler before raising OnClose, so the parent receives the row while
        /// the picker is still open.
        /// </summary>
        private async Task AddToOrder(ChiTietMonAnDTO item)
        {
            await OnAddProduct.InvokeAsync(item);
            await OnClose.InvokeAsync();
        }

        /// <summary>
        /// Only notifies the parent; the picker disappears once the parent sets Visible to false.
        /// </summary>
        private void Close()
        {
            OnClose.InvokeAsync();
        }

        /// <summary>
        /// N0 uses the current culture's group separator and shows no decimals; for example, 75000
        /// becomes "75,000 VND" under an English culture.
        /// </summary>
        private string FormatMoney(decimal amount)
        {
            return string.Format("{0:N0} VND", amount);
        }

        // ==========================
        // Hàm lọc (chỉ dùng biến trong file này)
        // ==========================
        private bool IsMatchAllFilters(ChiTietMonAnDTO p)
        {
            // Dropdown filters compare exactly and case-sensitively, and a blank selection turns
            // that filter off.
            bool matchKichCo = string.IsNullOrWhiteSpace(selectedKichCo) || p.KichCo == selectedKichCo;
            bool matchNguyenLieu = string.IsNullOrWhiteSpace(selectedNguyenLieu) || p.NguyenLieu == selectedNguyenLieu;
            bool matchLoaiVi = string.IsNullOrWhiteSpace(selectedLoaiVi) || p.LoaiVi == selectedLoaiVi;
            // Search is a case-insensitive substring test on Ten; for example, "pho" matches "Pho
            // Bo". A row with a null Ten fails any non-blank search.
            bool matchSearch = string.IsNullOrWhiteSpace(searchText)
                || (p.Ten?.Contains(searchText, StringComparison.OrdinalIgnoreCase) ?? false);

            // A row is shown only when all four tests pass.
            return matchKichCo && matchNguyenLieu && matchLoaiVi && matchSearch;
        }
    }
}
