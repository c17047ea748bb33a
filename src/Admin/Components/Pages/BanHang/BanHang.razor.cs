/*
 * A Blazor point-of-sale page that keeps up to five in-progress counter orders as tabs, draws all
 * of its markup by hand in BuildRenderTree, and writes the order list and selected index to
 * browser local storage after most edits. OnInitializedAsync loads the address tree, vouchers and
 * sellable product variants, then restores saved orders and drops lines whose variant is no longer
 * sellable. ThanhToan validates the current order and then either calls ConfirmOrder directly for
 * cash or redirects to a VNPay payment URL for QR. When a stored "status" value reads "success" at
 * startup, the restored current order is confirmed. SwitchOrder must run whenever the current tab
 * changes, because the cached voucher, payment method and address fields are copied from the
 * active order there. A timer removes orders older than ten minutes.
 */
using Admin.Service.IService;
using API.Models;
using API.Models.DTO;
using API.Models.ViewModels.BanHang;
using API.HeThong;
using API.HeThong.IHeThong;

using AutoMapper;
using Blazored.LocalStorage;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
namespace Admin.Components.Pages.BanHang
{
    /// <summary>
    /// The page is served at /banhang inside MainLayout. There is no .razor markup behind it, so
    /// every element and event binding is emitted in BuildRenderTree.
    /// </summary>
    [Layout(typeof(Admin.Components.Layout.MainLayout))]
    [Route("/banhang")]
    public class BanHang : ComponentBase, IDisposable
    {
        /// <summary>
        /// Used only by ThanhToanVnPay, to build the payment URL the browser is sent to.
        /// </summary>
        [Inject]
        private IVnPayService vnPayService { get; set; }
        /// <summary>
        /// Used only to record a status-history entry for each posted invoice detail line.
        /// </summary>
        [Inject] private IHoaDonService HoaDonService { get; set; }

        /// <summary>
        /// Holds the keys "banhang_orders", "banhang_currentIndex" and "status", which are read in
        /// OnInitializedAsync and written by SaveOrdersToStorage.
        /// </summary>
        [Inject] private ILocalStorageService LocalStorage { get; set; }

        /// <summary>
        /// Converts the DTOs built on this page into the entity types that apiService posts, and
        /// converts a created KhachHang back into a DTO.
        /// </summary>
        [Inject]
        private IMapper _mapper { get; set; }

        /// <summary>
        /// Generic REST client. Each call names its resource with a string such as "HoaDon" or
        /// "ChiTietMonAn".
        /// </summary>
        [Inject]
        private IApiService apiService { get; set; }

        /// <summary>
        /// Used for SweetAlert dialogs through Swal.fire, for reading the employee id from
        /// localStorage, and for an eval that clears the voucher input.
        /// </summary>
        [Inject]
        private IJSRuntime JS { get; set; }

        /// <summary>
        /// Parses the province file into a three-level tree whose nodes expose child lists through
        /// Con.
        /// </summary>
        [Inject]
        private IXuLyDiaChi xuLyDiaChi { get; set; }

        /// <summary>
        /// Supplies the full list of product variants once, at initialisation.
        /// </summary>
        [Inject]
        private IChiTietMonAnService ChiTietMonAnService { get; set; }

        /// <summary>
        /// Performs the forced full-page navigation to the payment URL.
        /// </summary>
        [Inject]
        private NavigationManager Nav { get; set; }
        /// <summary>
        /// The open order tabs. CreateOrder caps them at five, the timer prunes them, and they are
        /// serialised whole to local storage.
        /// </summary>
        private List<Order> Orders = new();
        /// <summary>
        /// Sellable variants, fixed at initialisation: only those with stock of at least 1, an
        /// active flag, and an active parent dish. ThanhToan checks stock against this list and
        /// restored orders are pruned by it.
        /// </summary>
        private List<ChiTietMonAnDTO> Products = new();
        /// <summary>
        /// Dishes, used only to filter Products by the parent dish's TrangThai.
        /// </summary>
        private List<MonAnDTO> allProducts = new();
        /// <summary>
        /// Index into Orders. CurrentOrder returns null when the index is out of range, and the
        /// timer can set it to -1 after emptying the list.
        /// </summary>
        int CurrentOrderIndex = 0;
        /// <summary>
        /// TinhThanh holds the full province tree. HuyenXa and XaPhuong hold the children of the
        /// currently chosen province and district, and they are rebuilt by the On*Changed handlers
        /// and by SwitchOrder.
        /// </summary>
        private List<DiaChiNhap> TinhThanh = new();
        private List<DiaChiNhap> HuyenXa = new();
        private List<DiaChiNhap> XaPhuong = new();
        /// <summary>
        /// Loaded once at initialisation, with an empty list as fallback when the API returns null.
        /// </summary>
        private List<Voucher> vouchers = new();
        /// <summary>
        /// Either "Cash" or "QR". It is mirrored into the order's PhuongThucThanhToan flag, where
        /// true means QR, so that SwitchOrder can restore it.
        /// </summary>
        private string PaymentMethod { get; set; } = "Cash";

        /// <summary>
        /// Backing field for CustomerPay. It is not stored on the order, so SwitchOrder resets it
        /// to 0 for every tab.
        /// </summary>
        private decimal _CustomerPay = 0;
        /// <summary>
        /// Drives DiscountText and DiscountAmount. It is restored from the order's GiamGiaId in
        /// SwitchOrder.
        /// </summary>
        private Voucher SelectedVoucher;
        /// <summary>
        /// Set for the 200 ms window in RemoveOrderSafe so a second confirmed removal in that
        /// window is ignored.
        /// </summary>
        private bool IsRemovingOrder;
        /// <summary>
        /// True only while a cash ConfirmOrder is running. ThanhToan returns early while it is set.
        /// </summary>
        private bool IsConfirmingOrder;
        /// <summary>
        /// Periodic timer created in OnInitialized and disposed in Dispose.
        /// </summary>
        private Timer OrderCleanupTimer;
        /// <summary>
        /// These three flags are passed as Visible to the product, customer and address pickers.
        /// Buttons set them true and each picker's OnClose sets them back to false.
        /// </summary>
        private bool IsProductModalVisible;
        private bool IsCustomerModalVisible;
        private bool IsAddressModalVisible;
        private string status;

        /// <summary>
        /// Renders the tab strip and the empty notice, then, only when CurrentOrder is not null,
        /// the product actions, item list, customer block and footer. Sequence numbers are fixed
        /// per source position so the diff can match elements, and loop bodies reuse the same
        /// numbers on every iteration.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The stylesheet link is emitted as part of the component's own markup, so it is
            // present only while the page is rendered.
            builder.AddMarkupContent(0, "<link href=\"css/BanHang.css\" rel=\"stylesheet\">");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "sell-container");

            // Thanh tab đơn hàng
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "order-tabs");
            // Pairs each order with its position, so a tab's label, its active state, and the
            // index passed to SwitchOrder and RemoveOrderSafe all come from the same number.
            foreach (var order in Orders.Select((value, index) => new { value, index }))
            {
                builder.OpenElement(5, "div");
                // Exactly one tab, the one matching CurrentOrderIndex, gets the active class.
                builder.AddAttribute(6, "class", "order-tab " + (order.index == CurrentOrderIndex ? "active" : ""));
                builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchOrder(order.index)));
                builder.AddContent(8, "Đơn hàng ");
                // Labels are position + 1, so the remaining tabs renumber after a removal.
                builder.AddContent(9, order.index + 1);
                // The badge shows the total quantity across lines, not the line count. For
                // example, 2 of one item and 3 of another shows 5.
                if (order.value.Products.Count > 0)
                {
                    builder.OpenElement(10, "span");
                    builder.AddAttribute(11, "class", "order-qty-badge");
                    builder.AddContent(12, order.value.Products.Sum(p => p.SoLuongDat));
                    builder.CloseElement();
                }
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "close");
                // Closing a tab goes through RemoveOrderSafe, which asks for confirmation before
                // removing anything.
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveOrderSafe(order.index)));
                builder.AddContent(16, "×");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "class", "create-order-btn");
            // CreateOrder refuses to add a sixth order and shows a toast instead.
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateOrder));
            builder.AddContent(20, "+ Tạo đơn hàng");
            builder.CloseElement();
            builder.CloseElement();

            // With no orders, CurrentOrder is null, so only this notice and the tab strip render.
            if (Orders.Count == 0)
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "empty-order-notice");
                builder.AddContent(23, "Bạn chưa có đơn hàng nào.");
                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "class", "create-order-btn");
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateOrder));
                builder.AddContent(27, "+ Tạo đơn hàng đầu tiên");
                builder.CloseElement();
                builder.CloseElement();
            }

            // Nút thêm sản phẩm
            if (CurrentOrder != null)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "order-actions");
                builder.AddMarkupContent(30, "<div class=\"order-list-title\">Sản phẩm</div>");
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "order-actions-buttons");
                builder.OpenElement(33, "button");
                builder.AddAttribute(34, "class", "qr-btn");
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ScanQRCode));
                builder.AddContent(36, "📷 Quét QR sản phẩm");
                builder.CloseElement();
                builder.OpenElement(37, "button");
                builder.AddAttribute(38, "class", "add-btn");
                builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsProductModalVisible = true; }));
                builder.AddContent(40, "Thêm sản phẩm");
                builder.CloseElement();
                // The product picker reports each chosen variant through OnAddProduct.
                // HandleAddProduct merges it into the current order.
                builder.OpenComponent<ProductSelect>(41);
                builder.AddComponentParameter(42, "Visible", IsProductModalVisible);
                builder.AddComponentParameter(43, "OnAddProduct", EventCallback.Factory.Create<ChiTietMonAnDTO>(this, HandleAddProduct));
                builder.AddComponentParameter(44, "OnClose", EventCallback.Factory.Create(this, () => { IsProductModalVisible = false; }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Danh sách sản phẩm trong đơn
            if (CurrentOrder != null)
            {
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "order-list " + OrderListClass);
                // An order with no lines shows a placeholder, and OrderListClass adds the "empty"
                // CSS class.
                if (CurrentOrder?.Products.Count == 0)
                {
                    builder.AddMarkupContent(47, "<div>Chưa có sản phẩm nào trong đơn hàng</div>");
                }
                else
                {
                    // Each button closure captures this line object, so the quantity and remove
                    // handlers act directly on the instance stored in CurrentOrder.Products.
                    foreach (var product in CurrentOrder.Products)
                    {
                        builder.OpenElement(48, "div");
                        builder.AddAttribute(49, "class", "order-item");
                        builder.OpenElement(50, "img");
                        // Uses the first image's path, or an empty src when the line has no
                        // images.
                        builder.AddAttribute(51, "src", product.DanhSachAnh?.FirstOrDefault()?.DuongDan ?? "");
                        builder.AddAttribute(52, "class", "order-img");
                        builder.CloseElement();

                        builder.OpenElement(53, "div");
                        builder.AddAttribute(54, "class", "item-info");
                        builder.OpenElement(55, "div");
                        builder.AddAttribute(56, "class", "order-name");
                        builder.AddContent(57, product.Ten);
                        builder.CloseElement();
                        builder.OpenElement(58, "div");
                        builder.AddAttribute(59, "class", "order-price");
                        builder.OpenElement(60, "span");
                        builder.AddAttribute(61, "class", "old-price");
                        // Both the old-price and new-price spans show Gia cast to int, which drops
                        // any fraction. GiaGiam is copied onto lines but is not read in display or
                        // totals.
                        builder.AddContent(62, FormatMoney((int)product.Gia));
                        builder.CloseElement();
                        builder.OpenElement(63, "span");
                        builder.AddAttribute(64, "class", "new-price");
                        builder.AddContent(65, FormatMoney((int)product.Gia));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(66, "div");
                        builder.AddAttribute(67, "class", "order-size");
                        builder.AddContent(68, "Nguyên liệu: ");
                        builder.AddContent(69, product.NguyenLieu);
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(70, "div");
                        builder.AddAttribute(71, "class", "order-qty");
                        builder.OpenElement(72, "button");
                        builder.AddAttribute(73, "class", "decrease-btn");
                        builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DecreaseQuantity(product)));
                        builder.AddContent(75, "-");
                        builder.CloseElement();
                        builder.OpenElement(76, "input");
                        builder.AddAttribute(77, "class", "qty-input");
                        builder.AddAttribute(78, "type", "number");
                        // The quantity box is readonly, so quantity changes only through the
                        // buttons, which clamp it between 1 and stock.
                        builder.AddAttribute(79, "value", product.SoLuongDat);
                        builder.AddAttribute(80, "readonly");
                        builder.CloseElement();
                        builder.OpenElement(81, "button");
                        builder.AddAttribute(82, "class", "increase-btn");
                        builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => IncreaseQuantity(product)));
                        builder.AddContent(84, "+");
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(85, "div");
                        builder.AddAttribute(86, "class", "order-total");
                        // The line total multiplies by the int-cast price, while Subtotal
                        // multiplies by the decimal Gia.
                        builder.AddContent(87, FormatMoney(product.SoLuongDat * (int)product.Gia));
                        builder.CloseElement();
                        builder.OpenElement(88, "button");
                        builder.AddAttribute(89, "class", "order-remove");
                        builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveProduct(product)));
                        builder.AddContent(91, "×");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }

            // Khách hàng
            if (CurrentOrder != null)
            {
                builder.OpenElement(92, "div");
                builder.AddAttribute(93, "class", "customer-header");
                builder.OpenElement(94, "span");
                builder.AddAttribute(95, "class", "customer-title");
                builder.AddContent(96, "Khách hàng: ");
                builder.OpenElement(97, "span");
                builder.AddAttribute(98, "class", "customer-name");
                // Shows "Khách lẻ" when no customer is attached to the order.
                builder.AddContent(99, CurrentOrder?.Customer?.HoTen ?? "Khách lẻ");
                builder.CloseElement();
                // The address picker appears only when a customer is attached and delivery is on,
                // and it lists that customer's saved DiaChis.
                if (CurrentOrder?.Customer != null && CurrentOrder.ThongTinHoaDon.IsDelivery)
                {
                    builder.OpenElement(100, "button");
                    builder.AddAttribute(101, "type", "button");
                    builder.AddAttribute(102, "class", "address-change-btn");
                    builder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsAddressModalVisible = true; }));
                    builder.AddAttribute(104, "style", "margin-left:8px; background:#ff9800; color:#fff; border:none; border-radius:4px; padding:4px 8px; font-size:12px; cursor:pointer;");
                    builder.AddContent(105, "Chọn địa chỉ");
                    builder.CloseElement();
                    builder.OpenComponent<AddressSelect>(106);
                    builder.AddComponentParameter(107, "Visible", IsAddressModalVisible);
                    // HandleAddressSelected copies the chosen address into the order and then
                    // re-runs SwitchOrder to refresh the dropdowns.
                    builder.AddComponentParameter(108, "OnAddressSelected", EventCallback.Factory.Create<DiaChiDTO>(this, HandleAddressSelected));
                    builder.AddComponentParameter(109, "OnClose", EventCallback.Factory.Create(this, () => { IsAddressModalVisible = false; }));
                    builder.AddComponentParameter(109, "DiaChis", CurrentOrder.Customer.DiaChis);
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.OpenElement(110, "button");
                builder.AddAttribute(111, "class", "choose-customer-btn");
                builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { IsCustomerModalVisible = true; }));
                builder.AddContent(113, "+ CHỌN KHÁCH HÀNG");
                builder.CloseElement();
                builder.OpenComponent<CustomerSelect>(114);
                builder.AddComponentParameter(115, "Visible", IsCustomerModalVisible);
                // HandleCustomerSelected attaches the customer and prefills the receiver's name
                // and phone.
                builder.AddComponentParameter(116, "OnCustomerSelected", EventCallback.Factory.Create<KhachHangDTO>(this, HandleCustomerSelected));
                builder.AddComponentParameter(117, "OnClose", EventCallback.Factory.Create(this, () => { IsCustomerModalVisible = false; }));
                builder.CloseComponent();
                // The reset button appears only when a customer is attached. It calls Khachle,
                // which detaches the customer and clears the receiver's name and phone.
                if (CurrentOrder?.Customer != null)
                {
                    builder.OpenElement(118, "button");
                    builder.AddAttribute(119, "class", "reset-customer-btn");
                    builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Khachle));
                    builder.AddAttribute(121, "style", " margin-left:8px; background:#e0e0e0; color:#333; border:none; border-radius:6px; padding:8px 16px; cursor:pointer; font-weight:500;height:40px;");
                    builder.AddContent(122, "Đổi về khách lẻ");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Thông tin giao hàng và thanh toán
            if (CurrentOrder != null)
            {
                builder.OpenElement(123, "div");
                builder.AddAttribute(124, "class", "order-footer");
                // Receiver and address inputs exist only while delivery is on. ThanhToan validates
                // them only in that case as well.
                if (CurrentOrder.ThongTinHoaDon.IsDelivery)
                {
                    builder.OpenElement(125, "div");
                    builder.AddAttribute(126, "class", "customer-info");

                    builder.OpenElement(127, "div");
                    builder.AddAttribute(128, "class", "customer-info-row");
                    builder.OpenElement(129, "div");
                    builder.AddMarkupContent(130, "<label>Tên người nhận</label>");
                    builder.OpenElement(131, "input");
                    builder.AddAttribute(132, "type", "text");
                    builder.AddAttribute(133, "class", "receiver-name-input");
                    builder.AddAttribute(134, "value", BindConverter.FormatValue(CurrentOrder.ThongTinHoaDon.TenNguoiNhan));
                    // The binder writes into the order on change but does not call
                    // SaveOrdersToStorage. The text is persisted by the next handler that saves.
                    builder.AddAttribute(135, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => { CurrentOrder.ThongTinHoaDon.TenNguoiNhan = value; }, CurrentOrder.ThongTinHoaDon.TenNguoiNhan));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(136, "div");
                    builder.AddMarkupContent(137, "<label>Số điện thoại</label>");
                    builder.OpenElement(138, "input");
                    builder.AddAttribute(139, "type", "text");
                    builder.AddAttribute(140, "class", "receiver-phone-input");
                    builder.AddAttribute(141, "value", BindConverter.FormatValue(CurrentOrder.ThongTinHoaDon.Sdt));
                    builder.AddAttribute(142, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => { CurrentOrder.ThongTinHoaDon.Sdt = value; }, CurrentOrder.ThongTinHoaDon.Sdt));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(143, "div");
                    builder.AddAttribute(144, "class", "customer-info-row");
                    builder.OpenElement(145, "div");
                    builder.AddAttribute(146, "class", "customer-info-row");

                    builder.OpenElement(147, "div");
                    builder.AddMarkupContent(148, "<label for=\"TinhThanh\">Tỉnh/Thành phố</label>");
                    builder.OpenElement(149, "input");
                    builder.AddAttribute(150, "id", "TinhThanh");
                    // Choosing a province resets the district and ward, both in the cached fields
                    // and on the order.
                    builder.AddAttribute(151, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTinhChanged));
                    builder.AddAttribute(152, "list", "Tinh");
                    // The value comes from the cached Tinh field rather than the order, which is
                    // why SwitchOrder must refresh Tinh, Huyen and Phuong whenever the tab
                    // changes.
                    builder.AddAttribute(153, "value", Tinh);
                    builder.AddAttribute(154, "class", "province-input");
                    builder.CloseElement();
                    builder.OpenElement(155, "datalist");
                    builder.AddAttribute(156, "id", "Tinh");
                    foreach (var tinh in TinhThanh)
                    {
                        builder.OpenElement(157, "option");
                        builder.AddAttribute(158, "value", tinh.Ten);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(159, "div");
                    builder.AddMarkupContent(160, "<label for=\"QuanHuyen\">Quận/Huyện</label>");
                    builder.OpenElement(161, "input");
                    builder.AddAttribute(162, "id", "QuanHuyen");
                    builder.AddAttribute(163, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnHuyenChanged));
                    builder.AddAttribute(164, "list", "Quan");
                    builder.AddAttribute(165, "value", Huyen);
                    // The district input is disabled until a province is set, and the ward input
                    // is disabled until a district is set, which keeps the cascade in order.
                    builder.AddAttribute(166, "disabled", string.IsNullOrEmpty(Tinh));
                    builder.AddAttribute(167, "class", "province-input");
                    builder.CloseElement();
                    builder.OpenElement(168, "datalist");
                    builder.AddAttribute(169, "id", "Quan");
                    // Options come from HuyenXa, the child list of whichever province matched the
                    // typed name. If no province matched, the list is empty.
                    foreach (var huyen in HuyenXa)
                    {
                        builder.OpenElement(170, "option");
                        builder.AddAttribute(171, "value", huyen.Ten);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(172, "div");
                    builder.AddMarkupContent(173, "<label for=\"XaPhuongThiTran\">Xã/Phường/Thị trấn</label>");
                    builder.OpenElement(174, "input");
                    builder.AddAttribute(175, "id", "XaPhuongThiTran");
                    builder.AddAttribute(176, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnXaPhuongChanged));
                    builder.AddAttribute(177, "list", "XaPhuong");
                    builder.AddAttribute(178, "value", Phuong);
                    builder.AddAttribute(179, "disabled", string.IsNullOrEmpty(Huyen));
                    builder.AddAttribute(180, "class", "province-input");
                    builder.CloseElement();
                    builder.OpenElement(181, "datalist");
                    builder.AddAttribute(182, "id", "XaPhuong");
                    foreach (var phuong in XaPhuong)
                    {
                        builder.OpenElement(183, "option");
                        builder.AddAttribute(184, "value", phuong.Ten);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(185, "div");
                    builder.AddAttribute(186, "class", "customer-info-row");
                    builder.OpenElement(187, "div");
                    builder.AddAttribute(188, "style", "flex:2; position:relative;");
                    builder.AddMarkupContent(189, "<label>Địa chỉ cụ thể</label>");
                    builder.OpenElement(190, "input");
                    builder.AddAttribute(191, "type", "text");
                    builder.AddAttribute(192, "class", "address-detail-input");
                    builder.AddAttribute(193, "placeholder", "Địa chỉ cụ thể");
                    builder.AddAttribute(194, "value", BindConverter.FormatValue(CurrentOrder.ThongTinHoaDon.DiaChiCuThe));
                    builder.AddAttribute(195, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => { CurrentOrder.ThongTinHoaDon.DiaChiCuThe = value; }, CurrentOrder.ThongTinHoaDon.DiaChiCuThe));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(196, "div");
                    builder.AddAttribute(197, "style", "flex:1;");
                    builder.AddMarkupContent(198, "<label>Ghi chú</label>");
                    builder.OpenElement(199, "input");
                    builder.AddAttribute(200, "type", "text");
                    builder.AddAttribute(201, "class", "note-input");
                    builder.AddAttribute(202, "placeholder", "Ghi chú");
                    builder.AddAttribute(203, "value", BindConverter.FormatValue(CurrentOrder.ThongTinHoaDon.GhiChu));
                    builder.AddAttribute(204, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => { CurrentOrder.ThongTinHoaDon.GhiChu = value; }, CurrentOrder.ThongTinHoaDon.GhiChu));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.OpenElement(205, "div");
                builder.AddAttribute(206, "class", "order-info");

                builder.OpenElement(207, "div");
                builder.AddAttribute(208, "style", "text-align: right; margin-bottom: 12px;");
                builder.AddMarkupContent(209, "<label for=\"GiaoHang\">Giao hàng</label>");
                builder.OpenElement(210, "input");
                builder.AddAttribute(211, "id", "GiaoHang");
                builder.AddAttribute(212, "type", "checkbox");
                builder.AddAttribute(213, "class", "delivery-toggle");
                builder.AddAttribute(214, "checked", BindConverter.FormatValue(CurrentOrder.ThongTinHoaDon.IsDelivery));
                // Unlike the text inputs, the delivery toggle saves immediately. Turning it on
                // also adds the 20000 shipping fee to ShippingFee.
                builder.AddAttribute(215, "onchange", EventCallback.Factory.CreateBinder(this, async (bool value) =>
                {
                    CurrentOrder.ThongTinHoaDon.IsDelivery = value;
                    await SaveOrdersToStorage();
                }, CurrentOrder.ThongTinHoaDon.IsDelivery));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(216, "div");
                builder.AddAttribute(217, "class", "voucher-area");
                builder.AddMarkupContent(218, "<label style=\"display: none;visibility: hidden;\" for=\"voucher\" class=\"sr-only\">Phiếu giảm giá</label>");
                builder.OpenElement(219, "input");
                builder.AddAttribute(220, "style", "cursor:pointer");
                // The voucher box holds a voucher Id, not its name. OnVoucherChange validates
                // every change.
                builder.AddAttribute(221, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnVoucherChange));
                builder.AddAttribute(222, "list", "PhieuGiamGia");
                builder.AddAttribute(223, "id", "voucher");
                builder.AddAttribute(224, "type", "text");
                builder.AddAttribute(225, "class", "voucher-input");
                builder.AddAttribute(226, "placeholder", "Phiếu giảm giá");
                // The value is rebound from the order's GiamGiaId, so a rejected voucher, which
                // sets GiamGiaId to null, also empties the box after the re-render.
                builder.AddAttribute(226, "value", CurrentOrder.ThongTinHoaDon.GiamGiaId);
                builder.CloseElement();
                builder.OpenElement(227, "datalist");
                builder.AddAttribute(228, "id", "PhieuGiamGia");
                // A blank first option lets the user clear the field. Choosing it still passes
                // through OnVoucherChange's "not found" branch.
                builder.AddMarkupContent(229, "<option value></option>");
                foreach (var voucher in vouchers)
                {
                    builder.OpenElement(230, "option");
                    // The option value is the Id, which is what the input receives, and the
                    // voucher name is shown as the option label.
                    builder.AddAttribute(231, "value", voucher.Id);
                    builder.AddContent(232, voucher.Ten);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(233, "<label style=\"display: none;visibility: hidden;\" for=\"discount\" class=\"sr-only\">Phần trăm giảm</label>");
                builder.OpenElement(234, "input");
                builder.AddAttribute(235, "disabled");
                builder.AddAttribute(236, "type", "text");
                // Read-only display of the percentage or fixed amount taken from DiscountText.
                builder.AddAttribute(237, "value", DiscountText ?? "");
                builder.AddAttribute(238, "class", "discount-input");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(239, "div");
                builder.AddAttribute(240, "class", "order-summary");
                builder.OpenElement(241, "div");
                builder.AddAttribute(242, "class", "order-row");
                builder.AddMarkupContent(243, "<span>Tiền hàng</span>");
                builder.OpenElement(244, "span");
                builder.AddContent(245, FormatMoney(Subtotal));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(246, "div");
                builder.AddAttribute(247, "class", "order-row");
                builder.AddMarkupContent(248, "<span>Phí vận chuyển</span>");
                builder.OpenElement(249, "span");
                builder.AddContent(250, FormatMoney(ShippingFee));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(251, "div");
                builder.AddAttribute(252, "class", "order-row");
                builder.AddMarkupContent(253, "<span>Giảm giá</span>");
                builder.OpenElement(254, "span");
                builder.AddContent(255, FormatMoney(DiscountAmount));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(256, "div");
                builder.AddAttribute(257, "class", "order-row total");
                builder.AddMarkupContent(258, "<span>Tổng số tiền</span>");
                builder.OpenElement(259, "span");
                // TotalAmount is Subtotal + ShippingFee − DiscountAmount. For example, 100000 +
                // 20000 − 10000 gives 110000.
                builder.AddContent(260, FormatMoney(TotalAmount));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(261, "div");
                builder.AddAttribute(262, "class", "payment-method");
                builder.AddMarkupContent(263, "<h4>Phương thức thanh toán</h4>");
                builder.OpenElement(264, "div");
                builder.AddAttribute(265, "class", "btn-group");
                builder.OpenElement(266, "button");
                builder.AddAttribute(267, "type", "button");
                // The active method gets the filled button style and the other gets the outline
                // style.
                builder.AddAttribute(268, "class", "btn " + (PaymentMethod == "Cash" ? "btn-primary" : "btn-outline-primary"));
                builder.AddAttribute(269, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectPaymentMethod("Cash")));
                builder.AddContent(270, "💵 Tiền mặt");
                builder.CloseElement();
                builder.OpenElement(271, "button");
                builder.AddAttribute(272, "type", "button");
                builder.AddAttribute(273, "class", "btn " + (PaymentMethod == "QR" ? "btn-success" : "btn-outline-success"));
                builder.AddAttribute(274, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectPaymentMethod("QR")));
                builder.AddContent(275, "📱 Quét QR");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // The amount-received box and the change or shortfall line appear only for cash.
                if (PaymentMethod == "Cash")
                {
                    builder.OpenElement(276, "div");
                    builder.AddAttribute(277, "class", "cash-payment");
                    builder.AddMarkupContent(278, "<label>Khách trả:</label>");
                    builder.OpenElement(279, "input");
                    builder.AddAttribute(280, "type", "number");
                    builder.AddAttribute(281, "min", "0");
                    builder.AddAttribute(282, "step", "0.01");
                    // Invariant culture keeps '.' as the decimal separator, matching the numeric
                    // input's step of 0.01 whatever the server culture is.
                    builder.AddAttribute(283, "value", BindConverter.FormatValue(CustomerPay, CultureInfo.InvariantCulture));
                    // oninput updates on every keystroke, and the CustomerPay setter re-renders so
                    // the shortfall or change line follows the typing.
                    builder.AddAttribute(284, "oninput", EventCallback.Factory.CreateBinder(this, (decimal value) => { CustomerPay = value; }, CustomerPay, CultureInfo.InvariantCulture));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.OpenElement(285, "div");
                    // With a total of 150000, typing 100000 shows a shortfall of 50,000 VND, and
                    // typing 200000 shows change of 50,000 VND.
                    if (CustomerPay < TotalAmount)
                    {
                        builder.AddMarkupContent(286, "<strong>Khách còn thiếu:</strong>");
                        builder.AddContent(287, FormatMoney(TotalAmount - CustomerPay));
                    }
                    else
                    {
                        builder.AddMarkupContent(288, "<strong>Tiền thừa:</strong>");
                        builder.AddContent(289, FormatMoney(CustomerPay - TotalAmount));
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(290, "button");
                builder.AddAttribute(291, "class", "confirm-btn");
                // ThanhToan runs every validation before anything is saved or any redirect
                // happens.
                builder.AddAttribute(292, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ThanhToan));
                builder.AddContent(293, "XÁC NHẬN ĐẶT HÀNG");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Starts a timer that first fires after one minute and then every minute. The callback
        /// runs on a thread-pool thread.
        /// </summary>
        protected override async void OnInitialized()
        {
            if (Orders == null)
            {
                Orders = new List<Order>();
            }
            OrderCleanupTimer = new Timer((_) =>
            {
                // InvokeAsync moves the list changes, the re-render and the save onto the
                // component's dispatcher.
                InvokeAsync(async () =>
                {
                    var now = DateTime.Now;
                    // Drops orders at least ten minutes old. An order created at 10:00 is removed
                    // at the first tick on or after 10:10. Restored orders keep their saved
                    // ThoiGianTao, so old ones go on the first tick.
                    Orders.RemoveAll(o => (now - o.ThoiGianTao).TotalMinutes >= 10);

                    // Pulls the index back inside the list. When every order is gone it becomes
                    // -1, and CurrentOrder then returns null.
                    if (CurrentOrderIndex >= Orders.Count)
                        CurrentOrderIndex = Orders.Count - 1;

                    StateHasChanged();
                    await SaveOrdersToStorage();
                });
            }, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
        }

        /// <summary>
        /// Stops the timer so no further ticks target this component after it is torn down.
        /// </summary>
        public void Dispose()
        {
            OrderCleanupTimer?.Dispose();
        }

        private void ScanQRCode()
        {

        }

        /// <summary>
        /// Detaches the customer and clears the receiver's name and phone on the current order
        /// without saving to storage.
        /// </summary>
        private void ResetCustomer()
        {
            CurrentOrder.Customer = null;
            CurrentOrder.ThongTinHoaDon.TenNguoiNhan = "";
            CurrentOrder.ThongTinHoaDon.Sdt = "";
        }
        /// <summary>
        /// Records the current order on the server. For a delivery with no customer it first
        /// creates a user, an address and a customer. It then posts the invoice, and for each line
        /// decrements stock and posts a detail line. If any stock update fails, it restores earlier
        /// lines and cancels the invoice. On success the tab is removed.
        /// </summary>
        private async Task ConfirmOrder()
        {
            NguoiDungDTO nguoiDung;
            // Only delivery orders without an attached customer create a new customer. A plain
            // counter sale posts the invoice with KhachHangId null.
            if (CurrentOrder.Customer == null && CurrentOrder.ThongTinHoaDon.IsDelivery)
            {
                nguoiDung = new()
                {
                    Ten = CurrentOrder.ThongTinHoaDon.TenNguoiNhan,
                    Sdt = CurrentOrder.ThongTinHoaDon.Sdt,
                };
                // If creating the user fails, the method warns and returns before any invoice is
                // created.
                var nd = await apiService.PostAsync<NguoiDung, NguoiDung>("NguoiDung", _mapper.Map<NguoiDung>(nguoiDung));
                if (nd != null)
                {
                    var diaChi = new DiaChiDTO()
                    {
                        NguoiDungId = nd.Id,
                        Tinh = CurrentOrder.ThongTinHoaDon.TinhThanhPho,
                        QuanHuyen = CurrentOrder.ThongTinHoaDon.QuanHuyen,
                        XaPhuong = CurrentOrder.ThongTinHoaDon.XaPhuongThiTran,
                        DiaChiCuThe = CurrentOrder.ThongTinHoaDon.DiaChiCuThe
                    };
                    var dc = await apiService.PostAsync<DiaChi, DiaChi>("DiaChi", _mapper.Map<DiaChi>(diaChi));
                    // A failed address post only shows a warning. The customer is still created
                    // and the invoice still proceeds.
                    if (dc == null)
                    {
                        await JS.InvokeVoidAsync("Swal.fire",
                            new { icon = "warning", title = $"Thất bại", text = $"Thêm địa chỉ {CurrentOrder.ThongTinHoaDon.TenNguoiNhan} thất bại." });
                    }
                    var khachHang = new KhachHangDTO()
                    {
                        NguoiDungId = nd.Id,
                    };
                    var kh = await apiService.PostAsync<KhachHang, KhachHang>("KhachHang", _mapper.Map<KhachHang>(khachHang));
                    if (kh != null)
                    {
                        // The created customer is attached so the invoice below picks up its Id.
                        CurrentOrder.Customer = _mapper.Map<KhachHangDTO>(kh);
                    }
                    else
                    {
                        await JS.InvokeVoidAsync("Swal.fire",
                            new { icon = "warning", title = $"Thất bại", text = $"Thêm khách hàng {CurrentOrder.ThongTinHoaDon.TenNguoiNhan} thất bại." });
                    }
                    await JS.InvokeVoidAsync("Swal.fire",
                            new { icon = "success", title = $"Thành công", text = $"Đã thêm khách hàng {CurrentOrder.ThongTinHoaDon.TenNguoiNhan}." });
                }
                else
                {
                    await JS.InvokeVoidAsync("Swal.fire",
                            new { icon = "warning", title = $"Thất bại", text = $"Thêm khách hàng {CurrentOrder.ThongTinHoaDon.TenNguoiNhan} thất bại." });
                    return;
                }
            }
            // The employee id is read straight from browser localStorage under "currentId" and may
            // come back null.
            string? id = await JS.InvokeAsync<string>("localStorage.getItem", "currentId");
            // TongTien is the item subtotal alone, while TongTienSauKhiGiam also includes shipping
            // and the discount. For example, a subtotal of 100000 with delivery and a 10% voucher
            // gives TongTien 100000 and TongTienSauKhiGiam 110000.
            HoaDonDTO order = new()
            {
                NhanVienId = id,
                KhachHangId = CurrentOrder.Customer?.Id,
                LoaiHoaDon = "Tại quầy",
                GiamGiaId = CurrentOrder.ThongTinHoaDon.GiamGiaId,
                TrangThai = "Hoàn thành",
                TongTien = Subtotal,
                TongTienSauKhiGiam = TotalAmount,
                GhiChu = CurrentOrder.ThongTinHoaDon.GhiChu
            };
            var hoaDon = await apiService.PostAsync<HoaDon, HoaDon>("HoaDon", _mapper.Map<HoaDon>(order));
            if (hoaDon != null)
            {
                foreach (var item in CurrentOrder.Products)
                {
                    // Stock is re-read from the server for each line rather than taken from the
                    // Products loaded at startup, and the ordered quantity is subtracted from that
                    // fresh value.
                    var product = await apiService.GetbyId<ChiTietMonAn, Guid>(item.Id, "ChiTietMonAn");
                    // If the variant cannot be fetched, the stock step is skipped but the detail
                    // line below is still posted.
                    if (product != null)
                    {
                        product.Soluong -= item.SoLuongDat;
                        var results = await apiService.PutAsync<ChiTietMonAn>("ChiTietMonAn", _mapper.Map<ChiTietMonAn>(product));
                        if (!results)
                        {
                            // Trả lại tồn kho đã trừ của các món trước, huỷ hoá đơn dở dang
                            foreach (var daTru in CurrentOrder.Products.TakeWhile(p => p != item))
                            {
                                var tonKho = await apiService.GetbyId<ChiTietMonAn, Guid>(daTru.Id, "ChiTietMonAn");
                                if (tonKho == null) continue;
                                tonKho.Soluong += daTru.SoLuongDat;
                                await apiService.PutAsync("ChiTietMonAn", tonKho);
                            }
                            // The invoice is kept but marked cancelled. Detail lines already
                            // posted for the earlier items are not removed.
                            hoaDon.TrangThai = "Đã huỷ";
                            await apiService.PutAsync("HoaDon", hoaDon);
                            await JS.InvokeVoidAsync("Swal.fire",
                                new { icon = "warning", title = $"Lỗi!", text = $"Cập nhật tồn kho {item.Ten} thất bại, hoá đơn đã huỷ." });
                            return;
                        }
                    }
                    // ThanhTien uses the decimal Gia. For example, 3 × 45000 gives 135000.
                    HoaDonChiTietDTO chiTiet = new()
                    {
                        ChiTietMonAnId = item.Id,
                        HoaDonId = hoaDon.Id,
                        Soluong = item.SoLuongDat,
                        ThanhTien = item.Gia * item.SoLuongDat
                    };
                    var sp = await apiService.PostAsync<HoaDonChiTiet, HoaDonChiTiet>("HoaDonChiTiet", _mapper.Map<HoaDonChiTiet>(chiTiet));
                    // The history entry is written only when the detail post returns a record, and
                    // it uses the invoice's status.
                    if (sp != null) await HoaDonService.LichSuTrangThai(sp.Id, hoaDon.TrangThai, "Hóa Đơn bán hàng tại quầy");
                }
                await JS.InvokeVoidAsync("Swal.fire",
                new { icon = "success", title = $"Thành công", text = $"Đơn hàng đã được ghi nhận." });
                // RemoveOrder drops the completed tab and switches to a neighbour. The following
                // save and re-render make the removal visible and persistent.
                await RemoveOrder(CurrentOrderIndex);
                await SaveOrdersToStorage();
                StateHasChanged();
            }
            else
            {
                await JS.InvokeVoidAsync("Swal.fire",
                    new { icon = "warning", title = $"Lỗi!", text = $"Có lỗi khi lưu đơn hàng." });
            }
        }


        /// <summary>
        /// Merges a picked variant into the current order. An existing line adds the quantity,
        /// capped at its stock: 3 in the order plus 4 with stock 5 gives 5. A new line is a fresh
        /// copy with quantity defaulting to 1 when the pick is 0 or less.
        /// </summary>
        private async Task HandleAddProduct(ChiTietMonAnDTO item)
        {
            if (CurrentOrder == null || item == null) return;

            var existing = CurrentOrder.Products.Find(x => x.Id == item.Id);
            if (existing != null)
            {
                existing.SoLuongDat += item.SoLuongDat;
                if (existing.SoLuongDat > existing.Soluong)
                    existing.SoLuongDat = existing.Soluong;
            }
            else
            {
                var newProduct = new ChiTietMonAnDTO
                {
                    Id = item.Id,
                    MonAnId = item.MonAnId,
                    Ten = item.Ten,
                    LoaiViId = item.LoaiViId,
                    KichCoId = item.KichCoId,
                    NhaCungCapId = item.NhaCungCapId,
                    NguyenLieuId = item.NguyenLieuId,
                    NguyenLieu = item.NguyenLieu,
                    Gia = item.Gia,
                    GiaGiam = item.GiaGiam,
                    Soluong = item.Soluong,
                    SoLuongDat = item.SoLuongDat > 0 ? item.SoLuongDat : 1,
                    DanhSachAnh = item.DanhSachAnh != null
                ? new List<AnhDTO>(item.DanhSachAnh) : new List<AnhDTO>(),
                    Mota = item.Mota,
                    TrangThai = item.TrangThai
                };

                CurrentOrder.Products.Add(newProduct);
            }
            // Resets the quantity on the picker's object so the next pick of the same variant
            // starts at 1.
            item.SoLuongDat = 1;
            await SaveOrdersToStorage();
        }



        /// <summary>
        /// Attaches the chosen customer and prefills the receiver from its name and phone. Any
        /// address fields already on the order are left as they are.
        /// </summary>
        private async Task HandleCustomerSelected(KhachHangDTO kh)
        {
            CurrentOrder.Customer = kh; // lưu khách hàng vào order hiện tại
            CurrentOrder.ThongTinHoaDon.TenNguoiNhan = kh.HoTen ?? "";
            CurrentOrder.ThongTinHoaDon.Sdt = kh.Sdt ?? "";
            await SaveOrdersToStorage();
        }

        /// <summary>
        /// Same effect as ResetCustomer, but also persists the change. It is wired directly as the
        /// reset button's handler.
        /// </summary>
        private async void Khachle()
        {
            CurrentOrder.Customer = null;
            CurrentOrder.ThongTinHoaDon.TenNguoiNhan = "";
            CurrentOrder.ThongTinHoaDon.Sdt = "";
            await SaveOrdersToStorage();
        }

        /// <summary>
        /// Copies the four address parts into the order, then calls SwitchOrder on the same index.
        /// That refreshes the cached Tinh, Huyen and Phuong values and the district and ward lists,
        /// and saves.
        /// </summary>
        private async void HandleAddressSelected(DiaChiDTO diaChi)
        {
            CurrentOrder.Address = diaChi; // lưu vào order hiện tại
            CurrentOrder.ThongTinHoaDon.TinhThanhPho = diaChi.Tinh;
            CurrentOrder.ThongTinHoaDon.QuanHuyen = diaChi.QuanHuyen;
            CurrentOrder.ThongTinHoaDon.XaPhuongThiTran = diaChi.XaPhuong;
            CurrentOrder.ThongTinHoaDon.DiaChiCuThe = diaChi.DiaChiCuThe;
            await SwitchOrder(CurrentOrderIndex);
        }

        /// <summary>
        /// The order of steps matters: the address tree and vouchers must be loaded before
        /// SwitchOrder resolves lists and SelectedVoucher, and Products must be loaded before saved
        /// lines are pruned against it.
        /// </summary>
        override protected async Task OnInitializedAsync()
        {
            // The tree is parsed from a file path relative to the app's working directory.
            TinhThanh = await xuLyDiaChi.ParseDiaChiAsync("wwwroot/Files/ThanhPho.txt");
            vouchers = await apiService.GetAsync<List<Voucher>>("GiamGia") ?? new List<Voucher>();
            var savedOrders = await LocalStorage.GetItemAsync<List<Order>>("banhang_orders");
            var savedIndex = await LocalStorage.GetItemAsync<int>("banhang_currentIndex");
            var status = await LocalStorage.GetItemAsync<string>("status");

            allProducts = await apiService.GetAsync<List<MonAnDTO>>("MonAn") ?? new List<MonAnDTO>();

            var products = await ChiTietMonAnService.GetAll();
            // Keeps variants with stock of at least 1 and an active flag whose parent dish exists
            // and is active. A variant with stock 0, or under an inactive dish, is not sellable
            // here.
            Products = products?
                .Where(p => p.Soluong >= 1 && p.TrangThai && allProducts.FirstOrDefault(m => m.Id == p.MonAnId && m.TrangThai) != null)
                .ToList() ?? new List<ChiTietMonAnDTO>();

            if (savedOrders != null && savedOrders.Count > 0)
            {
                Orders = savedOrders;
                // The saved index is restored unchanged. SwitchOrder below reapplies that order's
                // cached fields.
                CurrentOrderIndex = savedIndex;

                foreach (var d in Orders)
                {
                    if (d?.Products != null)
                    {
                        // Drops restored lines whose variant is no longer in Products, for example
                        // because it sold out or was deactivated since the order was saved.
                        d.Products.RemoveAll(item => !Products.Any(p => p.Id == item.Id));
                    }
                }
                // A stored "success" status causes the restored current order to be confirmed and
                // recorded here.
                if (status == "success")
                {
                    await SwitchOrder(CurrentOrderIndex);
                    await LocalStorage.RemoveItemAsync("status"); // trước khi ghi đơn: tải lại trang không ghi lần hai
                    await ConfirmOrder();
                }
            }
            else
            {
                Orders = new List<Order>();
                CurrentOrderIndex = 0;
            }
            // This call runs in both branches and is not awaited. It also runs after the success
            // branch, where the confirmed tab has already been removed.
            SwitchOrder(CurrentOrderIndex);
        }

        /// <summary>
        /// Stores the typed province, rebuilds the district list from the matching node, and clears
        /// the district and ward on the order. A name with no match yields an empty district list.
        /// </summary>
        private async void OnTinhChanged(ChangeEventArgs e)
        {
            Tinh = e.Value?.ToString();
            CurrentOrder.ThongTinHoaDon.TinhThanhPho = Tinh;

            var selectedTinh = TinhThanh.FirstOrDefault(t => t.Ten == Tinh);
            HuyenXa = selectedTinh?.Con ?? new();
            XaPhuong = new();
            Huyen = "";
            Phuong = "";
            CurrentOrder.ThongTinHoaDon.QuanHuyen = "";
            CurrentOrder.ThongTinHoaDon.XaPhuongThiTran = "";
            await SaveOrdersToStorage();
        }

        /// <summary>
        /// Same cascade one level down: the ward list comes from the matching district, and the
        /// ward is cleared.
        /// </summary>
        private async void OnHuyenChanged(ChangeEventArgs e)
        {
            Huyen = e.Value?.ToString();
            CurrentOrder.ThongTinHoaDon.QuanHuyen = Huyen;

            var selectedHuyen = HuyenXa.FirstOrDefault(h => h.Ten == Huyen);
            XaPhuong = selectedHuyen?.Con ?? new();
            Phuong = "";
            CurrentOrder.ThongTinHoaDon.XaPhuongThiTran = "";
            await SaveOrdersToStorage();
        }

        /// <summary>
        /// The ward is the last level, so only its value is stored and saved.
        /// </summary>
        private async void OnXaPhuongChanged(ChangeEventArgs e)
        {
            Phuong = e.Value?.ToString();
            CurrentOrder.ThongTinHoaDon.XaPhuongThiTran = Phuong;
            await SaveOrdersToStorage();
        }

        /// <summary>
        /// Validates a chosen voucher by Id. It must exist, the current time must fall within its
        /// start and end dates, and the subtotal must reach its minimum. On any failure the
        /// selection, the input and GiamGiaId are cleared.
        /// </summary>
        private async void OnVoucherChange(ChangeEventArgs e)
        {
            string? voucherId = e.Value?.ToString();
            SelectedVoucher = vouchers.FirstOrDefault(v => v.Id == voucherId);
            bool invalid = false;
            if (SelectedVoucher == null)
            {
                invalid = true;
                await JS.InvokeVoidAsync("Swal.fire",
                    new { icon = "warning", title = "Voucher không tồn tại", text = "Vui lòng chọn voucher hợp lệ." });
            }
            else
            {
                var now = DateTime.Now;
                // The bounds are inclusive: a voucher whose NgayBatDau equals the current time
                // passes.
                if (now < SelectedVoucher.NgayBatDau || now > SelectedVoucher.NgayKetThuc)
                {
                    invalid = true;
                    await JS.InvokeVoidAsync("Swal.fire",
                        new { icon = "warning", title = "Voucher không hợp lệ", text = $"Voucher {SelectedVoucher.Ten} đã hết hạn hoặc chưa bắt đầu." });
                }
                else if (SelectedVoucher.SoTienToiThieu != null)
                {
                    // The minimum is compared with the subtotal before shipping. With a minimum of
                    // 200000 and a subtotal of 150000 the voucher is rejected. The check happens
                    // only here, at selection time.
                    if (Subtotal < SelectedVoucher.SoTienToiThieu.Value)
                    {
                        invalid = true;
                        await JS.InvokeVoidAsync("Swal.fire",
                            new { icon = "warning", title = "Voucher không áp dụng", text = $"Đơn hàng phải từ {FormatMoney(SelectedVoucher.SoTienToiThieu.Value)} mới được áp dụng voucher {SelectedVoucher.Ten}." });
                    }
                }
            }
            if (invalid)
            {
                SelectedVoucher = null;
                // Clears the browser input directly, since it can still show the rejected text
                // until the next re-render.
                await JS.InvokeVoidAsync("eval", "document.getElementById('voucher').value = '';");
            }
            // Either the valid voucher's Id or null is stored, so SwitchOrder can restore the
            // selection later.
            CurrentOrder.ThongTinHoaDon.GiamGiaId = SelectedVoucher?.Id;
            StateHasChanged();
            await SaveOrdersToStorage();
        }

        /// <summary>
        /// Refuses a sixth order. Otherwise it appends an order stamped with the current time,
        /// which the cleanup timer uses, and switches to it, which also saves.
        /// </summary>
        private async Task CreateOrder()
        {
            if (Orders.Count >= 5)
            {
                await JS.InvokeVoidAsync("Swal.fire",
                            new { toast = true, position = "top-end", icon = "info", title = $"Bạn đã tạo tối đa 5 đơn hàng.", showConfirmButton = false, timer = 3000, timerProgressBar = true });
                return;
            }
            Orders.Add(new Order()
            {
                ThoiGianTao = DateTime.Now
            });
            await SwitchOrder(Orders.Count - 1);
            StateHasChanged();
        }
        /// <summary>
        /// When the list is empty it replaces it with one fresh order. Otherwise it removes the
        /// order at the index and keeps the current tab pointing at the same order where possible.
        /// For example, with tabs 0–3 and current 2, removing 1 makes current 1. Removing 3 leaves
        /// current at 2.
        /// </summary>
        private async Task RemoveOrder(int index)
        {
            if (Orders.Count < 1)
            {
                Orders = new List<Order>() { new Order() };
                CurrentOrderIndex = 0;
                await SaveOrdersToStorage();
            }
            else
            {
                Orders.RemoveAt(index);
                // Removing a tab at or before the current one shifts the current one left by one.
                // At index 0 the index stays 0, which now points to the next order.
                if (index <= CurrentOrderIndex && CurrentOrderIndex > 0)
                {
                    CurrentOrderIndex--;
                }

                // Clamps the index when the last tab was removed, for example current 2 of 3
                // becomes 1 after removing index 2.
                if (CurrentOrderIndex >= Orders.Count)
                {
                    CurrentOrderIndex = Orders.Count - 1;
                }
                // SwitchOrder dereferences CurrentOrder, so it is called only when an order
                // remains. Otherwise the method just saves.
                if (Orders.Count > 0) await SwitchOrder(CurrentOrderIndex);
                else await SaveOrdersToStorage();
            }
        }
        /// <summary>
        /// Asks for confirmation through SweetAlert and reads IsConfirmed from the dialog result.
        /// The flag blocks a second removal for 200 ms after the first.
        /// </summary>
        private async Task RemoveOrderSafe(int index)
        {
            var result = await JS.InvokeAsync<SwalResult>("Swal.fire", new

            {
                title = "Xác nhận xóa đơn hàng",
                text = "Bạn có chắc muốn xác nhận đơn hàng này?",
                icon = "question",
                showCancelButton = true,
                confirmButtonText = "Xác nhận",
                cancelButtonText = "Huỷ"
            });

            if (result.IsConfirmed)
            {
                if (IsRemovingOrder) return; // tránh gọi lần 2
                IsRemovingOrder = true;
                // RemoveOrder is started without awaiting, and the delay below then holds the
                // guard while it runs.
                RemoveOrder(index);

                // Cho re-render hoàn tất
                await Task.Delay(200);

                IsRemovingOrder = false;
            }
        }

        /// <summary>
        /// Makes index the active tab. It resets the cash amount to 0, restores the voucher,
        /// address and payment method from that order, rebuilds the district and ward lists from
        /// the restored names, and saves.
        /// </summary>
        private async Task SwitchOrder(int index)
        {
            CurrentOrderIndex = index;
            CustomerPay = 0;
            SelectedVoucher = vouchers.FirstOrDefault(v => v.Id == CurrentOrder.ThongTinHoaDon.GiamGiaId);
            Tinh = CurrentOrder.ThongTinHoaDon.TinhThanhPho;
            Huyen = CurrentOrder.ThongTinHoaDon.QuanHuyen;
            Phuong = CurrentOrder.ThongTinHoaDon.XaPhuongThiTran;
            // A null or false PhuongThucThanhToan both map to "Cash".
            PaymentMethod = CurrentOrder.ThongTinHoaDon.PhuongThucThanhToan == true ? "QR" : "Cash";
            var selectedTinh = TinhThanh.FirstOrDefault(t => t.Ten == Tinh);
            HuyenXa = selectedTinh?.Con ?? new();
            var selectedHuyen = HuyenXa.FirstOrDefault(h => h.Ten == Huyen);
            XaPhuong = selectedHuyen?.Con ?? new();
            await SaveOrdersToStorage();
        }

        /// <summary>
        /// Blocks increases beyond stock with a toast. The clamp keeps the quantity within
        /// 1..Soluong.
        /// </summary>
        private async Task IncreaseQuantity(ChiTietMonAnDTO product)
        {
            if (product.SoLuongDat >= product.Soluong)
            {
                await JS.InvokeVoidAsync("Swal.fire",
                    new { toast = true, position = "top-end", icon = "info", title = "Số lượng tối đa đã đạt", showConfirmButton = false, timer = 2000 });
                return;
            }
            product.SoLuongDat += 1;
            product.SoLuongDat = Math.Clamp(product.SoLuongDat, 1, product.Soluong);
            StateHasChanged();
            await SaveOrdersToStorage();
        }

        /// <summary>
        /// Blocks decreases below 1 with a toast. Removing a line is done with the × button
        /// instead.
        /// </summary>
        private async Task DecreaseQuantity(ChiTietMonAnDTO product)
        {
            if (product.SoLuongDat <= 1)
            {
                await JS.InvokeVoidAsync("Swal.fire",
                    new { toast = true, position = "top-end", icon = "info", title = "Không thể giảm dưới 1", showConfirmButton = false, timer = 2000 });
                return;
            }
            product.SoLuongDat -= 1;
            product.SoLuongDat = Math.Clamp(product.SoLuongDat, 1, product.Soluong);
            StateHasChanged();
            await SaveOrdersToStorage();
        }

        /// <summary>
        /// Removes the line by reference from the current order and saves.
        /// </summary>
        private async Task RemoveProduct(ChiTietMonAnDTO product)
        {
            CurrentOrder.Products.Remove(product);
            await SaveOrdersToStorage();
        }

        /// <summary>
        /// Writes the whole order list and the index under fixed keys. Most handlers call this
        /// after changing state.
        /// </summary>
        private async Task SaveOrdersToStorage()
        {
            await LocalStorage.SetItemAsync("banhang_orders", Orders);
            await LocalStorage.SetItemAsync("banhang_currentIndex", CurrentOrderIndex);
        }
        /// <summary>
        /// Uses the current tick count as the transaction reference and TotalAmount as the amount,
        /// then forces a full navigation. The orders stay in local storage, so they are still
        /// available when the page loads again.
        /// </summary>
        private async Task ThanhToanVnPay()
        {
            string id = DateTime.Now.Ticks.ToString();
            var url = vnPayService.CreatePaymentUrl(TotalAmount, id, "Thanh toán hóa đơn Sunbeam");
            Nav.NavigateTo(url, true);
        }

        /// <summary>
        /// Stores the choice on the order as a bool, true for QR, so SwitchOrder can restore it.
        /// </summary>
        private async void SelectPaymentMethod(string method)
        {
            PaymentMethod = method;
            CurrentOrder.ThongTinHoaDon.PhuongThucThanhToan = method == "QR";
            StateHasChanged();
            await SaveOrdersToStorage();
        }

        /// <summary>
        /// Validates in this order: stock, non-empty order, delivery details, then cash
        /// sufficiency. It then records the sale for cash or redirects to VNPay for QR.
        /// </summary>
        private async Task ThanhToan()
        {
            if (IsConfirmingOrder) return; // tránh ghi hoá đơn hai lần
            foreach (var product in CurrentOrder.Products)
            {
                // Stock is compared with the Products list loaded at startup. A line whose variant
                // is missing there counts as 0 in stock.
                var tonKho = Products.FirstOrDefault(p => p.Id == product.Id);
                if (tonKho == null || tonKho.Soluong < product.SoLuongDat)
                {
                    await JS.InvokeVoidAsync("Swal.fire",
                        new { icon = "error", title = "Không đủ số lượng", text = $"Sản phẩm {product.Ten} chỉ còn {tonKho?.Soluong ?? 0} trong kho!" });
                    return;
                }
            }
            // An empty order passes the stock loop trivially and is rejected here.
            if (CurrentOrder.Products.Count == 0)
            {
                await JS.InvokeVoidAsync("Swal.fire",
                    new { icon = "warning", title = "Chưa thêm sản phẩm", text = "Đơn hàng chưa được thêm sản phẩm." });
                return;
            }
            if (CurrentOrder.ThongTinHoaDon.IsDelivery)
            {
                if (string.IsNullOrWhiteSpace(CurrentOrder.ThongTinHoaDon.TenNguoiNhan) || string.IsNullOrWhiteSpace(CurrentOrder.ThongTinHoaDon.Sdt))
                {
                    await JS.InvokeVoidAsync("Swal.fire",
                        new { icon = "warning", title = "Dữ liệu chưa đủ!", text = "Chưa nhập thông tin người nhận", confirmButtonText = "OK" });
                    return;
                }
                // The phone must be 9 to 11 digits only. "0912345678" passes, while "+84912345678"
                // and numbers with spaces fail.
                if (!Regex.IsMatch(CurrentOrder.ThongTinHoaDon.Sdt, @"^\d{9,11}$"))
                {
                    await JS.InvokeVoidAsync("Swal.fire",
                        new { icon = "warning", title = "Dữ liệu chưa đủ!", text = "Số điện thoại không hợp lệ", confirmButtonText = "OK" });
                    return;
                }
                // All three area levels must be set. The specific street address is checked
                // separately below.
                if (string.IsNullOrWhiteSpace(CurrentOrder.ThongTinHoaDon.TinhThanhPho) || string.IsNullOrWhiteSpace(CurrentOrder.ThongTinHoaDon.QuanHuyen) || string.IsNullOrWhiteSpace(CurrentOrder.ThongTinHoaDon.XaPhuongThiTran))
                {
                    await JS.InvokeVoidAsync("Swal.fire",
                        new { icon = "warning", title = "Dữ liệu chưa đủ!", text = "Chưa chọn địa chỉ khu vực", confirmButtonText = "OK" });
                    return;
                }
                if (string.IsNullOrWhiteSpace(CurrentOrder.ThongTinHoaDon.DiaChiCuThe))
                {
                    await JS.InvokeVoidAsync("Swal.fire",
                        new { icon = "warning", title = "Dữ liệu chưa đủ!", text = "Địa chỉ cụ thể chưa thêm", confirmButtonText = "OK" });
                    return;
                }
            }
            // For example, a total of 120000 with 100000 received is blocked with a shortfall of
            // 20,000 VND.
            if (PaymentMethod == "Cash" && CustomerPay < TotalAmount)
            {
                await JS.InvokeVoidAsync("Swal.fire",
                    new { icon = "warning", title = "Chưa đủ tiền!", text = "Khách còn thiếu " + FormatMoney(TotalAmount - CustomerPay), confirmButtonText = "OK" });
                return;
            }
            if (PaymentMethod == "Cash")
            {
                // The guard is set only around the cash path, where ConfirmOrder posts data. The
                // QR path leaves the page instead.
                IsConfirmingOrder = true;
                await ConfirmOrder();
                IsConfirmingOrder = false;
            }
            else if (PaymentMethod == "QR")
            {
                await ThanhToanVnPay();
            }
        }

        private string DiscountText
        {
            // A percentage voucher takes precedence when both fields are set. For example, 10
            // displays as "10%", while a fixed amount is shown as its raw number.
            get
            {
                if (SelectedVoucher == null) return "";
                if (SelectedVoucher.PhanTramKhuyenMai != null)
                    return SelectedVoucher.PhanTramKhuyenMai + "%";
                else if (SelectedVoucher.SoTienKhuyenMai != null)
                    return SelectedVoucher.SoTienKhuyenMai.ToString()!;
                else
                    return "";
            }
        }

        // 📌 Khách trả
        private decimal CustomerPay
        {
            get => _CustomerPay;
            // Re-renders on every set, so the shortfall or change line follows the oninput binder
            // immediately.
            set
            {
                _CustomerPay = value;
                StateHasChanged();
            }
        }
        private List<DiaChi> diaChiKhachHangs = new();
        /// <summary>
        /// Tinh, Huyen and Phuong cache the current order's address names for the inputs. The
        /// On*Changed handlers update them, and SwitchOrder reloads them from the order.
        /// </summary>
        private string? Tinh = "";

        private string? Huyen = "";

        private string? Phuong = "";

        private string OrderListClass
        {
            get
            {
                // Returns "empty" only for an order with zero lines. When there is no current
                // order the comparison is false and the result is "".
                return CurrentOrder?.Products?.Count == 0 ? "empty" : "";
            }
        }

        // 📌 Order hiện tại
        private Order CurrentOrder =>
            Orders != null && Orders.Count > 0 && CurrentOrderIndex < Orders.Count
            ? Orders[CurrentOrderIndex]
            : null;

        // 📌 Tổng tiền hàng
        private decimal Subtotal => CurrentOrder?.Products?.Sum(p => p.SoLuongDat * p.Gia) ?? 0;

        // 📌 Phí ship
        private decimal ShippingFee => 
            (CurrentOrder?.ThongTinHoaDon?.IsDelivery ?? false) ? 20000 : 0;


        // 📌 Giảm giá
        private decimal DiscountAmount
        {
            get
            {
                // With no voucher selected there is no discount.
                if (SelectedVoucher == null) return 0;

                // A percentage applies to the item subtotal only. For example, 10% of 250000 is
                // 25000, and shipping is not discounted.
                if (SelectedVoucher.PhanTramKhuyenMai != null)
                    return Subtotal * SelectedVoucher.PhanTramKhuyenMai.Value / 100;

                // A fixed amount is subtracted as is, whatever the subtotal.
                if (SelectedVoucher.SoTienKhuyenMai != null)
                    return SelectedVoucher.SoTienKhuyenMai.Value;

                return 0;
            }
        }

        // 📌 Tổng thanh toán
        private decimal TotalAmount => Subtotal + ShippingFee - DiscountAmount;

        // 📌 Tiền thiếu/thừa
        private decimal DeficitAmount => CustomerPay - TotalAmount;

        // 📌 Format tiền
        private string FormatMoney(decimal amount)
        {
            // No decimal places, with group separators from the current culture. For example,
            // 1500000 prints as "1,500,000 VND" under en-US.
            return string.Format("{0:N0} VND", amount);
        }

    }
}
