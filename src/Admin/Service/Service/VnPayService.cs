/*
 * Builds VNPay payment links and checks the signature on the query the gateway sends back.
 * CreatePaymentUrl fills a parameter set sorted by name, joins it into a URL-encoded query with
 * NoiThamSo and appends the HMAC that Ky computes. ValidateSignature rebuilds the same joined
 * string from the returned vnp_ fields and compares the hashes. The two sides agree only because
 * they share NoiThamSo's ordinal key order and encoding, and the VnPay:HashSecret setting.
 */
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Admin.Service.IService;

namespace Admin.Service.Service
{
    // URL thanh toán VNPay 2.1.0, ký HMAC-SHA512 bằng VnPay:HashSecret; kiểm tra chữ ký khi cổng trả về.
    public class VnPayService : IVnPayService
    {
        private readonly IConfiguration _config;

        public VnPayService(IConfiguration config)
        {
            _config = config;
        }

        public string CreatePaymentUrl(decimal amount, string txnRef, string orderInfo)
        {
            var vnPay = _config.GetSection("VnPay");
            var thamSo = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["vnp_Version"] = "2.1.0",
                ["vnp_Command"] = "pay",
                ["vnp_TmnCode"] = vnPay["TmnCode"],
                ["vnp_Amount"] = ((long)(amount * 100)).ToString(CultureInfo.InvariantCulture),
                ["vnp_CreateDate"] = DateTime.Now.ToString("yyyyMMddHHmmss"),
                ["vnp_CurrCode"] = "VND",
                ["vnp_IpAddr"] = IPAddress.Loopback.ToString(),
                ["vnp_Locale"] = "vn",
                ["vnp_OrderInfo"] = orderInfo,
                ["vnp_OrderType"] = "other",
                ["vnp_ReturnUrl"] = vnPay["ReturnUrl"],
                ["vnp_TxnRef"] = txnRef
            };
            var query = NoiThamSo(thamSo);
            return $"{vnPay["BaseUrl"]}?{query}&vnp_SecureHash={Ky(query)}";
        }

        // Chữ ký của cổng trên mọi tham số vnp_ (trừ chính chữ ký), xếp theo tên như khi tạo URL
        public bool ValidateSignature(NameValueCollection query)
        {
            var thamSo = new SortedDictionary<string, string>(StringComparer.Ordinal);
            // AllKeys can contain null for query parts that have no name, so the filter checks for
            // null before it calls StartsWith.
            foreach (var khoa in query.AllKeys.Where(k => k != null && k.StartsWith("vnp_") && k != "vnp_SecureHash" && k != "vnp_SecureHashType"))
                thamSo[khoa] = query[khoa];
            var hash = query["vnp_SecureHash"];
            // Ky emits lowercase hex, so the incoming hash is lowered before the compare.
            // FixedTimeEquals returns false when the lengths differ, so a short or padded hash
            // fails.
            return hash != null && CryptographicOperations.FixedTimeEquals(
                Encoding.ASCII.GetBytes(Ky(NoiThamSo(thamSo))), Encoding.ASCII.GetBytes(hash.ToLowerInvariant()));
        }

        private static string NoiThamSo(SortedDictionary<string, string> thamSo) =>
            string.Join("&", thamSo.Select(p => WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(p.Value)));

        private string Ky(string query)
        {
            using var hmac = new HMACSHA512(Encoding.UTF8.GetBytes(_config["VnPay:HashSecret"]));
            return Convert.ToHexStringLower(hmac.ComputeHash(Encoding.UTF8.GetBytes(query)));
        }
    }
}
