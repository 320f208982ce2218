using System;
using System.Data.Common;

namespace com.galnotia.sw.client.proxy.standard.data
{
    public class ConnectionStringParser
    {
        /// <summary>
        /// The value of one key of a "key=value;key=value" connection string, key case ignored;
        /// null when the key is missing or the string does not parse.
        /// </summary>
        public static String GetValue(String ConnectionString, String Key)
        {
            try
            {
                var Builder = new DbConnectionStringBuilder() { ConnectionString = ConnectionString };

                return Builder.TryGetValue(Key, out var Value) ? Value?.ToString() : null;
            }
            catch (Exception) { return null; }
        }
    }
}
