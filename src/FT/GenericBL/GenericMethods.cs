using System;

namespace FT.GenericBL
{
    public static class GenericMethods
    {
        /// <summary>A name unique to one upload of this user.</summary>
        public static string GenerateBatchId(string strUserCode)
        {
            return strUserCode + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Guid.NewGuid().ToString("N");
        }

        /// <summary>A CSV cell: empty for null, quoted when it holds a comma.</summary>
        public static string GetWriteableValue(object o)
        {
            if (o == null || o == Convert.DBNull)
                return "";

            if (o.ToString().IndexOf(",") == -1)
                return o.ToString();

            return "\"" + o.ToString() + "\"";
        }
    }
}
