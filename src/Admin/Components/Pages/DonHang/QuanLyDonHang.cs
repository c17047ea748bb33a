/*
 * Shows an admin page at "/hoadon" that lists orders, filters them by keyword and status tab,
 * moves each order along a fixed status path, and opens a detail modal. TaiLai is the single
 * loader: it fetches all orders, order lines and customers, builds a per-order line lookup, then
 * applies the keyword and status filters in memory. CapNhatTrangThai and HuyDon change an order,
 * write a status-history entry for each of its lines, adjust stock through ChiTietMonAnService,
 * and then call TaiLai. XemChiTiet fills the selected-order fields and sets showHistory, and
 * BuildRenderTree draws the modal from that shared state.
 */
using Admin.Components.Layout;
using Admin.Service.IService;
using API.Models;
using API.Models.DTO;
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Admin.Components.Pages.DonHang
{
    [Layout(typeof(MainLayout))]
    [Route("/hoadon")]
    public class QuanLyDonHang : ComponentBase
    {
        /// <summary>
        /// Filtered orders shown in the table; null until TaiLai finishes its first run, and the
        /// table treats null like empty.
        /// </summary>
        List<HoaDon> DanhSachHoaDon;
        /// <summary>
        /// All order lines returned by the last TaiLai call; it falls back to an empty list when
        /// the API returns null, so the grouping below never runs on null.
        /// </summary>
        List<HoaDonChiTietDTO> DanhSachChiTiet;
        List<ChiTietMonAnDTO> ChiTietMonAnDTOs = new List<ChiTietMonAnDTO>();
        List<KhachHangDTO> khachHangDTOs = new List<KhachHangDTO>();
        /// <summary>
        /// Order Id mapped to that order's lines, rebuilt on each reload; the table reads it to
        /// total the product count per row.
        /// </summary>
        Dictionary<string, List<HoaDonChiTietDTO>> ChiTietTheoHoaDon = new Dictionary<string, List<HoaDonChiTietDTO>>();
        /// <summary>
        /// Tab labels. "TẤT CẢ" turns the status filter off; every other label is compared exactly,
        /// character for character, with HoaDon.TrangThai, so spelling changes must match the
        /// stored values.
        /// </summary>
        readonly List<string> TrangThaiList = new()
        {
            "TẤT CẢ",
            "Chờ xác nhận",
            "Chờ giao",
            "Vận chuyển", "Đã giao", "Đã thanh toán", "Đã huỷ",
            "Hoàn thành"
        };
        /// <summary>
        /// Order shown in the modal; it is taken from the current DanhSachHoaDon and may be null,
        /// which is why the modal reads it with ?. everywhere.
        /// </summary>
        HoaDon selectedHoaDon;
        /// <summary>
        /// History of the selected order, sorted newest first by XemChiTiet.
        /// </summary>
        List<LichSuTrangThai> selectedLichSu = new List<LichSuTrangThai>();
        /// <summary>
        /// Keyed by order-line Id, not by history entry; each value holds the one dish DTO that the
        /// line points to, with SoLuongDat set to the line's quantity.
        /// </summary>
        Dictionary<Guid, List<ChiTietMonAnDTO>> MonAnTheoLichSu = new Dictionary<Guid, List<ChiTietMonAnDTO>>();
        /// <summary>
        /// Lines of the order that was last viewed, confirmed or cancelled; the status methods
        /// reuse it to write one history entry per line.
        /// </summary>
        List<HoaDonChiTietDTO> selectedChiTiet;
        /// <summary>
        /// Search text bound to the input box; it only takes effect the next time TaiLai runs, from
        /// the reload button or a tab click.
        /// </summary>
        string TuKhoa;
        /// <summary>
        /// Selected status tab; it stays null until a tab is clicked, which means no status filter
        /// and no highlighted tab.
        /// </summary>
        string TrangThai;
        /// <summary>
        /// Controls whether the detail modal is rendered; XemChiTiet sets it and the close button
        /// clears it.
        /// </summary>
        bool showHistory;
        /// <summary>
        /// Converts ChiTietMonAnDTO into the ChiTietMonAn entity before stock changes are sent with
        /// PUT.
        /// </summary>
        [Inject]
        private IMapper _mapper { get; set; }

        [Inject]
        private IKhachHangService KhachHangService { get; set; } = null!;

        /// <summary>
        /// Used for the browser confirm and alert dialogs that guard and report status changes.
        /// </summary>
        [Inject]
        private IJSRuntime JS { get; set; } = null!;

        [Inject]
        IApiService ApiService { get; set; } = null!;
        [Inject]
        IHoaDonService HoaDonService { get; set; } = null!;
        [Inject]
        IChiTietMonAnService ChiTietMonAnService { get; set; } = null!;
        [Inject]
        IHoaDonChiTietService ChiTietHoaDonService { get; set; } = null!;

        /// <summary>
        /// Builds the markup by hand with RenderTreeBuilder. Sequence numbers are fixed literals
        /// per source location, so Blazor's diff can match elements between renders; inside loops
        /// the same numbers repeat on each pass, which is expected, but they must not be renumbered
        /// based on runtime values.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link href=\"css/HoaDon.css\" rel=\"stylesheet\">\r\n\r\n");
            builder.AddMarkupContent(1, "<h2 class=\"text-xl font-semibold mb-4\">Quản lý đơn hàng</h2>\r\n\r\n\r\n");

            // Tìm kiếm
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "search-row");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "placeholder", "Tìm kiếm...");
            // One-way value plus the oninput binder below keeps TuKhoa updated on every keystroke;
            // SetUpdatesAttributeName tells the renderer that the event changes the "value"
            // attribute.
            builder.AddAttribute(6, "value", BindConverter.FormatValue(TuKhoa));
            builder.AddAttribute(7, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => TuKhoa = value, TuKhoa));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n    ");
            builder.OpenElement(9, "button");
            // Reloads from the server, and this is also how a new search keyword gets applied.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TaiLai()));
            builder.AddMarkupContent(11, "Tải lại");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n\r\n\r\n");

            // Tab trạng thái
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tabs");
            // Renders one button per label; an item is marked "active" only when it equals
            // TrangThai exactly.
            foreach (var trangThaiItem in TrangThaiList)
            {
                builder.OpenElement(15, "button");
                builder.AddAttribute(16, "class", TrangThai == trangThaiItem ? "active" : "");
                // The foreach variable is a new variable on each pass, so each button's lambda
                // passes its own label.
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LocTheoTrangThai(trangThaiItem)));
                builder.AddContent(18, trangThaiItem);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(19, "\r\n\r\n\r\n");

            // Bảng hoá đơn
            builder.OpenElement(20, "table");
            builder.AddAttribute(21, "class", "table-auto w-full text-sm");
            builder.AddMarkupContent(22, "<thead><tr class=\"bg-gray-100\"><th class=\"p-2\">#</th>\r\n            <th class=\"p-2\">Mã đơn</th>\r\n            <th class=\"p-2\">Tổng SP</th>\r\n            <th class=\"p-2\">Tổng tiền</th>\r\n            <th class=\"p-2\">Khách hàng</th>\r\n            <th class=\"p-2\">Ngày tạo</th>\r\n            <th class=\"p-2\">Loại</th>\r\n            <th class=\"p-2\">Trạng thái</th>\r\n            <th class=\"p-2\">Hành động</th></tr></thead>\r\n    ");
            builder.OpenElement(23, "tbody");
            // A null or empty list falls through to the single placeholder row, whose colspan of 9
            // matches the nine header cells.
            if (DanhSachHoaDon?.Any() ?? false)
            {
                // Running row number, starting at 1 for each render and counting rows in the
                // current filtered order.
                int stt = 1;
                foreach (var hoaDon in DanhSachHoaDon)
                {
                    // Orders without any lines give null here, so the product count becomes 0
                    // instead of throwing; for example, lines with Soluong 2 and 3 show 5.
                    var chiTiet = ChiTietTheoHoaDon.GetValueOrDefault(hoaDon.Id);
                    int tongSp = chiTiet != null ? chiTiet.Sum(c => c.Soluong) : 0;

                    builder.OpenElement(24, "tr");
                    builder.AddAttribute(25, "class", "border-b");

                    builder.OpenElement(26, "td");
                    builder.AddAttribute(27, "class", "p-2");
                    builder.AddContent(28, stt);
                    builder.CloseElement();
                    builder.AddMarkupContent(29, "\r\n                    ");

                    builder.OpenElement(30, "td");
                    builder.AddAttribute(31, "class", "p-2");
                    builder.AddContent(32, hoaDon.Id);
                    builder.CloseElement();
                    builder.AddMarkupContent(33, "\r\n                    ");

                    builder.OpenElement(34, "td");
                    builder.AddAttribute(35, "class", "p-2");
                    builder.AddContent(36, tongSp);
                    builder.CloseElement();
                    builder.AddMarkupContent(37, "\r\n                    ");

                    builder.OpenElement(38, "td");
                    builder.AddAttribute(39, "class", "p-2");
                    // "N0" adds group separators and drops decimals using the current culture;
                    // under en-US, 150000 shows as "150,000", followed by " đ".
                    builder.AddContent(40, hoaDon.TongTien.ToString("N0"));
                    builder.AddMarkupContent(41, " đ");
                    builder.CloseElement();
                    builder.AddMarkupContent(42, "\r\n                    ");

                    builder.OpenElement(43, "td");
                    builder.AddAttribute(44, "class", "p-2");
                    // Shows the customer's full name, or "Khách lẻ" when no loaded customer has
                    // this Id.
                    builder.AddContent(45, KhachHang(hoaDon.KhachHangId));
                    builder.CloseElement();
                    builder.AddMarkupContent(46, "\r\n                    ");

                    builder.OpenElement(47, "td");
                    builder.AddAttribute(48, "class", "p-2");
                    builder.AddContent(49, hoaDon.NgayTao.ToString("dd/MM/yyyy HH:mm"));
                    builder.CloseElement();
                    builder.AddMarkupContent(50, "\r\n                    ");

                    builder.OpenElement(51, "td");
                    builder.AddAttribute(52, "class", "p-2");
                    builder.AddContent(53, hoaDon.LoaiHoaDon);
                    builder.CloseElement();
                    builder.AddMarkupContent(54, "\r\n                    ");

                    builder.OpenElement(55, "td");
                    builder.AddAttribute(56, "class", "p-2");
                    builder.OpenElement(57, "span");
                    // The badge colour comes from GetBadgeClass, so an unknown status still gets a
                    // gray badge.
                    builder.AddAttribute(58, "class", "badge " + GetBadgeClass(hoaDon.TrangThai));
                    builder.AddContent(59, hoaDon.TrangThai);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(60, "\r\n                    ");

                    // Hành động theo trạng thái
                    builder.OpenElement(61, "td");
                    builder.AddAttribute(62, "class", "p-2 space-x-1");
                    // Buttons depend on the stored status and follow the path Chờ xác nhận → Chờ
                    // giao → Vận chuyển → Đã giao → Đã thanh toán → Hoàn thành. Cancel is offered
                    // only in the first two states, and any status outside the list shows "---".
                    switch (hoaDon.TrangThai)
                    {
                        case "Chờ xác nhận":
                            builder.OpenElement(63, "button");
                            // The lambda captures this row's hoaDon, so each "Xem" button opens
                            // its own order.
                            builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => XemChiTiet(hoaDon.Id)));
                            builder.AddAttribute(65, "class", "btn-view");
                            builder.AddContent(66, "Xem");
                            builder.CloseElement();
                            builder.AddMarkupContent(67, "\r\n                            ");
                            builder.OpenElement(68, "button");
                            // Confirming moves the order to "Chờ giao"; CapNhatTrangThai deducts
                            // stock at this step because the current status is "Chờ xác nhận".
                            builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CapNhatTrangThai(hoaDon.Id, "Chờ giao")));
                            builder.AddAttribute(70, "class", "btn-action");
                            builder.AddMarkupContent(71, "Xác nhận");
                            builder.CloseElement();
                            builder.AddMarkupContent(72, "\r\n                            ");
                            builder.OpenElement(73, "button");
                            // HuyDon restores stock only when the order was already in "Chờ giao".
                            builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HuyDon(hoaDon.Id)));
                            builder.AddAttribute(75, "class", "btn-danger");
                            builder.AddMarkupContent(76, "Huỷ đơn");
                            builder.CloseElement();
                            break;
                        case "Chờ giao":
                            builder.OpenElement(77, "button");
                            builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => XemChiTiet(hoaDon.Id)));
                            builder.AddAttribute(79, "class", "btn-view");
                            builder.AddContent(80, "Xem");
                            builder.CloseElement();
                            builder.AddMarkupContent(81, "\r\n                            ");
                            builder.OpenElement(82, "button");
                            builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CapNhatTrangThai(hoaDon.Id, "Vận chuyển")));
                            builder.AddAttribute(84, "class", "btn-action");
                            builder.AddMarkupContent(85, "Giao hàng");
                            builder.CloseElement();
                            builder.AddMarkupContent(86, "\r\n                            ");
                            builder.OpenElement(87, "button");
                            builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HuyDon(hoaDon.Id)));
                            builder.AddAttribute(89, "class", "btn-danger");
                            builder.AddMarkupContent(90, "Huỷ đơn");
                            builder.CloseElement();
                            break;
                        case "Vận chuyển":
                            builder.OpenElement(91, "button");
                            builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => XemChiTiet(hoaDon.Id)));
                            builder.AddAttribute(93, "class", "btn-view");
                            builder.AddContent(94, "Xem");
                            builder.CloseElement();
                            builder.AddMarkupContent(95, "\r\n                            ");
                            builder.OpenElement(96, "button");
                            // When the history already holds "Đã thanh toán", CapNhatTrangThai
                            // jumps this order straight to "Hoàn thành" instead of stopping at "Đã
                            // giao".
                            builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CapNhatTrangThai(hoaDon.Id, "Đã giao")));
                            builder.AddAttribute(98, "class", "btn-action");
                            builder.AddMarkupContent(99, "Đã giao");
                            builder.CloseElement();
                            break;
                        case "Đã giao":
                            builder.OpenElement(100, "button");
                            builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => XemChiTiet(hoaDon.Id)));
                            builder.AddAttribute(102, "class", "btn-view");
                            builder.AddContent(103, "Xem");
                            builder.CloseElement();
                            builder.AddMarkupContent(104, "\r\n                            ");
                            builder.OpenElement(105, "button");
                            builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CapNhatTrangThai(hoaDon.Id, "Đã thanh toán")));
                            builder.AddAttribute(107, "class", "btn-action");
                            builder.AddMarkupContent(108, "Thanh toán");
                            builder.CloseElement();
                            break;
                        case "Đã thanh toán":
                            builder.OpenElement(109, "button");
                            builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => XemChiTiet(hoaDon.Id)));
                            builder.AddAttribute(111, "class", "btn-view");
                            builder.AddContent(112, "Xem");
                            builder.CloseElement();
                            builder.AddMarkupContent(113, "\r\n                            ");
                            builder.OpenElement(114, "button");
                            builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CapNhatTrangThai(hoaDon.Id, "Hoàn thành")));
                            builder.AddAttribute(116, "class", "btn-action");
                            builder.AddMarkupContent(117, "Hoàn thành");
                            builder.CloseElement();
                            break;
                        case "Hoàn thành":
                            builder.OpenElement(118, "button");
                            builder.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => XemChiTiet(hoaDon.Id)));
                            builder.AddAttribute(120, "class", "btn-view");
                            builder.AddContent(121, "Xem");
                            builder.CloseElement();
                            break;
                        case "Đã huỷ":
                            // Cancelled orders get a text label only, with no view button.
                            builder.AddMarkupContent(122, "<span class=\"text-red-500 italic\">Đã huỷ</span>");
                            break;
                        default:
                            builder.AddMarkupContent(123, "<span class=\"text-gray-400 italic\">---</span>");
                            break;
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    // Incremented only after a row is fully written, so numbering matches the
                    // visible row order.
                    stt++;
                }
            }
            else
            {
                builder.AddMarkupContent(124, "<tr><td colspan=\"9\" class=\"text-center text-gray-500 p-4\">Chưa có dữ liệu</td></tr>");
            }
            builder.CloseElement();
            builder.CloseElement();

            // Chi tiết đơn hàng
            if (showHistory)
            {
                // The modal is drawn only while showHistory is true; XemChiTiet fills
                // selectedHoaDon, selectedChiTiet, selectedLichSu and MonAnTheoLichSu before
                // setting it.
                builder.OpenElement(125, "div");
                builder.AddAttribute(126, "class", "modal-overlay");
                builder.OpenElement(127, "div");
                builder.AddAttribute(128, "class", "modal1");

                builder.OpenElement(129, "div");
                builder.AddAttribute(130, "class", "modal-header");
                builder.OpenElement(131, "h3");
                builder.AddMarkupContent(132, "Chi tiết đơn hàng #");
                builder.AddContent(133, selectedHoaDon?.Id);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(134, "\r\n\r\n            \r\n            ");

                builder.OpenElement(135, "div");
                builder.AddAttribute(136, "class", "order-info-grid");

                builder.OpenElement(137, "div");
                builder.AddAttribute(138, "class", "info-card");
                builder.AddMarkupContent(139, "<h4>Khách hàng</h4>\r\n                    ");
                builder.OpenElement(140, "div");
                builder.AddAttribute(141, "class", "info-value");
                // With a null order, the null Id is passed, which normally gives "Khách lẻ".
                builder.AddContent(142, KhachHang(selectedHoaDon?.KhachHangId));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(143, "\r\n\r\n                ");

                builder.OpenElement(144, "div");
                builder.AddAttribute(145, "class", "info-card");
                builder.AddMarkupContent(146, "<h4>Ngày đặt</h4>\r\n                    ");
                builder.OpenElement(147, "div");
                builder.AddAttribute(148, "class", "info-value");
                builder.AddContent(149, selectedHoaDon?.NgayTao.ToString("dd/MM/yyyy"));
                builder.CloseElement();
                builder.AddMarkupContent(150, "\r\n                    ");
                builder.OpenElement(151, "div");
                builder.AddAttribute(152, "class", "info-secondary");
                builder.AddContent(153, selectedHoaDon?.NgayTao.ToString("HH:mm"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(154, "\r\n\r\n                ");

                builder.OpenElement(155, "div");
                builder.AddAttribute(156, "class", "info-card");
                builder.AddMarkupContent(157, "<h4>Loại đơn hàng</h4>\r\n                    ");
                builder.OpenElement(158, "div");
                builder.AddAttribute(159, "class", "info-value");
                builder.AddContent(160, selectedHoaDon?.LoaiHoaDon);
                builder.CloseElement();
                builder.AddMarkupContent(161, "\r\n                    ");
                builder.OpenElement(162, "div");
                builder.AddAttribute(163, "class", "info-secondary");
                // Only the exact value "Online" gets the online label; anything else, including a
                // null order, shows "Tại quầy".
                builder.AddContent(164, selectedHoaDon?.LoaiHoaDon == "Online" ? "Đặt hàng trực tuyến" : "Tại quầy");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(165, "\r\n\r\n                ");

                builder.OpenElement(166, "div");
                builder.AddAttribute(167, "class", "info-card");
                builder.AddMarkupContent(168, "<h4>Trạng thái</h4>\r\n                    ");
                builder.OpenElement(169, "div");
                builder.AddAttribute(170, "class", "info-value");
                builder.OpenElement(171, "span");
                builder.AddAttribute(172, "class", "badge " + GetBadgeClass(selectedHoaDon?.TrangThai));
                builder.AddContent(173, selectedHoaDon?.TrangThai);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.AddMarkupContent(174, "\r\n\r\n\r\n            ");

                builder.OpenElement(175, "div");
                builder.AddAttribute(176, "class", "total-summary");
                builder.OpenElement(177, "div");
                builder.AddAttribute(178, "class", "total-amount");
                builder.AddContent(179, selectedHoaDon?.TongTien.ToString("N0"));
                builder.AddMarkupContent(180, " đ");
                builder.CloseElement();
                builder.AddMarkupContent(181, "\r\n                ");
                builder.AddMarkupContent(182, "<div class=\"total-label\">Tổng giá trị đơn hàng</div>");
                builder.CloseElement();

                // The header count sums line quantities from selectedChiTiet, while the list below
                // comes from MonAnTheoLichSu, so a line whose dish is not found is counted here
                // but not listed.
                if (selectedChiTiet?.Any() ?? false)
                {
                    // For example, two lines with quantities 1 and 3 give "Chi tiết món ăn (4
                    // món)".
                    int tongMon = selectedChiTiet.Sum(ct => ct.Soluong);
                    builder.OpenElement(183, "h4");
                    builder.AddAttribute(184, "class", "section-title");
                    builder.AddMarkupContent(185, "Chi tiết món ăn (");
                    builder.AddContent(186, tongMon);
                    builder.AddMarkupContent(187, " món)");
                    builder.CloseElement();
                    builder.AddMarkupContent(188, "\r\n                ");

                    builder.OpenElement(189, "div");
                    builder.AddAttribute(190, "class", "items-list");
                    // Flattens the per-line dish lists into one sequence; each list holds a single
                    // dish, so there is one row per matched line.
                    foreach (var monAn in MonAnTheoLichSu.Values.SelectMany(x => x))
                    {
                        builder.OpenElement(191, "div");
                        builder.AddAttribute(192, "class", "item-row");

                        builder.OpenElement(193, "img");
                        // Falls back to the default image when the dish has no image list, its
                        // first image is null, or that image's path is empty.
                        builder.AddAttribute(194, "src", string.IsNullOrEmpty(monAn.DanhSachAnh?.FirstOrDefault()?.DuongDan)
                            ? "/images/default-food.jpg"
                            : monAn.DanhSachAnh.First().DuongDan);
                        builder.AddAttribute(195, "alt", monAn.MonAnId);
                        builder.AddAttribute(196, "class", "item-image");
                        builder.CloseElement();
                        builder.AddMarkupContent(197, "\r\n\r\n                            ");

                        builder.OpenElement(198, "div");
                        builder.AddAttribute(199, "class", "item-info item-info-badges");
                        builder.OpenElement(200, "div");
                        builder.AddAttribute(201, "class", "item-name");
                        builder.AddContent(202, monAn.Ten);
                        builder.CloseElement();
                        builder.AddMarkupContent(203, "\r\n                                ");
                        builder.OpenElement(204, "div");
                        builder.AddAttribute(205, "class", "item-name");
                        builder.AddContent(206, monAn.LoaiVi);
                        builder.CloseElement();
                        builder.AddMarkupContent(207, "\r\n                                ");
                        builder.OpenElement(208, "div");
                        builder.AddAttribute(209, "class", "item-name");
                        builder.AddContent(210, monAn.KichCo);
                        builder.CloseElement();
                        builder.AddMarkupContent(211, "\r\n                                ");
                        builder.OpenElement(212, "div");
                        builder.AddAttribute(213, "class", "item-name");
                        builder.AddContent(214, monAn.NguyenLieu);
                        builder.CloseElement();
                        builder.AddMarkupContent(215, "\r\n                                ");
                        builder.OpenElement(216, "div");
                        builder.AddAttribute(217, "class", "item-details");
                        builder.AddContent(218, monAn.Mota);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(219, "\r\n\r\n                            ");

                        builder.OpenElement(220, "div");
                        builder.AddAttribute(221, "class", "item-quantity");
                        builder.AddContent(222, "x ");
                        // SoLuongDat is the ordered quantity that XemChiTiet copies from the order
                        // line, not the stock level.
                        builder.AddContent(223, monAn.SoLuongDat);
                        builder.CloseElement();
                        builder.AddMarkupContent(224, "\r\n                            ");

                        builder.OpenElement(225, "div");
                        builder.AddAttribute(226, "class", "item-price");
                        builder.AddContent(227, monAn.Gia.ToString("N0"));
                        builder.AddMarkupContent(228, " đ");
                        builder.CloseElement();

                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                builder.AddMarkupContent(229, "<h4 class=\"section-title\">Lịch sử trạng thái</h4>");
                if (selectedLichSu?.Any() ?? false)
                {
                    builder.OpenElement(230, "div");
                    builder.AddAttribute(231, "class", "history-timeline");
                    // Keeps only the newest entry per status and then sorts those newest first.
                    // For example, "Chờ giao" at 09:00 and 10:00 plus "Vận chuyển" at 11:00 show
                    // as Vận chuyển 11:00, then Chờ giao 10:00.
                    var lichSuMoiNhat = selectedLichSu
                        .GroupBy(x => x.TrangThai)
                        .Select(g => g.OrderByDescending(x => x.ThoiGian).First())
                        .OrderByDescending(x => x.ThoiGian);
                    foreach (var lichSu in lichSuMoiNhat)
                    {
                        builder.OpenElement(232, "div");
                        builder.AddAttribute(233, "class", "history-item");
                        builder.OpenElement(234, "div");
                        builder.AddAttribute(235, "class", "history-status");
                        builder.AddContent(236, lichSu.TrangThai);
                        builder.CloseElement();
                        builder.AddMarkupContent(237, "\r\n                            ");
                        builder.OpenElement(238, "div");
                        builder.AddAttribute(239, "class", "history-time");
                        builder.AddContent(240, lichSu.ThoiGian.ToString("dd/MM/yyyy - HH:mm"));
                        builder.CloseElement();
                        // The reason block is left out entirely when LyDo is null or empty.
                        if (!string.IsNullOrEmpty(lichSu.LyDo))
                        {
                            builder.OpenElement(241, "div");
                            builder.AddAttribute(242, "class", "history-reason");
                            builder.AddContent(243, lichSu.LyDo);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(244, "<div class=\"empty-state\"><div style=\"font-size: 48px; color: #dee2e6; margin-bottom: 16px;\">📋</div>\r\n                    <p>Chưa có lịch sử trạng thái</p></div>");
                }

                builder.OpenElement(245, "button");
                builder.AddAttribute(246, "class", "btn-close1");
                // Closing only hides the modal; the selected fields keep their values until the
                // next XemChiTiet call.
                builder.AddAttribute(247, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showHistory = false));
                builder.AddMarkupContent(248, "Đóng");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Looks up the customer by Id in the list loaded by TaiLai and returns HoTen of the first
        /// match; no match, including a null Id, gives "Khách lẻ".
        /// </summary>
        string KhachHang(string khId)
        {
            if (khachHangDTOs.Find(x => x.Id == khId) != null)
            {
                return khachHangDTOs.Find(x => x.Id == khId).HoTen;
            }
            return "Khách lẻ";
        }
        /// <summary>
        /// The first load runs through the same path as the reload button, with no keyword and no
        /// status filter.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await TaiLai();
        }
        /// <summary>
        /// Fetches orders, all order lines and customers, in that order, then rebuilds the
        /// per-order line lookup. The keyword matches the order's KhachHang.NguoiDung.Ten without
        /// regard to case, and an order without a loaded customer or user is dropped when a keyword
        /// is set. The status filter runs after the keyword filter.
        /// </summary>
        private async Task TaiLai()
        {
            var allHoaDon = await ApiService.GetAsync<List<HoaDon>>("HoaDon");
            DanhSachChiTiet = await ApiService.GetAsync<List<HoaDonChiTietDTO>>("HoaDonChiTiet")
                                 ?? new List<HoaDonChiTietDTO>();
            var kh = await KhachHangService.GetAll();
            // A null customer result becomes an empty list, so KhachHang falls back to "Khách lẻ"
            // for every row.
            khachHangDTOs = kh ?? new List<KhachHangDTO>();
            // Grouping by HoaDonId gives unique keys, so ToDictionary cannot hit a duplicate key;
            // an order with no lines simply has no entry.
            ChiTietTheoHoaDon = DanhSachChiTiet
                .GroupBy(ct => ct.HoaDonId)
                .ToDictionary(
                    g => g.Key,
                    g => g.ToList()
                );
            DanhSachHoaDon = allHoaDon?
            .Where(hd => string.IsNullOrEmpty(TuKhoa) ||
                        (hd.KhachHang?.NguoiDung?.Ten.Contains(TuKhoa, StringComparison.OrdinalIgnoreCase) ?? false))
            .ToList();

            // An empty or null TrangThai and "TẤT CẢ" both mean every status is shown.
            if (!string.IsNullOrEmpty(TrangThai) && TrangThai != "TẤT CẢ")
            {
                DanhSachHoaDon = DanhSachHoaDon.Where(hd => hd.TrangThai == TrangThai).ToList();
            }
        }



        /// <summary>
        /// Saves the tab and reloads from the server instead of filtering the current list, so the
        /// keyword typed so far is applied too.
        /// </summary>
        private async Task LocTheoTrangThai(string tt)
        {
            TrangThai = tt;
            await TaiLai();
        }
        /// <summary>
        /// Maps a status to a CSS class; null or unknown values go to "badge-gray", and several
        /// statuses share a colour on purpose.
        /// </summary>
        private string GetBadgeClass(string status)
        {
            return status switch
            {
                "Hoàn thành" => "badge-purple",
                "Chờ xác nhận" => "badge-blue",
                "Chờ giao" => "badge-orange",
                "Vận chuyển" => "badge-blue",
                "Đã giao" => "badge-green",
                "Đã thanh toán" => "badge-green",
                "Đã huỷ" => "badge-red",
                _ => "badge-gray"
            };
        }
        /// <summary>
        /// Asks for confirmation, reloads the order by Id, saves it as "Đã huỷ", returns stock if
        /// needed, writes a "Đã huỷ" history entry for each line, and reloads the list. Declining
        /// the dialog or a missing order leaves everything unchanged.
        /// </summary>
        private async Task HuyDon(string hoaDonId)
        {
            var confirm = await JS.InvokeAsync<bool>("confirm", "Bạn có chắc muốn huỷ đơn hàng này không?");
            if (confirm)
            {
                var hoaDon = await ApiService.GetbyId<HoaDon, string>(hoaDonId, "HoaDon");
                if (hoaDon != null)
                {
                    // The flag must be read before the status is overwritten on the next line.
                    var daTruKho = hoaDon.TrangThai == "Chờ giao"; // tồn kho đã trừ khi xác nhận
                    hoaDon.TrangThai = "Đã huỷ";
                    // PutAsync reports success as a bool; it decides below whether stock is
                    // returned.
                    var daHuy = await ApiService.PutAsync("HoaDon", hoaDon);
                    selectedChiTiet = await ChiTietHoaDonService.GetChiTiet(hoaDonId);
                    // Stock is returned only when it was deducted and the cancellation was saved,
                    // so a failed save does not add stock twice.
                    if (daTruKho && daHuy) await HoanKho(selectedChiTiet);
                    foreach (var item in selectedChiTiet)
                    {
                        // History is written per order line, not per order, with a fixed source
                        // label.
                        await HoaDonService.LichSuTrangThai(item.Id, "Đã huỷ", "Bán Hàng Online");
                    }
                    // The list is reloaded so the row shows its new status and buttons.
                    await TaiLai(); // reload danh sách
                }
            }
        }
        /// <summary>
        /// Runs after a browser confirmation; it reloads the order and its lines, deducts stock if
        /// the order is still "Chờ xác nhận", then saves the new status and writes a history entry
        /// per line. Declining, a missing order, or a failed stock step returns early without
        /// changing the status.
        /// </summary>
        private async Task CapNhatTrangThai(string hoaDonId, string trangThaiMoi)
        {
            var confirm = await JS.InvokeAsync<bool>("confirm", "Bạn có chắc muốn xác nhận đơn hàng này không?");
            if (!confirm) return;
            var hoaDon = await ApiService.GetbyId<HoaDon, string>(hoaDonId, "HoaDon");
            if (hoaDon == null) return;

            // The lines are loaded before any branch because the stock step and every history loop
            // below use them.
            selectedChiTiet = await ChiTietHoaDonService.GetChiTiet(hoaDonId);

            // Xử lý tồn kho khi xác nhận đơn
            if (hoaDon.TrangThai == "Chờ xác nhận")
            {
                // Collects the lines whose deduction was saved, so that a later failure can undo
                // exactly those.
                var daTru = new List<HoaDonChiTietDTO>();
                foreach (var item in selectedChiTiet)
                {
                    // The dish list is fetched again for each line before the stock of that line's
                    // dish is checked.
                    var monAn = await ChiTietMonAnService.GetAll();
                    var monAnChiTiet = monAn.FirstOrDefault(x => x.Id == item.ChiTietMonAnId);
                    // A line whose dish Id is not found is skipped: nothing is deducted and it is
                    // not added to daTru.
                    if (monAnChiTiet != null)
                    {
                        // Insufficient stock undoes earlier deductions and stops. For example, A
                        // needs 2 with 5 in stock and B needs 4 with 3: A drops to 3, B fails, and
                        // HoanKho puts A back to 5.
                        if (monAnChiTiet.Soluong < item.Soluong)
                        {
                            await HoanKho(daTru);
                            await JS.InvokeVoidAsync("alert",
                                $"Sản phẩm {monAnChiTiet.Ten} không đủ số lượng. Còn {monAnChiTiet.Soluong}, cần {item.Soluong}");
                            return;
                        }
                        monAnChiTiet.Soluong -= item.Soluong;
                        // The DTO is mapped to the entity type before the PUT; a false result
                        // triggers the same rollback as a stock shortage.
                        var res = await ApiService.PutAsync("ChiTietMonAn", _mapper.Map<ChiTietMonAn>(monAnChiTiet));
                        if (!res)
                        {
                            await HoanKho(daTru);
                            await JS.InvokeVoidAsync("alert",
                                $"Cập nhật tồn kho cho {monAnChiTiet.Ten} thất bại!");
                            return;
                        }
                        // A line is added only after its PUT succeeds, so the rollback never
                        // returns stock that was not taken.
                        daTru.Add(item);
                    }
                }
            }

            // Đã giao → Hoàn thành nếu đã thanh toán
            if (trangThaiMoi == "Đã giao")
            {
                // Looks for a "Đã thanh toán" entry in the order's history to decide whether
                // delivery also completes the order.
                var daThanhToan = (await HoaDonService.GetLichSu(hoaDonId)).Where(x => x.TrangThai == "Đã thanh toán");
                if (daThanhToan.Any())
                {
                    // The order is saved straight as "Hoàn thành", but each line gets both a "Đã
                    // giao" and a "Hoàn thành" history entry, in that order.
                    hoaDon.TrangThai = "Hoàn thành";
                    await ApiService.PutAsync("HoaDon", hoaDon);
                    foreach (var item in selectedChiTiet)
                    {
                        await HoaDonService.LichSuTrangThai(item.Id, trangThaiMoi, "Bán Hàng Online");
                        await HoaDonService.LichSuTrangThai(item.Id, "Hoàn thành", "Bán Hàng Online");
                    }
                    await TaiLai();
                    // Returns here so the normal update below does not overwrite "Hoàn thành" with
                    // "Đã giao".
                    return;
                }
            }

            // Cập nhật trạng thái thường
            hoaDon.TrangThai = trangThaiMoi;
            // The normal path saves the requested status as given.
            await ApiService.PutAsync("HoaDon", hoaDon);
            foreach (var item in selectedChiTiet)
            {
                // Each line gets one history entry for the new status.
                await HoaDonService.LichSuTrangThai(item.Id, trangThaiMoi, "Bán Hàng Online");
            }
            await TaiLai();



        }
        // Trả lại tồn kho đã trừ cho các món của đơn
        private async Task HoanKho(List<HoaDonChiTietDTO> chiTiets)
        {
            // Fetches the dish list once and then adds each line's quantity back to its dish.
            // Lines whose dish is not found are skipped, and an empty list sends no PUT.
            var monAn = await ChiTietMonAnService.GetAll();
            foreach (var item in chiTiets)
            {
                var monAnChiTiet = monAn.FirstOrDefault(x => x.Id == item.ChiTietMonAnId);
                if (monAnChiTiet == null) continue;
                monAnChiTiet.Soluong += item.Soluong;
                // Each restored dish is saved on its own; with three lines, three separate PUTs go
                // out.
                await ApiService.PutAsync("ChiTietMonAn", _mapper.Map<ChiTietMonAn>(monAnChiTiet));
            }
        }
        private async Task XemChiTiet(string hoaDonId)
        {
            // The order is taken from the currently loaded list rather than fetched again, so the
            // modal shows the values from the last reload.
            selectedHoaDon = DanhSachHoaDon.FirstOrDefault(x => x.Id == hoaDonId);
            var ls = await HoaDonService.GetLichSu(hoaDonId);
            // A null history result becomes an empty list, so the modal shows its empty state
            // instead of failing.
            selectedLichSu =
            ls?.OrderByDescending(ls => ls.ThoiGian).ToList()
            ?? new List<LichSuTrangThai>();

            selectedChiTiet = await ChiTietHoaDonService.GetChiTiet(hoaDonId);
            var chiTietMonAn = await ChiTietMonAnService.GetAll();
            // Cleared first so dishes from a previously viewed order do not remain in the modal.
            MonAnTheoLichSu.Clear();
            foreach (var hoaDonCt in selectedChiTiet)
            {
                var monAnChiTiet = chiTietMonAn.FirstOrDefault(ct => ct.Id == hoaDonCt.ChiTietMonAnId);
                if (monAnChiTiet != null)
                {
                    // Copies the line's ordered quantity onto the dish DTO so the modal can show
                    // "x N" next to the dish.
                    monAnChiTiet.SoLuongDat = hoaDonCt.Soluong;
                    MonAnTheoLichSu[hoaDonCt.Id] = new List<ChiTietMonAnDTO> { monAnChiTiet };

                }
            }

            // Set last, so the modal renders only after all of its data has been loaded.
            showHistory = true;
        }

    }

}
