/*
 * Drives the order-upload page end to end. Each test uploads a CSV of order rows, ticks rows by
 * index and posts a submit button. It then checks the sent, succeeded and failed counts, the rows
 * left in the grid, and the Orders rows written since a recorded order number. Taking LastOrderNo
 * after the upload and before the submit limits PlacedSince to orders that post placed, whatever
 * the table already held.
 */
using System;
using System.Linq;
using Xunit;

namespace FT.Tests
{
    public class SubmitTests
    {
        /// <summary>
        /// coalesce gives 0 on an empty table, so PlacedSince(0) then covers every order.
        /// </summary>
        private static long LastOrderNo()
        {
            return Convert.ToInt64(PageClient.DbScalar("SELECT coalesce(max(OrderNo), 0) FROM Orders"));
        }

        /// <summary>The orders placed after lngOrderNo, as "UserCode Symbol" in order.</summary>
        private static string PlacedSince(long lngOrderNo)
        {
            // string_agg yields NULL when no order follows, which Convert.ToString turns into an
            // empty string, as asserted after a rejected submit.
            return Convert.ToString(PageClient.DbScalar("SELECT string_agg(UserCode || ' ' || Symbol, ',' ORDER BY OrderNo) FROM Orders WHERE OrderNo > " + lngOrderNo));
        }

        private static string[] SendCounts(PageClient page)
        {
            // The order is total, succeeded, failed; for example 2,1,1 means two sent, one placed
            // and one failed.
            return new[] { "tdTotalOrdersSend", "tdSuccessOrders", "tdFailedOrders" }.Select(page.Text).ToArray();
        }

        [Fact]
        public void SubmitSelected_PlacesTickedOrdersAndReportsClosedSegment()
        {
            PageClient page = new PageClient();
            page.Upload("orders.csv", PageClient.Csv(Rows.NSE_RELIANCE, Rows.BSE_SENSEX, Rows.BSE_SBIN));
            long lngLast = LastOrderNo();
            // Ticks RELIANCE and SENSEX; SENSEX's segment is closed, so only RELIANCE is placed,
            // yet both leave the grid and only SBIN stays.
            page.Post(page.Tick(0), page.Tick(1), "btnSubmitSelected=Submit selected");
            Assert.Equal(new[] { "2", "1", "1" }, SendCounts(page));
            Assert.Equal(new[] { Rows.BSE_SBIN }, page.GridRows());
            Assert.Equal("TRADER01 RELIANCE", PlacedSince(lngLast));
            // Splitting on both CR and LF with empty entries removed leaves just the header and
            // the one failed row.
            string[] arrReport = page.Post("__EVENTTARGET=lnkShowErrorLog1").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.StartsWith("OrderSubmittedErrors", page.Response.Content.Headers.ContentDisposition.FileName);
            Assert.Equal(new[] { PageClient.HEADER + ",Reason", Rows.BSE_SENSEX + ",Market segment is not open (Closed)" }, arrReport);
        }

        [Fact]
        public void SubmitSelected_WithSegmentUnticked_NamesItAndKeepsItsRow()
        {
            PageClient page = new PageClient();
            page.Upload("orders.csv", PageClient.Csv(Rows.NSE_RELIANCE, Rows.BSE_SBIN));
            long lngLast = LastOrderNo();
            // The minus-prefixed field unticks the first market segment, NSE Equity, so the ticked
            // RELIANCE row is held back and stays while SBIN is placed.
            page.Post(page.Tick(0), page.Tick(1), "-chklstMarketSegmentId$0", "btnSubmitSelected=Submit selected");
            Assert.Equal("Please select following Market Segements: NSE Equity", page.Text("lblMarketSegmentIdErrorMsg"));
            Assert.Equal("TRADER01 SBIN", PlacedSince(lngLast));
            Assert.Equal(new[] { Rows.NSE_RELIANCE }, page.GridRows());
        }

        [Fact]
        public void SubmitAll_PlacesEveryRowAndEmptiesTheGrid()
        {
            PageClient page = new PageClient();
            page.Upload("orders.csv", PageClient.Csv(Rows.NSE_RELIANCE, Rows.NSE_NIFTY, Rows.BSE_SBIN));
            long lngLast = LastOrderNo();
            // Needs no ticks; rows are placed in upload order, as the aggregated string shows.
            page.Post("btnSubmitAll=Submit all");
            Assert.Equal(new[] { "3", "3", "0" }, SendCounts(page));
            Assert.Empty(page.GridRows());
            Assert.Equal("25", page.Text("lblEntryRem1"));
            Assert.Equal("TRADER01 RELIANCE,TRADER01 NIFTY,TRADER01 SBIN", PlacedSince(lngLast));
        }

        [Fact]
        public void SubmitToNSE_PlacesOnlyWhenOnlyNSERowsAreTicked()
        {
            PageClient page = new PageClient();
            page.Upload("orders.csv", PageClient.Csv(Rows.NSE_RELIANCE, Rows.BSE_SBIN, Rows.NSE_NIFTY));
            long lngLast = LastOrderNo();
            // A BSE row among the ticks rejects the whole post, so nothing is placed and all rows
            // stay at their indexes.
            page.Post(page.Tick(0), page.Tick(1), "btnSubmitToNSE=Submit to NSE");
            Assert.Equal("Kindly select only NSE Exchange Orders", page.Text("lblErrMsg"));
            Assert.Equal("", PlacedSince(lngLast));
            page.Post(page.Tick(0), page.Tick(2), "btnSubmitToNSE=Submit to NSE");
            Assert.Equal("TRADER01 RELIANCE,TRADER01 NIFTY", PlacedSince(lngLast));
            Assert.Equal(new[] { Rows.BSE_SBIN }, page.GridRows());
            // With no failures, the error-log link is asserted to carry no href.
            Assert.DoesNotContain("href", page.Tag("lnkShowErrorLog1"));
        }

        [Fact]
        public void OfflineMode_PlacesOrdersByPostedMarketStatus()
        {
            PageClient.WithWebConfig("value=\"NetNetOnlineMode\"", "value=\"NetNetOfflineMode\"", () =>
            {
                // the page's order: BSE Equity, BSE Derivatives, NSE Equity, NSE Derivatives, ...; here NSE Derivatives is closed, BSE Derivatives open
                string strStatus = "hidMarketStatus=Open$Open$Open$Closed" + string.Concat(Enumerable.Repeat("$Open", 13));
                PageClient page = new PageClient();
                page.Upload("orders.csv", PageClient.Csv(Rows.NSE_RELIANCE, Rows.NSE_NIFTY, Rows.BSE_SENSEX, Rows.BSE_SBIN));
                long lngLast = LastOrderNo();
                // NIFTY fails against the closed fourth entry; the later submit all sends only the
                // two BSE rows still in the grid, both in open segments.
                page.Post(page.Tick(0), page.Tick(1), strStatus, "btnSubmitSelected=Submit selected");
                Assert.Equal(new[] { "2", "1", "1" }, SendCounts(page));
                page.Post(strStatus, "btnSubmitAll=Submit all");
                Assert.Equal(new[] { "2", "2", "0" }, SendCounts(page));
                Assert.Equal("TRADER01 RELIANCE,TRADER01 SENSEX,TRADER01 SBIN", PlacedSince(lngLast));
            });
        }
    }
}
