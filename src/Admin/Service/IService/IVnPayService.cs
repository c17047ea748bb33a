/*
 * Contract for building a signed VNPay payment URL and for checking the signature on a returned
 * query.
 */
using System.Collections.Specialized;

namespace Admin.Service.IService
{
    public interface IVnPayService
    {
        string CreatePaymentUrl(decimal amount, string txnRef, string orderInfo);
        bool ValidateSignature(NameValueCollection query);
    }
}
