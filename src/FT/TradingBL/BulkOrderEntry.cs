/*
 * Parses one order's tag message into properties, checks uploaded order rows against fixed rules
 * and the scrip master, and inserts the allowed ones into the Orders table. CheckOrders is the
 * shared step: it loads the scrip master once and runs CheckOrder on each row. It builds a passed
 * table (two blank columns, the order columns, then the contract's scrip columns) and a failed
 * table (the order columns plus Reason). ValidateBulkOrder only packages those tables, while
 * SubmitBulkOrder also checks each passed order's segment status and places the open ones on one
 * connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Npgsql;

namespace FT.TradingBL
{
    /// <summary>One order of the bulk order entry page (its tag message), the order rules, and placing orders.</summary>
    public class BulkOrderEntry
    {
        /// <summary>An order's columns, as the CSV files write them.</summary>
        private static readonly string[] arrOrderColumns = { "MarketSegment", "InstrumentName", "Symbol", "Series", "ExpiryDate", "StrikePrice", "OptionType", "ProductType",
            "BuySell", "OrderType", "TotalQuantity", "Price", "DisclosedQuantity", "TriggerPrice", "Validity", "Days" };
        /// <summary>
        /// A contract in the scrip master matches an order only when all seven of these columns
        /// agree as text.
        /// </summary>
        private static readonly string[] arrContractColumns = { "MarketSegment", "InstrumentName", "Symbol", "Series", "ExpiryDate", "StrikePrice", "OptionType" };
        /// <summary>
        /// Copied from the matched contract into each passed row after the order columns; the Token
        /// from here is what PlaceOrder inserts.
        /// </summary>
        private static readonly string[] arrScripColumns = { "Token", "DecimalLocator", "MarketLot", "PriceTick" };
        private static readonly string[] arrOrderTypes = { "RL", "RL-MKT", "SL", "SL-MKT" };
        private static readonly string[] arrValidities = { "DAY", "IOC", "GTD" };
        private static readonly string[] arrInsertColumns = arrOrderColumns.Concat(new[] { "Token" }).ToArray();
        private static readonly string strInsertOrderSql = "INSERT INTO Orders (UserCode, Status, " + string.Join(", ", arrInsertColumns)
            + ") VALUES (@UserCode, 'Placed', @" + string.Join(", @", arrInsertColumns) + ") RETURNING OrderNo";

        /// <summary>
        /// Maps tag number to value and is refilled by each SetOrderParameters call; every property
        /// below reads one tag and gives "" when that tag is absent.
        /// </summary>
        private readonly Dictionary<string, string> dctTags = new Dictionary<string, string>();

        public string Exchange { get { return GetTag("200"); } }
        public string Instrument { get { return GetTag("43"); } }
        public string Symbol { get { return GetTag("31"); } }
        public string Series { get { return GetTag("32"); } }
        public string ExpiryDate { get { return GetTag("33"); } }
        public string StrikePrice { get { return GetTag("34"); } }
        public string OptionType { get { return GetTag("35"); } }
        public string Token { get { return GetTag("7"); } }
        public string MarketLot { get { return GetTag("47"); } }
        public string PriceTick { get { return GetTag("48"); } }
        public string DecimalLocator { get { return GetTag("399"); } }
        public string BuySell { get { return GetTag("11"); } }
        public string OrderType { get { return GetTag("72"); } }
        public string Validity { get { return GetTag("16"); } }
        public string TotalQty { get { return GetTag("12"); } }
        public string Price { get { return GetTag("14"); } }
        public string Days { get { return GetTag("21"); } }
        public string ProductType { get { return GetTag("368"); } }
        public string DisclosedQty { get { return GetTag("13"); } }
        public string TriggerPrice { get { return GetTag("15"); } }
        /// <summary>The grid row that the order replaces; empty for a new row.</summary>
        public string GatewayOrderNo { get { return GetTag("28"); } }

        /// <summary>Reads an order's tag message: tag=value pairs joined by '|'.</summary>
        public void SetOrderParameters(string strMessage)
        {
            // Cleared first so that no tag of an earlier message survives into this one.
            dctTags.Clear();
            foreach (string strPair in strMessage.Split('|'))
            {
                // Splits at the first '=' only, so "31=A=B" keeps the value "A=B".
                string[] arrPair = strPair.Split(new[] { '=' }, 2);
                // Pieces without '=', such as the empty one after a trailing '|', are skipped; a
                // tag given twice keeps its last value.
                if (arrPair.Length == 2)
                    dctTags[arrPair[0].Trim()] = arrPair[1].Trim();
            }
        }

        private string GetTag(string strTag)
        {
            string strValue;
            return dctTags.TryGetValue(strTag, out strValue) ? strValue : string.Empty;
        }

        /// <summary>The scrip master's contracts of the user's exchanges.</summary>
        public DataTable GetScripMaster(User objUser)
        {
            DataTable dtScrips = new DataTable();
            using (NpgsqlConnection conn = new NpgsqlConnection(objUser.UserInfo.OFConString))
            using (NpgsqlDataAdapter da = new NpgsqlDataAdapter("SELECT * FROM ScripMaster WHERE MarketSegment = ANY(@Exchanges) ORDER BY MarketSegment, InstrumentName, Symbol, Token", conn))
            {
                // The string array is sent as one PostgreSQL array parameter for ANY, so only rows
                // of the user's exchanges come back; the ORDER BY decides which contract
                // CheckOrder takes first when several match.
                da.SelectCommand.Parameters.AddWithValue("Exchanges", objUser.ExchangesAllowed.Split(','));
                da.Fill(dtScrips);
            }
            return dtScrips;
        }

        /// <summary>
        /// Checks uploaded orders: Tables[0] the rows that pass, in the grid's columns with the contract's details from the scrip master;
        /// Tables[1] the rows that fail with the reason; Tables[2] empty, with Tables[0]'s columns.
        /// The page's one call is an upload (blnIsUpload true, blnIsSubmit false); the rules are the same for both.
        /// </summary>
        public DataSet ValidateBulkOrder(DataTable dtOrders, User objUser, bool blnIsUpload, bool blnIsSubmit)
        {
            DataTable dtPassed, dtFailed;
            CheckOrders(dtOrders, objUser, out dtPassed, out dtFailed);
            DataSet dsReturn = new DataSet();
            dsReturn.Tables.Add(dtPassed);
            dsReturn.Tables.Add(dtFailed);
            // Clone copies the columns but no rows, so this third table starts empty.
            DataTable dtRoom = dtPassed.Clone();
            dtRoom.TableName = "Taken";
            dsReturn.Tables.Add(dtRoom);
            return dsReturn;
        }

        /// <summary>
        /// Places the orders that pass the rules while their segment's status in htMktStatus is "Open":
        /// Tables[0] the orders placed with their OrderNo, Tables[1] the orders refused with the reason.
        /// </summary>
        public DataSet SubmitBulkOrder(DataTable dtOrders, User objUser, Hashtable htMktStatus)
        {
            DataTable dtPassed, dtRefused;
            // Orders that break the rules start the refused table; orders whose segment isn't open
            // are added after them.
            CheckOrders(dtOrders, objUser, out dtPassed, out dtRefused);
            DataTable dtPlaced = dtPassed.Clone();
            // The placed table has the passed layout plus OrderNo as its last column, so a passed
            // row's ItemArray fits it and leaves OrderNo to fill.
            dtPlaced.Columns.Add("OrderNo");
            using (NpgsqlConnection conn = new NpgsqlConnection(objUser.UserInfo.OFConString))
            {
                conn.Open();
                foreach (DataRow drOrder in dtPassed.Rows)
                {
                    int intSegmentId;
                    // GetMarketSegmentID gives "" for an exchange and instrument that no segment
                    // lists, and TryParse then leaves 0, a value no MktSegmentId member has.
                    // Example: NSE with FUTSTK gives "4", so 4.
                    int.TryParse(CommonMethods.GetMarketSegmentID(GetValue(drOrder, "MarketSegment"), GetValue(drOrder, "InstrumentName")), out intSegmentId);
                    // The key is a boxed int, matching the int keys GetMarketStatus stores. A
                    // missing key gives null, which Convert.ToString turns into "", and the test
                    // against "Open" is case-sensitive.
                    string strStatus = Convert.ToString(htMktStatus[intSegmentId]);
                    if (strStatus != "Open")
                    {
                        AddFailedRow(dtRefused, drOrder, "Market segment is not open (" + (strStatus.Length > 0 ? strStatus : "no status") + ")");
                        continue;
                    }
                    DataRow drPlaced = dtPlaced.Rows.Add(drOrder.ItemArray);
                    // Orders are inserted one at a time, with no transaction in this method; an
                    // exception from an insert leaves the method with no DataSet returned.
                    drPlaced["OrderNo"] = PlaceOrder(conn, drOrder, objUser);
                }
            }
            DataSet dsReturn = new DataSet();
            dsReturn.Tables.Add(dtPlaced);
            dsReturn.Tables.Add(dtRefused);
            return dsReturn;
        }

        private static string PlaceOrder(NpgsqlConnection conn, DataRow drOrder, User objUser)
        {
            using (NpgsqlCommand cmd = new NpgsqlCommand(strInsertOrderSql, conn))
            {
                cmd.Parameters.AddWithValue("UserCode", objUser.UserCode);
                // Each value goes in as the row's trimmed text, under the same name as its
                // placeholder in strInsertOrderSql.
                foreach (string strColumn in arrInsertColumns)
                    cmd.Parameters.AddWithValue(strColumn, GetValue(drOrder, strColumn));
                return Convert.ToString(cmd.ExecuteScalar());
            }
        }

        /// <summary>Splits orders by the order rules into the grid's rows that pass and the rows that fail with the reason.</summary>
        private void CheckOrders(DataTable dtOrders, User objUser, out DataTable dtPassed, out DataTable dtFailed)
        {
            dtPassed = new DataTable("Passed");
            // Two leading columns are left empty in every row. Columns.Add with an empty name
            // gives them default names, and the order columns start at index 2.
            dtPassed.Columns.Add("");
            dtPassed.Columns.Add("");
            foreach (string strColumn in arrOrderColumns.Concat(arrScripColumns))
                dtPassed.Columns.Add(strColumn);
            dtFailed = new DataTable("Failed");
            foreach (string strColumn in arrOrderColumns.Concat(new[] { "Reason" }))
                dtFailed.Columns.Add(strColumn);

            DataTable dtScrips = GetScripMaster(objUser);
            foreach (DataRow drOrder in dtOrders.Rows)
            {
                DataRow drScrip;
                string strReason = CheckOrder(drOrder, objUser, dtScrips, out drScrip);
                if (strReason.Length > 0)
                {
                    // A failing row keeps its order values and the reason of the first rule it
                    // broke.
                    AddFailedRow(dtFailed, drOrder, strReason);
                    continue;
                }
                DataRow drPassed = dtPassed.NewRow();
                foreach (string strColumn in arrOrderColumns)
                    drPassed[strColumn] = GetValue(drOrder, strColumn);
                foreach (string strColumn in arrScripColumns)
                    drPassed[strColumn] = Convert.ToString(drScrip[strColumn]);
                dtPassed.Rows.Add(drPassed);
            }
        }

        /// <summary>The order rules: the reason the order fails, or "" when it passes (drScrip is then its contract).</summary>
        private static string CheckOrder(DataRow drOrder, User objUser, DataTable dtScrips, out DataRow drScrip)
        {
            // Rules run in this order and the first failure returns. The exchange check comes
            // before the contract search, and the lot and tick checks need the contract found.
            drScrip = null;
            Func<string, string> Get = strColumn => GetValue(drOrder, strColumn);
            if (!objUser.ExchangesAllowed.Split(',').Contains(Get("MarketSegment")))
                return "Exchange is not one of the user's";
            // The text comparison is exact and case-sensitive; order values are trimmed but scrip
            // master values are not.
            drScrip = dtScrips.Rows.Cast<DataRow>().FirstOrDefault(drContract => arrContractColumns.All(strColumn => Convert.ToString(drContract[strColumn]) == Get(strColumn)));
            if (drScrip == null)
                return "Contract not found in scrip master";
            if (Get("BuySell") != "BUY" && Get("BuySell") != "SELL")
                return "BuySell must be BUY or SELL";
            string strOrderType = Get("OrderType");
            if (!arrOrderTypes.Contains(strOrderType))
                return "OrderType must be RL, RL-MKT, SL or SL-MKT";
            // Matches column 1 of the user's mapping, the name the user trades under, not the
            // template's form in column 0.
            if (!objUser.ProductTypeNameMaping.Rows.Cast<DataRow>().Any(drProduct => Convert.ToString(drProduct[1]) == Get("ProductType")))
                return "ProductType is not one of the user's";
            if (!arrValidities.Contains(Get("Validity")))
                return "Validity must be DAY, IOC or GTD";
            int intDays, intQty, intDiscQty;
            // Days is read only for GTD; for DAY or IOC any Days value passes.
            if (Get("Validity") == "GTD" && !(int.TryParse(Get("Days"), out intDays) && intDays > 0))
                return "GTD needs Days greater than 0";
            if (!int.TryParse(Get("TotalQuantity"), out intQty) || intQty <= 0)
                return "TotalQuantity must be a whole number greater than 0";
            // Example: a market lot of 50 passes a quantity of 150 and fails 120.
            if (intQty % Convert.ToInt32(drScrip["MarketLot"]) != 0)
                return "TotalQuantity must be a multiple of the market lot " + drScrip["MarketLot"];
            // An empty DisclosedQuantity passes; otherwise it must be a whole number from 0 up to
            // TotalQuantity.
            if (Get("DisclosedQuantity").Length > 0 && !(int.TryParse(Get("DisclosedQuantity"), out intDiscQty) && intDiscQty >= 0 && intDiscQty <= intQty))
                return "DisclosedQuantity must be between 0 and TotalQuantity";
            decimal decPrice;
            // Only the limit types carry a price; RL-MKT and SL-MKT skip both price checks.
            if (strOrderType == "RL" || strOrderType == "SL")
            {
                if (!TryParsePrice(Get("Price"), out decPrice) || decPrice <= 0)
                    return "Price must be greater than 0";
                // The price scaled by DecimalLocator must be a multiple of PriceTick. Example:
                // with DecimalLocator 100 and PriceTick 5, 10.05 passes (1005) and 10.03 fails
                // (1003 leaves 3).
                if (decPrice * Convert.ToDecimal(drScrip["DecimalLocator"]) % Convert.ToDecimal(drScrip["PriceTick"]) != 0)
                    return "Price is not on the contract's tick";
            }
            // Both SL and SL-MKT need a trigger price; decPrice is reused for it.
            if (strOrderType.StartsWith("SL") && !(TryParsePrice(Get("TriggerPrice"), out decPrice) && decPrice > 0))
                return "TriggerPrice must be greater than 0";
            return string.Empty;
        }

        private static bool TryParsePrice(string strPrice, out decimal decPrice)
        {
            // Invariant culture reads '.' as the decimal point and allows ',' group separators, so
            // "1,000.50" is 1000.50 on any server culture.
            return decimal.TryParse(strPrice, NumberStyles.Number, CultureInfo.InvariantCulture, out decPrice);
        }

        private static void AddFailedRow(DataTable dtFailed, DataRow drOrder, string strReason)
        {
            // Values go in dtFailed's column order: the order columns first, then the reason last.
            dtFailed.Rows.Add(arrOrderColumns.Select(strColumn => (object)GetValue(drOrder, strColumn)).Concat(new object[] { strReason }).ToArray());
        }

        private static string GetValue(DataRow drOrder, string strColumn)
        {
            // A column the upload doesn't have reads as "", as does null or DBNull, and values are
            // trimmed.
            return drOrder.Table.Columns.Contains(strColumn) ? Convert.ToString(drOrder[strColumn]).Trim() : string.Empty;
        }
    }
}
