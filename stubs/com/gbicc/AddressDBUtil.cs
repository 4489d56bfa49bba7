// Stand-in for the merchant database client (com.gbicc.database.udao.AddressDBUtil, not available here):
// getInfoList runs the caller's where clause as it is on the table named like the model type, on the real
// SQLite merchant database of Stubs.MerchantDb.
using System;
using System.Collections;

namespace com.gbicc.database.udao
{
    public class AddressDBUtil
    {
        static readonly AddressDBUtil client = new AddressDBUtil();

        public static AddressDBUtil GetClient() => client;

        /// <summary>The rows of the type's table that the where clause ("where …") selects.</summary>
        public IList getInfoList(Type type, string where) => Stubs.MerchantDb.Select(type, "SELECT * FROM " + type.Name + " " + where);
    }
}
