// Stand-in for Google Play billing: not the service. It answers every purchase unpaid, unless a test's own call
// (PayNextPurchase) has made it pay one; a paid purchase carries signed data the backend stand-in can verify.
using System;

namespace GooglePlay
{
    public static class Billing
    {
        static bool payNext;

        /// <summary>For tests only: the next purchase is paid.</summary>
        public static void PayNextPurchase()
        {
            payNext = true;
        }

        /// <summary>Buys a product: calls back with the signature and signed data when paid, nulls when not.</summary>
        public static void Purchase(string productId, Action<string, string> onResult)
        {
            if (!payNext)
            {
                onResult(null, null);
                return;
            }
            payNext = false;
            var signedData = "{\"productId\":\"" + productId + "\",\"orderId\":\"" + Guid.NewGuid().ToString("N") + "\"}";
            onResult(Sign(signedData), signedData);
        }

        /// <summary>Whether the signature was made by this billing for that data.</summary>
        public static bool Verify(string signature, string signedData)
        {
            return signature != null && signedData != null && signature == Sign(signedData);
        }

        static string Sign(string data)
        {
            return Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes("billing-stand-in:" + data)));
        }
    }
}
