// Stand-in for the maker's wallet common library (Go.Wallet.Common, not available here): the flag reading
// the merchant pages use.
using System;

namespace Go.Wallet.Common
{
    public static class Common
    {
        /// <summary>True for "1" or "true" (any case); false for anything else or null.</summary>
        public static bool J_bool(object value) => value != null && (value.ToString() == "1" || value.ToString().Equals("true", StringComparison.OrdinalIgnoreCase));
    }
}
