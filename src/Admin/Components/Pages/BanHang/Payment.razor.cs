/*
 * Handles the browser's return from the VnPay gateway by reading the transaction result from the
 * query string and showing a success, failure or error card. Payment counts as successful only
 * when vnp_TransactionStatus and vnp_ResponseCode both equal "00" and vnPayService accepts the
 * signature over the whole query. On success, the status is saved to local storage and a
 * background task sends the user to /banhang after three seconds. On failure, the page stays where
 * it is.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;
using System.Web;
using Admin.Components.Layout;
using Admin.Service.IService;

namespace Admin.Components.Pages.BanHang
{
    /// <summary>
    /// The route template has no parameters, so status and orderId are filled from the query string
    /// in OnInitialized rather than by the router.
    /// </summary>
    [Route("/payment-result")]
    [Layout(typeof(LoginLayout))]
    public class Payment:ComponentBase
    {
        [Parameter]
        public string status { get; set; }

        [Parameter]
        public string orderId { get; set; }
        [Inject]
        private NavigationManager Nav { get; set; }
        [Inject]
        private ILocalStorageService LocalStorage { get; set; }
        [Inject]
        private IVnPayService vnPayService { get; set; }
        protected override void OnInitialized()
        {
            var uri = Nav.ToAbsoluteUri(Nav.Uri);
            // A missing key yields null, which fails the "00" comparisons and leads to the fail
            // branch.
            var query = HttpUtility.ParseQueryString(uri.Query);

            string transactionStatus = query["vnp_TransactionStatus"];
            string responseCode = query["vnp_ResponseCode"];
            // The order reference is read before validation, so it also appears on the failure
            // card.
            orderId = query["vnp_TxnRef"];

            if (transactionStatus == "00" && responseCode == "00" && vnPayService.ValidateSignature(query))
            {
                status = "success";
                // Fire-and-forget keeps OnInitialized synchronous: the success card renders at
                // once, and its three-second notice matches the Delay below.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // The status is stored before the wait, so it is already saved when the
                        // redirect happens.
                        await LocalStorage.SetItemAsync("status", status);
                        await Task.Delay(3000);
                        Nav.NavigateTo("/banhang", forceLoad: false);
                    }
                    catch (Exception ex)
                    {
                        await DispatchExceptionAsync(ex); // lỗi hiện ra, không bị nuốt trong task nền
                    }
                });
            }
            else
            {
                status = "fail";
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link href=\"css/Payment.css\" rel=\"stylesheet\">\r\n\r\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "payment-result-container");

            // Both cards show the order line only when orderId is non-empty. The error card covers
            // any status other than the two values set in OnInitialized.
            if (status == "success")
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "payment-status-card success");
                builder.AddMarkupContent(5, "<span class=\"status-icon\">✅</span>\r\n            ");
                builder.AddMarkupContent(6, "<p class=\"success-message\">Thanh toán thành công!</p>");
                if (!string.IsNullOrEmpty(orderId))
                {
                    builder.OpenElement(7, "div");
                    builder.AddAttribute(8, "class", "order-id");
                    builder.AddMarkupContent(9, "Mã đơn hàng: #");
                    builder.AddContent(10, orderId);
                    builder.CloseElement();
                }
                builder.AddMarkupContent(11, "<p>⏳ Bạn sẽ được chuyển về trang bán hàng trong 3 giây...</p>");
                builder.CloseElement();
            }
            else if (status == "fail")
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "payment-status-card fail");
                builder.AddMarkupContent(14, "<span class=\"status-icon\">❌</span>\r\n            ");
                builder.AddMarkupContent(15, "<p class=\"fail-message\">Thanh toán thất bại!</p>");
                if (!string.IsNullOrEmpty(orderId))
                {
                    builder.OpenElement(16, "div");
                    builder.AddAttribute(17, "class", "order-id");
                    builder.AddMarkupContent(18, "Mã đơn hàng: #");
                    builder.AddContent(19, orderId);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(20, "<div class=\"payment-status-card error\"><span class=\"status-icon\">⚠</span>\r\n            <p class=\"error-message\">Có lỗi xảy ra khi xác thực thanh toán</p></div>");
            }

            builder.CloseElement();
        }
    }
}
