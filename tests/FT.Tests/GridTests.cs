/*
 * Drives the Bulk Order Entry page's grid through PageClient, with a fresh session for each test.
 * The tests add orders from order entry messages, replace a row through its symbol link, upload
 * CSV files, download the grid and the error report, delete ticked rows and check the headers.
 * Each test posts what a browser would and reads the returned HTML back through PageClient's Text,
 * Tag and GridRows. The grid holds at most 25 orders, and several tests check the page's remaining
 * count and upload counters against that limit.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace FT.Tests
{
    public class GridTests
    {
        // what the order entry control's Add posts for Rows.NSE_RELIANCE
        private const string RELIANCE_MESSAGE = "200=NSE|43=EQ|31=RELIANCE|32=EQ|33=|34=|35=|7=2885|47=1|48=5|399=100|11=BUY|72=RL|16=DAY|12=10|14=2450.05|21=|368=CNC|13=|15=|28=|18=|383=|254=|60=";

        /// <summary>
        /// Splits a CSV download into lines and drops the empty entries that "\r\n" endings and a
        /// trailing newline leave.
        /// </summary>
        private static string[] Lines(string strText)
        {
            return strText.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Calls readlink from the C library to resolve /proc/&lt;pid&gt;/fd links; it returns the
        /// number of bytes written and adds no terminating zero, so only that many bytes are
        /// decoded.
        /// </summary>
        [DllImport("libc")]
        private static extern int readlink(string strPath, byte[] arrTarget, int intSize);

        /// <summary>
        /// This is the folder the site saves uploaded copies in, under the web root that PageClient
        /// finds; the "/" added below stops a sibling folder that shares this prefix from being
        /// counted.
        /// </summary>
        private static readonly string strUploadFolder = Path.Combine(PageClient.WebRoot, "Files", "Upload");

        /// <summary>The files in the upload folder, and the handles that any process on this machine holds open on them.</summary>
        private static int UploadFilesAndHandles()
        {
            // One buffer serves every link; each read decodes only the length that readlink
            // returned, so bytes left over from a longer earlier target are ignored.
            byte[] arrTarget = new byte[4096];
            // Processes that vanish or deny access throw when their fd folder is listed, and they
            // count as holding no handles.
            int intHandles = Directory.GetDirectories("/proc").SelectMany(strProc =>
            {
                try { return Directory.GetFiles(strProc + "/fd"); }
                catch (Exception) { return new string[0]; }
            }).Count(strFd =>
            {
                // A failed readlink returns -1, and the check below treats that as no match.
                int intLength = readlink(strFd, arrTarget, arrTarget.Length);
                return intLength > 0 && Encoding.UTF8.GetString(arrTarget, 0, intLength).StartsWith(strUploadFolder + "/");
            });
            // Sums the files and the open handles: a saved copy left on disk or still open raises
            // the sum, so comparing it before and after an upload shows whether that upload's copy
            // was closed and removed.
            return (Directory.Exists(strUploadFolder) ? Directory.GetFiles(strUploadFolder).Length : 0) + intHandles;
        }

        private static string[] UploadCounts(PageClient page)
        {
            // Reads the four upload counters in the order total, succeeded, failed and discarded.
            return new[] { "tdTotalRecords", "tdSucessRecords", "tdFailedRecords", "tdDiscarded" }.Select(page.Text).ToArray();
        }

        [Fact]
        public void AddOrder_AppendsRowAndShowsSubmitButtons()
        {
            PageClient page = new PageClient();
            // Posting the message in the hidden field together with the hidden Add button's field
            // is what a click on Add sends.
            page.Post("hidBlkOEData=" + RELIANCE_MESSAGE, "btnhidAdd=Add");
            // 25 allowed minus the one row just added.
            Assert.Equal("24", page.Text("lblEntryRem1"));
            Assert.DoesNotContain("display:none", page.Tag("divSubmitBtn"));
            // Changing |12=10| to 20 gives a second row whose quantity cell reads 20, so each Add
            // appends a row and does not merge it with an equal one.
            page.Post("hidBlkOEData=" + RELIANCE_MESSAGE.Replace("|12=10|", "|12=20|"), "btnhidAdd=Add");
            Assert.Equal(new[] { Rows.NSE_RELIANCE, Rows.NSE_RELIANCE.Replace(",10,", ",20,") }, page.GridRows());
        }

        [Fact]
        public void ModifyRow_SymbolLinksMessageReplacesThatRow()
        {
            PageClient page = new PageClient();
            page.Upload("orders.csv", PageClient.Csv(Rows.NSE_RELIANCE, Rows.BSE_SBIN));
            // The second link's message (index 1) belongs to BSE_SBIN; the HTML is decoded before
            // matching so the message reads as posted.
            string strMessage = Regex.Matches(WebUtility.HtmlDecode(page.Html), "PopulateOEforSelectedScrip\\('(.*?)'")[1].Groups[1].Value;
            Assert.Contains("|28=1|", strMessage);
            // Posting it back with quantity 50 replaces the SBIN row in place, and the grid still
            // holds two rows in their original order.
            page.Post("hidBlkOEData=" + strMessage.Replace("|12=5|", "|12=50|"), "btnhidAdd=Add");
            Assert.Equal(new[] { Rows.NSE_RELIANCE, Rows.BSE_SBIN.Replace(",5,", ",50,") }, page.GridRows());
        }

        [Fact]
        public void AddAtMaximum_ShowsLimitAndAddsNothing()
        {
            PageClient page = new PageClient();
            // 25 rows fill the grid exactly, leaving no room for the Add below.
            page.Upload("orders.csv", PageClient.Csv(Enumerable.Repeat(Rows.BSE_SBIN, 25).ToArray()));
            page.Post("hidBlkOEData=" + RELIANCE_MESSAGE, "btnhidAdd=Add");
            Assert.Equal("No. of records allowed for Bulk Order exceeds permissible limit of 25", page.Text("lblRecExceed"));
            Assert.DoesNotContain(Rows.NSE_RELIANCE, page.GridRows());
            Assert.Equal(25, page.GridRows().Count);
        }

        [Fact]
        public void Upload_AddsGoodRowsWithScripDetailsAndReportsBadRows()
        {
            PageClient page = new PageClient();
            string strBadRow = "NSE,EQ,NOSUCH,EQ,,,,CNC,BUY,RL,10,100,,,DAY,";
            page.Upload("orders.csv", PageClient.Csv(Rows.NSE_RELIANCE, strBadRow, Rows.BSE_SBIN));
            // Three rows are read: RELIANCE and SBIN are accepted, the NOSUCH row fails and
            // nothing is discarded.
            Assert.Equal(new[] { "3", "2", "1", "0" }, UploadCounts(page));
            Assert.Equal(new[] { Rows.NSE_RELIANCE, Rows.BSE_SBIN }, page.GridRows());
            // The scrip details looked up during the upload show up in the page's order message
            // for the accepted row.
            Assert.Contains("|7=2885|33=|34=|35=|47=1|48=5|399=100|", page.Html);
            // The link's postback returns the report as a CSV download and leaves PageClient's
            // Html unchanged.
            string[] arrReport = Lines(page.Post("__EVENTTARGET=lnkShowErrorLog"));
            // The file name is UploadErrors followed by a date made of two digits, a three-letter
            // month with a capital first letter and four digits.
            Assert.Matches("^UploadErrors\\d\\d[A-Z][a-z]{2}\\d{4}\\.csv$", page.Response.Content.Headers.ContentDisposition.FileName);
            // The report repeats the template header with a Reason column added, then gives the
            // refused row with its reason appended.
            Assert.Equal(new[] { PageClient.HEADER + ",Reason", strBadRow + ",Contract not found in scrip master" }, arrReport);
        }

        [Fact]
        public void UploadBeyondRoom_CountsRestAsDiscarded()
        {
            PageClient page = new PageClient();
            // One added row leaves room for 24.
            page.Post("hidBlkOEData=" + RELIANCE_MESSAGE, "btnhidAdd=Add");
            page.Upload("orders.csv", PageClient.Csv(Enumerable.Repeat(Rows.BSE_SBIN, 26).ToArray()));
            // Of the 26 uploaded rows, 24 fit and the last 2 count as discarded, not failed.
            Assert.Equal(new[] { "26", "24", "0", "2" }, UploadCounts(page));
            Assert.Equal(25, page.GridRows().Count);
            Assert.Equal("0", page.Text("lblEntryRem1"));
            // With no failed rows, the error log link renders without an href.
            Assert.DoesNotContain("href", page.Tag("lnkShowErrorLog"));
        }

        [Fact]
        public void UploadMistakes_ShowTheirMessageAndKeepTheGrid()
        {
            PageClient page = new PageClient();
            page.Upload("orders.csv", PageClient.Csv(Rows.NSE_RELIANCE));
            // Posts Upload with the empty file part a browser sends when no file is chosen.
            page.Post("btnBlkUpload=Upload");
            Assert.Equal("Please select a file to upload", page.Text("lblErrMsg"));
            Assert.Equal(new[] { Rows.NSE_RELIANCE }, page.GridRows());
            // Only the extension is judged here, since the content is a valid CSV.
            page.Upload("orders.txt", PageClient.Csv(Rows.BSE_SBIN));
            Assert.Equal("Please select .csv file", page.Text("lblErrMsg"));
            Assert.Equal(new[] { Rows.NSE_RELIANCE }, page.GridRows());
            // Taken after the earlier uploads so that only the invalid upload below is measured.
            int intUploadFilesAndHandles = UploadFilesAndHandles();
            // A header other than the template's makes the file invalid.
            page.Upload("orders.csv", "MarketSegment,Symbol\nBSE,SBIN\n");
            Assert.Equal("Please select a valid file to upload", page.Text("lblErrMsg"));
            Assert.Equal(new[] { Rows.NSE_RELIANCE }, page.GridRows());
            // the uploaded copy is closed and removed on this path too
            Assert.Equal(intUploadFilesAndHandles, UploadFilesAndHandles());
            // Takes a snapshot so that only the log text written by the next upload is examined.
            string strLog = PageClient.ErrorLogText();
            // A data row with one more field than the header also makes the file invalid, and it
            // logs an error naming the upload handler.
            page.Upload("orders.csv", PageClient.Csv(Rows.BSE_SBIN + ",EXTRA"));
            Assert.Equal("Please select a valid file to upload", page.Text("lblErrMsg"));
            Assert.Contains("btnBlkUpload_Click", PageClient.ErrorLogText().Substring(strLog.Length));
        }

        [Fact]
        public void SaveToFile_DownloadsGridThatUploadsAgain()
        {
            PageClient page = new PageClient();
            page.Upload("orders.csv", PageClient.Csv(Rows.NSE_RELIANCE, Rows.NSE_NIFTY, Rows.BSE_SBIN));
            string strSaved = page.Post("btnSaveToFile=Save to file");
            Assert.Matches("^BulkOrder_\\d\\d[A-Z][a-z]{2}\\d{4}_\\d{6}\\.csv$", page.Response.Content.Headers.ContentDisposition.FileName);
            PageClient page2 = new PageClient();
            // When uploaded in a new session, the saved file recreates the same three rows, so the
            // download keeps the upload template's columns and their order.
            page2.Upload("saved.csv", strSaved);
            Assert.Equal(new[] { Rows.NSE_RELIANCE, Rows.NSE_NIFTY, Rows.BSE_SBIN }, page2.GridRows());
        }

        [Fact]
        public void DeleteSelected_RemovesTickedRowsOnly()
        {
            PageClient page = new PageClient();
            page.Upload("orders.csv", PageClient.Csv(Rows.NSE_RELIANCE, Rows.NSE_NIFTY, Rows.BSE_SBIN));
            // Tick(0) and Tick(2) select the first and third rows; PageClient never sends the
            // grid's other checkboxes.
            page.Post(page.Tick(0), page.Tick(2), "btnDelete=Delete selected");
            Assert.Equal(new[] { Rows.NSE_NIFTY }, page.GridRows());
            Assert.Equal("24", page.Text("lblEntryRem1"));
        }

        [Fact]
        public void Grid_ShowsCultureHeadersAndHidesInternalColumns()
        {
            PageClient page = new PageClient();
            page.Upload("orders.csv", PageClient.Csv(Rows.NSE_RELIANCE));
            // These are the sixteen visible column headers in the culture's text; the list ends at
            // Days, so the grid shows no other column.
            Assert.Equal(new[] { "Exchange", "Instrument", "Symbol", "Series", "Expiry Date", "Strike Price", "Option Type", "Product Type", "Buy/Sell",
                "Order Type", "Total Qty", "Price", "Disclosed Qty", "Trigger Price", "Validity", "Days" },
                Regex.Matches(page.Html, "<th scope=\"col\">(.*?)</th>").Cast<Match>().Select(m => m.Groups[1].Value));
            // The select-all checkbox sits in a header cell rendered with an align attribute
            // instead of scope="col", so it is not among the headers above.
            Assert.Contains("chkSelectAll", Regex.Match(page.Html, "<th align.*?</th>").Value);
        }
    }
}
