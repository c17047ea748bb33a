/*
 * Blazor component, built as a hand-written render tree, that lists a customer's addresses as
 * clickable items over an overlay. Picking one raises OnAddressSelected and then OnClose, while
 * the close button raises only OnClose. The component never changes Visible itself, so the parent
 * must hide it in response to OnClose.
 */
using API.Models.DTO;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Admin.Components.Pages.BanHang
{
    public class AddressSelect : ComponentBase
    {
        [Parameter] public bool Visible { get; set; }
        [Parameter] public List<DiaChiDTO> DiaChis { get; set; } = new();
        [Parameter] public EventCallback<DiaChiDTO> OnAddressSelected { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }

        /// <summary>
        /// The order matters: the parent receives the address before the close callback, so it can
        /// store the choice before the popup disappears.
        /// </summary>
        private async Task SelectAddress(DiaChiDTO diaChi)
        {
            await OnAddressSelected.InvokeAsync(diaChi);
            await OnClose.InvokeAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered while hidden, not even the overlay.
            if (!Visible)
            {
                return;
            }

            builder.AddMarkupContent(0, "<div class=\"customer-select-overlay\"></div>");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "customer-select-box");
            builder.AddMarkupContent(3, "<h3 style=\"margin-top: 0; color: #667eea;\">Chọn địa chỉ</h3>");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "customer-select-list");
            // A null list is treated as empty. Every item reuses sequence numbers 6 to 14, which
            // is the normal pattern for content repeated in a loop. Each lambda captures that
            // iteration's diaChi, so a click passes its own address.
            foreach (var diaChi in DiaChis ?? new())
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "customer-select-item address-select-item");
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAddress(diaChi)));
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "name");
                builder.AddContent(11, diaChi.DiaChiCuThe);
                builder.CloseElement();
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "phone");
                // Missing parts show as empty text; a null ward, for example, gives ", District,
                // Province".
                builder.AddContent(14, $"{diaChi.XaPhuong}, {diaChi.QuanHuyen}, {diaChi.Tinh}");
                builder.CloseElement();
                builder.CloseElement();
            }
            // The message appears when DiaChis is null or has no elements.
            if (!(DiaChis?.Any() ?? false))
            {
                builder.AddMarkupContent(15, "<div>Khách hàng chưa có địa chỉ</div>");
            }
            builder.CloseElement();

            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "class", "close-customer-select");
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
            builder.AddMarkupContent(19, "Đóng");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
