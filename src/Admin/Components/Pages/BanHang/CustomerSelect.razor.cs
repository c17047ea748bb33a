/*
 * Shows a modal list of customers, loaded once through KhachHangService when the component
 * initializes, and lets the user pick one. Typing in the search box rewrites searchTerm, and each
 * render re-filters and re-sorts the loaded list through FilteredCustomers. Clicking an active row
 * raises OnCustomerSelected and then OnClose, while inactive rows are drawn as disabled and ignore
 * clicks. The parent controls display through Visible, which the component never changes itself.
 */
using API.Models.DTO;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Admin.Service.IService;

namespace Admin.Components.Pages.BanHang
{
    public class CustomerSelect:ComponentBase
    {
        [Parameter] public bool Visible { get; set; }
        [Parameter] public EventCallback<KhachHangDTO> OnCustomerSelected { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }
        [Inject] private IKhachHangService KhachHangService { get; set; }

        private List<KhachHangDTO> Customers = new();
        private string searchTerm = "";

        /// <summary>
        /// Runs once even while Visible is false, so the list is usually loaded before the parent
        /// first shows the modal. Until GetAll returns, renders use the initial empty list.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            Customers = await KhachHangService.GetAll();
        }

        /// <summary>
        /// Recomputed on every access. An empty or whitespace term keeps every customer; otherwise
        /// Ten must contain the term ignoring case, or Sdt must contain it exactly. Sorting
        /// descending on the bool TrangThai puts active customers first and keeps load order within
        /// each group, e.g. [A inactive, B active, C active] becomes B, C, A.
        /// </summary>
        private List<KhachHangDTO> FilteredCustomers =>
     Customers.Where(kh =>
            string.IsNullOrWhiteSpace(searchTerm) ||
            kh.Ten.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ||
            kh.Sdt.Contains(searchTerm))
             .OrderByDescending(k => k.TrangThai)
             .ToList();
        private async Task SelectCustomer(KhachHangDTO kh)
        {
            // Inactive customers are rejected here as well as styled, so a click on a disabled row
            // raises nothing and the modal stays open.
            if (!kh.TrangThai)
            {
                return;
            }
            // The selection is raised before OnClose, so the parent already has the customer when
            // it hides the modal.
            await OnCustomerSelected.InvokeAsync(kh);
            await OnClose.InvokeAsync();
        }


        private async Task Close()
        {
            await OnClose.InvokeAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // When hidden, no markup is emitted, but the loaded list and search text stay in
            // fields for the next showing.
            if (!Visible)
            {
                return;
            }

            builder.AddMarkupContent(0, "<div class=\"customer-select-overlay\"></div>\r\n    ");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "customer-select-box");
            builder.AddMarkupContent(3, "<h3 style=\"margin-top: 0; color: #667eea;\">Chọn khách hàng</h3>\r\n\r\n        ");

            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "text");
            builder.AddAttribute(6, "class", "customer-search");
            builder.AddAttribute(7, "placeholder", "Tìm kiếm khách hàng...");
            builder.AddAttribute(8, "value", BindConverter.FormatValue(searchTerm));
            // Each input event writes the text into searchTerm and re-renders, which re-evaluates
            // FilteredCustomers. SetUpdatesAttributeName tells the renderer that this event
            // updates value, so the diff does not overwrite what the user is typing.
            builder.AddAttribute(9, "oninput", EventCallback.Factory.CreateBinder(this, value => searchTerm = value, searchTerm));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n\r\n        ");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "customer-select-list");
            // Every row reuses sequence numbers 13 to 37 because they mark positions in code, not
            // items. With no key set, rows are matched by position when the filter changes.
            foreach (var kh in FilteredCustomers)
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "customer-select-item " + (kh.TrangThai ? "" : "disabled"));
                // The lambda captures this iteration's kh, so each row's handler selects its own
                // customer.
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectCustomer(kh)));

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "customer-avatar");
                builder.AddContent(18, kh.HoTen[0]);
                builder.CloseElement();
                builder.AddMarkupContent(19, "\r\n                    ");

                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "customer-details");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "name");
                builder.AddContent(24, kh.HoTen);
                builder.CloseElement();
                builder.AddMarkupContent(25, "\r\n                        ");
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "phone");
                builder.AddContent(28, kh.Sdt);
                builder.CloseElement();
                builder.AddMarkupContent(29, "\r\n                        ");
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "address-count");
                builder.AddMarkupContent(32, "Địa chỉ: ");
                // A null DiaChis collection is shown as 0 addresses.
                builder.AddContent(33, kh.DiaChis?.Count ?? 0);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(34, "\r\n                    ");

                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "customer-type " + (kh.TrangThai ? "active" : ""));
                builder.AddContent(37, kh.TrangThai ? "Đang hoạt động" : "Không hoạt động");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n\r\n        ");

            builder.OpenElement(39, "button");
            builder.AddAttribute(40, "class", "close-customer-select");
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddMarkupContent(42, "Đóng");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
