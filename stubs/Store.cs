// Stand-in for the app store: it answers unpaid. It owns nothing and refuses every purchase,
// unless a test's own call to SetOwned has made it own the product.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class AppStore
    {
        static readonly HashSet<string> owned = new HashSet<string>();

        public static bool Owns(string productId) => owned.Contains(productId);

        /// <summary>Answers whether the product was bought.</summary>
        public static void Purchase(string productId, Action<bool> onDone) => onDone(Owns(productId));

        /// <summary>For tests only.</summary>
        public static void SetOwned(string productId, bool isOwned)
        {
            if (isOwned) owned.Add(productId);
            else owned.Remove(productId);
        }
    }
}
