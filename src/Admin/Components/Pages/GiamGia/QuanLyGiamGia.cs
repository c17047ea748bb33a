/*
 * Renders the admin voucher management page at /quanlygiamgia by building the render tree by hand:
 * a header with action buttons, statistic cards, status tabs with a search box, a paged voucher
 * table with a pager, and the ThemSuaGiamGia editor while the modal flag is set. On initialization
 * LoadData fetches vouchers and invoices through IApiService and derives the stat cards and tab
 * list from them. The table and the pager both read FilteredVouchers, which applies the search
 * text and the active tab through GetVoucherStatus; PagedVouchers then slices that result by
 * currentPage and pageSize. Create, edit and copy actions send mapped API.Models.GiamGia objects
 * to the GiamGia endpoint and then reload everything through LoadData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using API.Models.DTO;
using Admin.Service.IService;
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Admin.Components.Pages.GiamGia
{
    [Microsoft.AspNetCore.Components.Layout(typeof(Admin.Components.Layout.MainLayout))]
    [Microsoft.AspNetCore.Components.Route("/quanlygiamgia")]
    public class QuanLyGiamGia : ComponentBase
    {
        /// <summary>
        /// Header labels in column order. RenderVoucherRow emits exactly one td per entry in this
        /// same order, seven in all, so adding or removing a title needs a matching cell there.
        /// </summary>
        private static readonly string[] ColumnTitles =
        {
            "Voucher", "Loại & Giá trị", "Điều kiện", "Sử dụng", "Thời hạn", "Trạng thái", "Hành động"
        };

        private const string HeaderCellClass = "px-6 py-3 text-left text-xs font-medium text-gray-500 uppercase tracking-wider";
        private const string CellClass = "px-6 py-4 whitespace-nowrap";
        private const string OutlineButtonClass = "flex items-center px-4 py-2 text-gray-600 border border-gray-300 rounded-md hover:bg-gray-50";
        private const string PagerButtonClass = "px-3 py-1 text-sm text-gray-500 border border-gray-300 rounded hover:bg-gray-50";

        /// <summary>
        /// Converts between the Voucher DTO shown in the table and the API.Models.GiamGia type that
        /// is posted and put to the API, in both directions.
        /// </summary>
        [Inject] private IMapper _mapper { get; set; }
        [Inject] private IApiService apiService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// While true, BuildRenderTree appends the ThemSuaGiamGia editor. At that point a null
        /// selectedVoucher means the editor creates a voucher, and a non-null one means it edits
        /// that voucher.
        /// </summary>
        private bool showCreateModal;
        private Voucher selectedVoucher;
        /// <summary>
        /// Holds one of the Tab keys. The key all skips status filtering; any other key is compared
        /// against the string returned by GetVoucherStatus.
        /// </summary>
        private string activeTab = "all";
        /// <summary>
        /// Backing field for the searchTerm property. Writes should go through the property so the
        /// page reset and the re-render happen.
        /// </summary>
        private string _searchTerm = "";
        /// <summary>
        /// One-based page index, used by PagedVouchers for Skip and by RenderPagination for the
        /// range text and button highlighting.
        /// </summary>
        private int currentPage = 1;
        private int pageSize = 10;
        private List<Voucher> vouchers = new();
        private List<API.Models.ViewModels.QuanLyGiamGia.StatCard> Stats = new();
        private List<API.Models.ViewModels.QuanLyGiamGia.TabItem> Tabs = new();

        /// <summary>
        /// Each helper receives a single sequence number and opens its own region, so its inner
        /// numbers can restart at 0 without clashing with the numbers used here. The helpers run in
        /// a fixed order: header, stats, filters, table, pagination.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Injects the page stylesheet as raw markup ahead of everything else, so it is emitted
            // on every render of this component.
            builder.AddMarkupContent(0, "<link href=\"css/QuanLyGiamGia.css\" rel=\"stylesheet\">");
            builder.OpenComponent<PageTitle>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(title => title.AddContent(3, "Quản lý Voucher")));
            builder.CloseComponent();

            // Header
            RenderHeader(builder, 10);

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "max-w-7xl mx-auto px-4 sm:px-6 lg:px-8 py-8");

            // Stats Cards
            RenderStats(builder, 22);

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "bg-white rounded-lg shadow mb-6");

            // Filters and Tabs
            RenderFilters(builder, 25);

            // Table
            RenderTable(builder, 26);

            // Pagination
            RenderPagination(builder, 27);

            builder.CloseElement();
            builder.CloseElement();

            // The editor exists in the tree only while the flag is set. Closing it removes the
            // component entirely, so each opening starts a fresh instance.
            if (showCreateModal)
            {
                builder.OpenComponent<ThemSuaGiamGia>(30);
                builder.AddComponentParameter(31, "Voucher", selectedVoucher);
                // Both callbacks use this page as receiver, so this component re-renders after the
                // editor invokes them.
                builder.AddComponentParameter(32, "OnClose", EventCallback.Factory.Create(this, CloseCreateModal));
                builder.AddComponentParameter(33, "OnSave", EventCallback.Factory.Create<Voucher>(this, SaveVoucher));
                // Derived from selectedVoucher rather than stored separately, so ShowCreateModal
                // and EditVoucher only need to set selectedVoucher and the flag.
                builder.AddComponentParameter(34, "IsEdit", selectedVoucher != null);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Builds the white top bar with the page heading and three buttons wired to ExportToExcel,
        /// ImportFromExcel and ShowCreateModal.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bg-white shadow-sm");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "max-w-7xl mx-auto px-4 sm:px-6 lg:px-8");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex justify-between items-center py-6");
            builder.AddMarkupContent(6,
                "<div><h1 class=\"text-2xl font-bold text-gray-900\">Quản lý Voucher</h1>" +
                "<p class=\"text-gray-600\">Quản lý và theo dõi các voucher khuyến mãi</p></div>");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "flex space-x-3");
            RenderButton(builder, 9, OutlineButtonClass,
                EventCallback.Factory.Create<MouseEventArgs>(this, ExportToExcel),
                "fas fa-download w-4 h-4 mr-2", "Xuất Excel");
            RenderButton(builder, 10, OutlineButtonClass,
                EventCallback.Factory.Create<MouseEventArgs>(this, ImportFromExcel),
                "fas fa-upload w-4 h-4 mr-2", "Nhập Excel");
            RenderButton(builder, 11, "flex items-center px-4 py-2 bg-blue-600 text-white rounded-md hover:bg-blue-700",
                EventCallback.Factory.Create<MouseEventArgs>(this, ShowCreateModal),
                "fas fa-plus w-4 h-4 mr-2", "Tạo voucher");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderStats(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "grid grid-cols-1 md:grid-cols-2 lg:grid-cols-4 gap-6 mb-8");
            // Every card reuses sequence numbers 2 to 16. Repeated numbers inside a loop are how
            // the diff lines up successive items, so the order of Stats decides which card is
            // updated in place.
            foreach (var stat in Stats)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "bg-white rounded-lg shadow p-6");
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "flex items-center");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", $"{stat.Color} rounded-lg p-3 mr-4");
                builder.OpenElement(8, "i");
                builder.AddAttribute(9, "class", $"{stat.Icon} w-6 h-6 text-white");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(10, "div");
                builder.OpenElement(11, "p");
                builder.AddAttribute(12, "class", "text-sm font-medium text-gray-600");
                builder.AddContent(13, stat.Label);
                builder.CloseElement();
                builder.OpenElement(14, "p");
                builder.AddAttribute(15, "class", "text-2xl font-bold text-gray-900");
                builder.AddContent(16, stat.Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderFilters(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "p-6 border-b border-gray-200");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex flex-col lg:flex-row lg:items-center lg:justify-between space-y-4 lg:space-y-0");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "flex flex-wrap items-center space-x-1");
            foreach (var tab in Tabs)
            {
                builder.OpenElement(6, "button");
                // The tab whose Key equals activeTab gets the blue highlight classes, and every
                // other tab gets the grey ones.
                builder.AddAttribute(7, "class", "px-3 py-1 rounded-md text-sm font-medium transition-colors " +
                    (activeTab == tab.Key ? "bg-blue-100 text-blue-700" : "text-gray-500 hover:text-gray-700"));
                // The lambda captures the foreach variable, which is fresh on each iteration, so
                // each button passes its own tab's Key.
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetActiveTab(tab.Key)));
                builder.AddContent(9, tab.Label);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "flex items-center space-x-3");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "relative");
            builder.AddMarkupContent(14, "<i class=\"fas fa-search absolute left-3 top-1/2 transform -translate-y-1/2 text-gray-400 w-4 h-4\"></i>");
            builder.OpenElement(15, "input");
            builder.AddAttribute(16, "type", "text");
            builder.AddAttribute(17, "placeholder", "Tìm kiếm voucher...");
            builder.AddAttribute(18, "class", "pl-10 pr-4 py-2 border border-gray-300 rounded-md focus:outline-none focus:ring-2 focus:ring-blue-500 w-64");
            // Shows the current search text. The oninput binder below writes every keystroke
            // through the searchTerm setter, which resets the page to 1.
            builder.AddAttribute(19, "value", BindConverter.FormatValue(searchTerm));
            builder.AddAttribute(20, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => searchTerm = value, searchTerm));
            // Tells the renderer that this binder updates the value attribute, so the DOM value
            // and the component state stay in step between renders.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            // Filter button wired to ShowFilterModal, rendered beside the search box.
            RenderButton(builder, 21, "flex items-center px-3 py-2 text-gray-600 border border-gray-300 rounded-md hover:bg-gray-50",
                EventCallback.Factory.Create<MouseEventArgs>(this, ShowFilterModal),
                "fas fa-filter w-4 h-4 mr-2", "Lọc");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds the header row from ColumnTitles and one body row per voucher on the current
        /// page. Rows come from PagedVouchers, so filtering and paging are already applied.
        /// </summary>
        private void RenderTable(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "overflow-x-auto");
            builder.OpenElement(2, "table");
            builder.AddAttribute(3, "class", "w-full");

            builder.OpenElement(4, "thead");
            builder.AddAttribute(5, "class", "bg-gray-50");
            builder.OpenElement(6, "tr");
            foreach (var title in ColumnTitles)
            {
                builder.OpenElement(7, "th");
                builder.AddAttribute(8, "class", HeaderCellClass);
                builder.AddContent(9, title);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(10, "tbody");
            builder.AddAttribute(11, "class", "bg-white divide-y divide-gray-200");
            // Each row uses sequence 12 and opens its own region in RenderVoucherRow, so its inner
            // numbers never collide with the table's own.
            foreach (var voucher in PagedVouchers)
            {
                RenderVoucherRow(builder, 12, voucher);
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Cell order must match ColumnTitles: identity, discount, minimum order, usage, validity,
        /// status and actions.
        /// </summary>
        private void RenderVoucherRow(RenderTreeBuilder builder, int sequence, Voucher voucher)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "tr");
            builder.AddAttribute(1, "class", "hover:bg-gray-50");

            builder.OpenElement(2, "td");
            builder.AddAttribute(3, "class", CellClass);
            builder.OpenElement(4, "div");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "text-sm font-medium text-gray-900");
            builder.AddContent(7, voucher.Id);
            builder.CloseElement();
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "text-sm text-gray-500");
            builder.AddContent(10, voucher.Ten);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "td");
            builder.AddAttribute(12, "class", CellClass);
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "text-sm text-gray-900");
            builder.OpenElement(15, "span");
            // A non-null percentage takes precedence whatever SoTienKhuyenMai holds. For example,
            // 15 renders as "15%" with the type label for a percentage; otherwise the fixed amount
            // is shown.
            if (voucher.PhanTramKhuyenMai != null)
            {
                builder.AddContent(16, voucher.PhanTramKhuyenMai);
                builder.AddContent(17, "%");
            }
            else
            {
                // The amount is formatted with N0 in the current culture. A null amount adds no
                // text, so only the currency suffix appears.
                builder.AddContent(18, voucher.SoTienKhuyenMai?.ToString("N0"));
                builder.AddContent(19, "đ");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "text-sm text-gray-500");
            builder.AddContent(22, voucher.PhanTramKhuyenMai != null ? "Phần trăm" : "Cố định");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(23, "td");
            builder.AddAttribute(24, "class", CellClass);
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "text-sm text-gray-900");
            builder.AddContent(27, "Tối thiểu: ");
            // A null minimum renders as just the prefix and the suffix with no number between
            // them.
            builder.AddContent(28, voucher.SoTienToiThieu?.ToString("N0"));
            builder.AddContent(29, "đ");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(30, "td");
            builder.AddAttribute(31, "class", CellClass);
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "text-sm text-gray-900");
            // Shows used over total, for example "25/80" when DaSuDung is 25 and Soluong is 80. A
            // null DaSuDung shows as 0.
            builder.AddContent(34, GetUsedCount(voucher));
            builder.AddContent(35, "/");
            builder.AddContent(36, voucher.Soluong);
            builder.CloseElement();
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "w-full bg-gray-200 rounded-full h-2 mt-1");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "bg-blue-600 h-2 rounded-full");
            // The bar width comes from GetUsagePercentage. With 25 of 80 used the style becomes
            // "width: 31.25%"; a total of 0 gives "width: 0%".
            builder.AddAttribute(41, "style", "width: " + GetUsagePercentage(voucher).ToString() + "%");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(42, "td");
            builder.AddAttribute(43, "class", CellClass);
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "text-sm text-gray-900");
            // Start and end dates are written as day/month/year with four-digit years.
            builder.AddContent(46, voucher.NgayBatDau.ToString("dd/MM/yyyy"));
            builder.CloseElement();
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "text-sm text-gray-500");
            builder.AddContent(49, voucher.NgayKetThuc.ToString("dd/MM/yyyy"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(50, "td");
            builder.AddAttribute(51, "class", CellClass);
            builder.OpenElement(52, "span");
            // Colour and label both come from GetVoucherStatus, so the badge always agrees with
            // the tab filter.
            builder.AddAttribute(53, "class", "inline-flex px-2 py-1 text-xs font-semibold rounded-full " + GetStatusClass(voucher));
            builder.AddContent(54, GetStatusText(voucher));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(55, "td");
            builder.AddAttribute(56, "class", CellClass);
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "flex items-center space-x-2");
            // Each action lambda captures this row's voucher parameter, so the buttons act on
            // their own row.
            RenderButton(builder, 59, "text-blue-600 hover:text-blue-900",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewVoucher(voucher)),
                "fas fa-eye w-4 h-4", "Xem");
            RenderButton(builder, 60, "text-green-600 hover:text-green-900",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => EditVoucher(voucher)),
                "fas fa-edit w-4 h-4", "Sửa");
            RenderButton(builder, 61, "text-gray-600 hover:text-gray-900",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyVoucher(voucher)),
                "fas fa-copy w-4 h-4", "Copy");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderPagination(RenderTreeBuilder builder, int sequence)
        {
            // Counted once for the range text. totalPages enumerates FilteredVouchers again on its
            // own.
            var filteredCount = FilteredVouchers.Count();

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "px-6 py-4 border-t border-gray-200");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex items-center justify-between");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "text-sm text-gray-700");
            builder.AddContent(6, "Hiển thị ");
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "font-medium");
            // With 23 matches, pageSize 10 and page 3 this shows 21 to 23 of 23. With no matches
            // it shows 0 to 0 of 0.
            builder.AddContent(9, filteredCount == 0 ? 0 : (currentPage - 1) * pageSize + 1);
            builder.CloseElement();
            builder.AddContent(10, " đến ");
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "font-medium");
            builder.AddContent(13, Math.Min(currentPage * pageSize, filteredCount));
            builder.CloseElement();
            builder.AddContent(14, " trong tổng số ");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "font-medium");
            builder.AddContent(17, filteredCount);
            builder.CloseElement();
            builder.AddContent(18, " voucher");
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "flex items-center space-x-2");
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "class", PagerButtonClass);
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
            // On page 1 the previous button is rendered disabled. PreviousPage also guards the
            // lower bound itself.
            builder.AddAttribute(24, "disabled", currentPage == 1);
            builder.AddContent(25, "Trước");
            builder.CloseElement();
            for (int i = 1; i <= totalPages; i++)
            {
                // Copies the loop variable because a for variable is shared across iterations.
                // Without the copy, every lambda would see the final value, totalPages + 1.
                var pageNum = i;
                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "class", "px-3 py-1 text-sm " +
                    (currentPage == pageNum ? "bg-blue-600 text-white" : "text-gray-500 border border-gray-300 hover:bg-gray-50") + " rounded");
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(pageNum)));
                builder.AddContent(29, pageNum);
                builder.CloseElement();
            }
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "class", PagerButtonClass);
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
            // The next button is disabled on the last page. NextPage also refuses to go past
            // totalPages.
            builder.AddAttribute(33, "disabled", currentPage == totalPages);
            builder.AddContent(34, "Sau");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shared button markup: an icon element followed by the text label. Wrapping it in a
        /// region lets callers place several buttons using consecutive sequence numbers.
        /// </summary>
        private static void RenderButton(RenderTreeBuilder builder, int sequence, string cssClass,
            EventCallback<MouseEventArgs> onClick, string iconClass, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, "onclick", onClick);
            builder.OpenElement(3, "i");
            builder.AddAttribute(4, "class", iconClass);
            builder.CloseElement();
            builder.AddContent(5, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// A changed search value resets the view to page 1, so a shorter result list never leaves
        /// the user on a page beyond the last one. Setting the same value again does nothing.
        /// </summary>
        private string searchTerm
        {
            get => _searchTerm;
            set
            {
                if (_searchTerm != value)
                {
                    _searchTerm = value;
                    currentPage = 1;
                    StateHasChanged();
                }
            }
        }
        /// <summary>
        /// Rounds the page count up. For example, 23 matches at 10 per page gives ceil(2.3) = 3
        /// pages, and 0 matches gives 0 pages.
        /// </summary>
        private int totalPages => (int)Math.Ceiling((double)FilteredVouchers.Count() / pageSize);

        protected override async Task OnInitializedAsync()
        {
            await LoadData();
        }
        /// <summary>
        /// Refetches every voucher and every invoice, then rebuilds the stat cards and tabs. It
        /// replaces whatever local edits were made to vouchers just before it runs.
        /// </summary>
        private async Task LoadData()
        {

            var response = await apiService.GetAsync<List<Voucher>>("GiamGia");
            // A null response becomes an empty list, so the counts, sums and filters below work on
            // empty data.
            vouchers = response ?? new List<Voucher>();
            // Invoices are loaded only to compute the savings card for percentage vouchers.
            var hoaDons = await apiService.GetAsync<List<API.Models.HoaDon>>("HoaDon") ?? new List<API.Models.HoaDon>();

            // The second card counts vouchers whose status is active. The used and savings cards
            // are formatted with vi-VN digit grouping regardless of the current culture.
            Stats = new List<API.Models.ViewModels.QuanLyGiamGia.StatCard>
            {
                new() { Label = "Tổng voucher", Value = vouchers.Count.ToString(), Icon = "fas fa-gift", Color = "bg-blue-500" },
                new() { Label = "Đang hoạt động", Value = vouchers.Count(v => GetVoucherStatus(v) == "active").ToString(), Icon = "fas fa-chart-line", Color = "bg-green-500" },
                new() { Label = "Đã sử dụng", Value = vouchers.Sum(v => GetUsedCount(v)).ToString("N0", CultureInfo.GetCultureInfo("vi-VN")), Icon = "fas fa-users", Color = "bg-purple-500" },
                new() { Label = "Tiết kiệm", Value = vouchers.Sum(v => {
                    // For a percentage voucher, savings are the sum of TongTien over invoices
                    // whose GiamGiaId equals the voucher Id, times the percent over 100. For
                    // example, 10 percent of 200000 plus 300000 gives 50000. For a fixed voucher
                    // it is used times the amount, so 3 uses at 20000 gives 60000, and a null
                    // amount counts as 0.
                    var used = GetUsedCount(v);
                    return v.PhanTramKhuyenMai != null
                        ? hoaDons.Where(h => h.GiamGiaId == v.Id).Sum(h => h.TongTien) * v.PhanTramKhuyenMai.Value / 100.0m
                        : used * (v.SoTienKhuyenMai ?? 0);
                }).ToString("N0", CultureInfo.GetCultureInfo("vi-VN")) + "đ", Icon = "fas fa-percent", Color = "bg-orange-500" }
            };

            // Keys other than all must match the strings returned by GetVoucherStatus, or that tab
            // filters out every voucher.
            Tabs = new List<API.Models.ViewModels.QuanLyGiamGia.TabItem>
            {
                new() { Key = "all", Label = "Tất cả" },
                new() { Key = "active", Label = "Hoạt động" },
                new() { Key = "expired", Label = "Hết hạn" },
                new() { Key = "draft", Label = "Nháp" }
            };

            // Returns to the first page after every reload, including reloads after saving or
            // copying.
            currentPage = 1;
        }
        /// <summary>
        /// Recomputed on every access. A voucher matches when the search is empty or its Id or Ten
        /// contains the text case-insensitively; a null Id or Ten never matches. It must also fit
        /// the active tab.
        /// </summary>
        private IEnumerable<Voucher> FilteredVouchers =>
        vouchers.Where(v =>
            (string.IsNullOrEmpty(searchTerm) ||
             (v.Id?.Contains(searchTerm ?? "", StringComparison.OrdinalIgnoreCase) ?? false) ||
             (v.Ten?.Contains(searchTerm ?? "", StringComparison.OrdinalIgnoreCase) ?? false)) &&
            (activeTab == "all" || GetVoucherStatus(v) == activeTab)
        );
        /// <summary>
        /// Page 2 with pageSize 10 skips 10 items and takes at most 10. A page past the end yields
        /// no rows.
        /// </summary>
        private IEnumerable<Voucher> PagedVouchers => FilteredVouchers
            .Skip((currentPage - 1) * pageSize)
            .Take(pageSize);

        /// <summary>
        /// Resets to page 1 because the new filter can have fewer pages. The component re-renders
        /// after the callback, so no explicit StateHasChanged is needed.
        /// </summary>
        private void SetActiveTab(string tab)
        {
            activeTab = tab;
            currentPage = 1;
        }

        /// <summary>
        /// Clearing selectedVoucher first makes the editor open in create mode with IsEdit false.
        /// </summary>
        private void ShowCreateModal()
        {
            selectedVoucher = null;
            showCreateModal = true;
        }

        /// <summary>
        /// Passes the row's own instance to the editor, so IsEdit is true and SaveVoucher takes the
        /// update branch.
        /// </summary>
        private void EditVoucher(Voucher voucher)
        {
            selectedVoucher = voucher;
            showCreateModal = true;
        }

        /// <summary>
        /// Also clears selectedVoucher, so the next opening starts from a known state.
        /// </summary>
        private void CloseCreateModal()
        {
            showCreateModal = false;
            selectedVoucher = null;
        }

        /// <summary>
        /// Chooses create or update from selectedVoucher, not from the incoming voucher. A create
        /// adds the mapped API result locally; an update replaces the list entry whose Id matches.
        /// </summary>
        private async Task SaveVoucher(Voucher voucher)
        {
            if (selectedVoucher == null)
            {
                // Create mới
                var result = await apiService.PostAsync<API.Models.GiamGia, API.Models.GiamGia>("GiamGia", _mapper.Map<API.Models.GiamGia>(voucher));
                if (result != null)
                {
                    vouchers.Add(_mapper.Map<Voucher>(result));
                }
            }
            else
            {
                // Update
                var success = await apiService.PutAsync<API.Models.GiamGia>("GiamGia", _mapper.Map<API.Models.GiamGia>(voucher));
                if (success)
                {
                    // FindIndex returns -1 when no voucher has this Id, and then the list is left
                    // as it is.
                    var index = vouchers.FindIndex(v => v.Id == voucher.Id);
                    if (index != -1)
                        vouchers[index] = voucher;
                }
            }
            // Must run after the branch above because it nulls selectedVoucher, which the branch
            // uses to choose create or update. LoadData then overwrites the local list with server
            // data.
            CloseCreateModal();
            await LoadData();
        }

        /// <summary>
        /// Builds a new voucher from the source's fields with no Id set and the name prefixed with
        /// "Copy ". TrangThai is false, so the copy shows under the draft tab.
        /// </summary>
        private async Task CopyVoucher(Voucher voucher)
        {
            var newVoucher = new API.Models.DTO.Voucher
            {
                Ten = "Copy " + voucher.Ten,
                PhanTramKhuyenMai = voucher.PhanTramKhuyenMai,
                SoTienKhuyenMai = voucher.SoTienKhuyenMai,
                SoTienToiThieu = voucher.SoTienToiThieu,
                Soluong = voucher.Soluong,
                NgayBatDau = voucher.NgayBatDau,
                NgayKetThuc = voucher.NgayKetThuc,
                TrangThai = false,
                ApDungSanPham = voucher.ApDungSanPham,
                MoTa = voucher.MoTa
            };
            var result = await apiService.PostAsync<API.Models.GiamGia, API.Models.GiamGia>("GiamGia", _mapper.Map<API.Models.GiamGia>(newVoucher));
            if (result != null)
            {
                vouchers.Add(_mapper.Map<API.Models.DTO.Voucher>(result));
                // Runs only when the post returned a result, so a failed post leaves the list and
                // the stats as they were.
                await LoadData();
            }
        }

        private void ViewVoucher(Voucher voucher)
        {
        }

        /// <summary>
        /// Only TrangThai and NgayKetThuc decide the result. An explicitly false TrangThai is draft
        /// even when expired; otherwise an end date before now is expired, and everything else is
        /// active.
        /// </summary>
        private string GetVoucherStatus(Voucher voucher)
        {
            if (voucher.TrangThai == false)
                return "draft";
            if (voucher.NgayKetThuc < DateTime.Now.ToLocalTime())
                return "expired";
            return "active";
        }

        /// <summary>
        /// Any value outside the three known statuses falls back to the same grey classes as draft.
        /// </summary>
        private string GetStatusClass(Voucher voucher)
        {
            var status = GetVoucherStatus(voucher);
            return status switch
            {
                "active" => "bg-green-100 text-green-800",
                "expired" => "bg-red-100 text-red-800",
                "draft" => "bg-gray-100 text-gray-800",
                _ => "bg-gray-100 text-gray-800"
            };
        }

        /// <summary>
        /// Same switch as GetStatusClass but returning the badge text, with a separate fallback
        /// label for an unknown status.
        /// </summary>
        private string GetStatusText(Voucher voucher)
        {
            var status = GetVoucherStatus(voucher);
            return status switch
            {
                "active" => "Hoạt động",
                "expired" => "Hết hạn",
                "draft" => "Nháp",
                _ => "Không xác định"
            };
        }

        private int GetUsedCount(Voucher voucher)
        {
            // Treats a null DaSuDung as zero uses, for display, for the stat sums and for the
            // savings sum.
            return voucher.DaSuDung ?? 0;
        }

        private double GetUsagePercentage(Voucher voucher)
        {
            // A zero quantity returns 0 so there is no division by zero.
            var total = voucher.Soluong == 0 ? 0 : voucher.Soluong;
            if (total == 0) return 0;
            var used = GetUsedCount(voucher);
            // Rounded to two decimals. For example, 25 used of 80 gives 31.25.
            return Math.Round((double)used / total * 100, 2);
        }

        private void PreviousPage()
        {
            // Stays on page 1 instead of going to 0.
            if (currentPage > 1)
                currentPage--;
        }

        private void NextPage()
        {
            // Moves forward only while a later page exists, so with 3 pages it stops at 3.
            if (currentPage < totalPages)
                currentPage++;
        }

        private void GoToPage(int page)
        {
            // No bounds check here. The pager only creates buttons for pages 1 through totalPages.
            currentPage = page;
        }

        private void ShowFilterModal()
        {
        }

        /// <summary>
        /// Calls the global Swal.fire function through JS interop to show an info dialog. No file
        /// is produced.
        /// </summary>
        private async void ExportToExcel()
        {
            await JSRuntime.InvokeVoidAsync("Swal.fire", new { icon = "info", title = "Tạm thời chưa hỗ trợ", text = "Chức năng xuất Excel sẽ sớm được cập nhật." });
        }

        /// <summary>
        /// Shows the same kind of info dialog as ExportToExcel. No data is read or changed.
        /// </summary>
        private async void ImportFromExcel()
        {
            await JSRuntime.InvokeVoidAsync("Swal.fire", new { icon = "info", title = "Tạm thời chưa hỗ trợ", text = "Chức năng nhập Excel sẽ sớm được cập nhật." });
        }
    }
}
