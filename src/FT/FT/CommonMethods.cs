using System;
using System.Collections;
using System.Data;
using System.Linq;
using Npgsql;

namespace FT
{
    public static class CommonMethods
    {
        /// <summary>The market segments: exchange, name shown, id, and the instruments traded in it.</summary>
        private static readonly object[][] arrSegments =
        {
            new object[] { "NSE", "NSE Equity", MktSegmentId.NSEEquity, new[] { "EQ" } },
            new object[] { "NSE", "NSE Derivatives", MktSegmentId.NSEDerivatives, new[] { "FUTIDX", "FUTSTK", "OPTIDX", "OPTSTK" } },
            new object[] { "BSE", "BSE Equity", MktSegmentId.BSEEquity, new[] { "EQ" } },
            new object[] { "BSE", "BSE Derivatives", MktSegmentId.BSEDerivatives, new[] { "FUTIDX", "FUTSTK", "OPTIDX", "OPTSTK" } },
            new object[] { "MCX", "MCX Commodity", MktSegmentId.MCXCommodity, new[] { "FUTCOM", "OPTFUT" } }
        };

        /// <summary>"Exchange" (the segment's name) and "SegmentId" of each normal (not pre-open) market segment of the user's exchanges.</summary>
        public static DataTable GetExchangeswithNormalSegmentId(string strExchangesAllowed, bool blnNormalSegment, bool blnIsMobile)
        {
            DataTable dtSegments = new DataTable();
            dtSegments.Columns.Add("Exchange");
            dtSegments.Columns.Add("SegmentId", typeof(int));
            string[] arrExchanges = strExchangesAllowed.Split(',');
            foreach (object[] arrSegment in arrSegments.Where(s => arrExchanges.Contains((string)s[0])))
            {
                dtSegments.Rows.Add(arrSegment[1], (int)arrSegment[2]);
            }
            return dtSegments;
        }

        /// <summary>The (int)MktSegmentId of an order's exchange and instrument, or "" when none trades it.</summary>
        public static string GetMarketSegmentID(string strExchange, string strInstrumentName)
        {
            object[] arrSegment = arrSegments.FirstOrDefault(s => (string)s[0] == strExchange && ((string[])s[3]).Contains(strInstrumentName));
            return arrSegment == null ? string.Empty : Convert.ToString((int)arrSegment[2]);
        }

        /// <summary>Each segment's market status from the OF database, (int)MktSegmentId -> status, added to htMktStatus or a new Hashtable.</summary>
        public static Hashtable GetMarketStatus(string strOFConString, Hashtable htMktStatus)
        {
            Hashtable htReturn = htMktStatus ?? new Hashtable();
            using (NpgsqlConnection conn = new NpgsqlConnection(strOFConString))
            using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT SegmentId, Status FROM MarketStatus", conn))
            {
                conn.Open();
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        htReturn[reader.GetInt32(0)] = reader.GetString(1);
                }
            }
            return htReturn;
        }
    }
}
