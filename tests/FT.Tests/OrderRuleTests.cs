/*
 * Calls BulkOrderEntry directly, without the site, using a user built in code and orders built
 * from CSV rows. ValidateBulkOrder returns a DataSet: its first table holds accepted orders with
 * their scrip details, and its second holds refused rows with a Reason column. SubmitBulkOrder
 * also refuses orders whose segment is not marked Open in the market status passed to it, and it
 * writes placed orders to the OF database that the site uses.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using FT.TradingBL;
using Xunit;

namespace FT.Tests
{
    public class OrderRuleTests
    {
        /// <summary>
        /// This user trades only on NSE and BSE, and only under CNC and NRML; DELIVERY and
        /// CARRYFORWARD are the template's names, not the user's.
        /// </summary>
        private static User NewUser()
        {
            User objUser = new User { UserCode = "TESTER", ExchangesAllowed = "NSE,BSE" };
            objUser.UserInfo.OFConString = PageClient.OFConString;
            objUser.ProductTypeNameMaping = new DataTable();
            objUser.ProductTypeNameMaping.Columns.Add();
            objUser.ProductTypeNameMaping.Columns.Add();
            objUser.ProductTypeNameMaping.Rows.Add("DELIVERY", "CNC");
            objUser.ProductTypeNameMaping.Rows.Add("CARRYFORWARD", "NRML");
            return objUser;
        }

        /// <summary>
        /// Builds a table with the template's sixteen columns; each row's sixteen comma-separated
        /// fields fill them in order, and a trailing comma gives an empty Days.
        /// </summary>
        private static DataTable Orders(params string[] arrRows)
        {
            DataTable dtOrders = new DataTable();
            foreach (string strColumn in PageClient.HEADER.Split(','))
                dtOrders.Columns.Add(strColumn);
            foreach (string strRow in arrRows)
                dtOrders.Rows.Add(strRow.Split(','));
            return dtOrders;
        }

        /// <summary>
        /// Each row breaks exactly one rule and is otherwise valid: for example, 70 is refused for
        /// a NIFTY future whose lot is 75, 11 disclosed exceeds a total of 10, and 2450.03 misses
        /// the tick that 2450.05 is on.
        /// </summary>
        [Theory]
        [InlineData("MCX,FUTCOM,GOLD,,05FEB2027,,,NRML,BUY,RL,1,70000,,,DAY,", "Exchange is not one of the user's")]
        [InlineData("NSE,EQ,RELIANCE,A,,,,CNC,BUY,RL,10,2450.05,,,DAY,", "Contract not found in scrip master")]
        [InlineData("NSE,EQ,RELIANCE,EQ,,,,CNC,buy,RL,10,2450.05,,,DAY,", "BuySell must be BUY or SELL")]
        [InlineData("NSE,EQ,RELIANCE,EQ,,,,CNC,BUY,LIMIT,10,2450.05,,,DAY,", "OrderType must be RL, RL-MKT, SL or SL-MKT")]
        [InlineData("NSE,EQ,RELIANCE,EQ,,,,DELIVERY,BUY,RL,10,2450.05,,,DAY,", "ProductType is not one of the user's")]
        [InlineData("NSE,EQ,RELIANCE,EQ,,,,CNC,BUY,RL,10,2450.05,,,GTC,", "Validity must be DAY, IOC or GTD")]
        [InlineData("NSE,EQ,RELIANCE,EQ,,,,CNC,BUY,RL,10,2450.05,,,GTD,0", "GTD needs Days greater than 0")]
        [InlineData("NSE,EQ,RELIANCE,EQ,,,,CNC,BUY,RL,10.5,2450.05,,,DAY,", "TotalQuantity must be a whole number greater than 0")]
        [InlineData("NSE,FUTIDX,NIFTY,XX,31DEC2026,,,NRML,SELL,RL,70,24500.50,,,DAY,", "TotalQuantity must be a multiple of the market lot 75")]
        [InlineData("NSE,EQ,RELIANCE,EQ,,,,CNC,BUY,RL,10,2450.05,11,,DAY,", "DisclosedQuantity must be between 0 and TotalQuantity")]
        [InlineData("NSE,EQ,RELIANCE,EQ,,,,CNC,BUY,SL,10,0,,2450,DAY,", "Price must be greater than 0")]
        [InlineData("NSE,EQ,RELIANCE,EQ,,,,CNC,BUY,RL,10,2450.03,,,DAY,", "Price is not on the contract's tick")]
        [InlineData("NSE,EQ,RELIANCE,EQ,,,,CNC,BUY,SL-MKT,10,,,,DAY,", "TriggerPrice must be greater than 0")]
        public void ValidateBulkOrder_RefusesEachRuleBreakWithItsReason(string strRow, string strReason)
        {
            DataSet dsReturn = new BulkOrderEntry().ValidateBulkOrder(Orders(strRow), NewUser(), true, false);
            Assert.Empty(dsReturn.Tables[0].Rows);
            // The refused row keeps its sixteen fields in order with the reason added last, so
            // joining them with commas rebuilds the input row followed by the reason.
            Assert.Equal(strRow + "," + strReason, string.Join(",", dsReturn.Tables[1].Rows[0].ItemArray));
        }

        [Fact]
        public void ValidateBulkOrder_PassesOrdersAtTheRulesEdgesWithScripDetails()
        {
            // Each row sits at a rule's edge: 150 is two lots of 75 with all 150 disclosed, GTD
            // has Days 1, SL-MKT and RL-MKT carry no price, and 0 is disclosed.
            DataSet dsReturn = new BulkOrderEntry().ValidateBulkOrder(Orders(
                "NSE,OPTIDX,NIFTY,XX,31DEC2026,24500,CE,NRML,SELL,SL-MKT,150,,150,120.5,GTD,1",
                "BSE,EQ,SBIN,A,,,,CNC,BUY,RL-MKT,5,,0,,IOC,"), NewUser(), true, false);
            Assert.Empty(dsReturn.Tables[1].Rows);
            DataRow drOption = dsReturn.Tables[0].Rows[0];
            // These are the option's details as looked up in the scrip master.
            Assert.Equal("35002,100,75,5", string.Join(",", drOption["Token"], drOption["DecimalLocator"], drOption["MarketLot"], drOption["PriceTick"]));
            Assert.Equal(2, dsReturn.Tables[0].Rows.Count);
            Assert.Empty(dsReturn.Tables[2].Rows);
            // The third table is empty but has the same columns as the accepted table.
            Assert.Equal(dsReturn.Tables[0].Columns.Count, dsReturn.Tables[2].Columns.Count);
        }

        [Fact]
        public void SubmitBulkOrder_PlacesOnlyValidOrdersOfOpenSegments()
        {
            // NSE Equity is open, NSE Derivatives is in pre-open, and BSE Equity has no status at
            // all.
            Hashtable htMktStatus = new Hashtable { { (int)MktSegmentId.NSEEquity, "Open" }, { (int)MktSegmentId.NSEDerivatives, "PreOpen" } };
            // SBIN is changed to CNC because this user has no MIS; the BY row is on open NSE
            // Equity, so only its BuySell refuses it.
            DataSet dsReturn = new BulkOrderEntry().SubmitBulkOrder(
                Orders(Rows.NSE_RELIANCE, Rows.NSE_RELIANCE.Replace("BUY", "BY"), Rows.NSE_NIFTY, Rows.BSE_SBIN.Replace("MIS", "CNC")), NewUser(), htMktStatus);
            // The reasons come in input order, one for each refused row.
            Assert.Equal(new[] { "BuySell must be BUY or SELL", "Market segment is not open (PreOpen)", "Market segment is not open (no status)" },
                dsReturn.Tables[1].Rows.Cast<DataRow>().Select(dr => dr["Reason"]));
            Assert.Single(dsReturn.Tables[0].Rows);
            // The one placed order is read back by the OrderNo in the result, with concat_ws
            // joining its columns with spaces.
            Assert.Equal("TESTER RELIANCE 10 2450.05 2885 Placed", PageClient.DbScalar(
                "SELECT concat_ws(' ', UserCode, Symbol, TotalQuantity, Price, Token, Status) FROM Orders WHERE OrderNo = " + dsReturn.Tables[0].Rows[0]["OrderNo"]));
        }
    }
}
