/*
 * Opens the page and checks the order entry control, the segment checkboxes and the empty grid's
 * counters. It then checks that an inactive user gets the file and order buttons disabled, and
 * that the template download renames product types by the signed-in user's mapping.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace FT.Tests
{
    public class OpenPageTests
    {
        [Fact]
        public void OpenPage_FillsOrderEntryAndTicksUsersSegments()
        {
            // Takes a snapshot of the error log, because opening the page must add nothing to it.
            string strLog = PageClient.ErrorLogText();
            PageClient page = new PageClient();
            Assert.Equal(HttpStatusCode.OK, page.Response.StatusCode);
            // The order entry list offers the NIFTY option contract, with its order message as the
            // option's value.
            Assert.Contains("value=\"200=NSE|43=OPTIDX|31=NIFTY|32=XX|33=31DEC2026|34=24500|35=CE|7=35002|47=75|48=5|399=100\">NSE OPTIDX NIFTY XX 31DEC2026 24500 CE<", page.Html);
            Assert.Contains("value=\"SL-MKT\">", page.Html);
            Assert.Contains("<option selected=\"selected\" value=\"CNC\">", page.Html);
            Assert.Contains("value=\"GTD\">", page.Html);
            Assert.Equal("TRADER01", page.Text("OEUC_lblClientID"));
            // Five segment checkboxes are checked, as many as CommonMethods lists for NSE, BSE and
            // MCX together.
            Assert.Equal(5, Regex.Matches(page.Html, "name=\"chklstMarketSegmentId\\$\\d\" checked=\"checked\"").Count);
            Assert.Contains(">MCX Commodity</label>", page.Html);
            Assert.Equal("Add records for Bulk Order Entry", page.Text("lblGrid"));
            Assert.Equal("25", page.Text("lblTotalEntry1"));
            Assert.Equal("25", page.Text("lblEntryRem1"));
            Assert.Equal(strLog, PageClient.ErrorLogText());
        }

        [Fact]
        public void InactiveUser_DisablesUploadSaveSubmitAndDelete()
        {
            // The sign-in module reads the user's status from Web.config, so replacing it there
            // makes each new session's user inactive; the quote before Active keeps "Inactive"
            // from matching.
            PageClient.WithWebConfig("value=\"Active\"", "value=\"Inactive\"", () =>
            {
                PageClient page = new PageClient();
                foreach (string strId in new[] { "btnBlkUpload", "btnSaveToFile", "btnSubmitSelected", "btnSubmitAll", "btnDelete" })
                    Assert.Contains("disabled=\"disabled\"", page.Tag(strId));
            });
        }

        [Fact]
        public void DownloadTemplate_RenamesProductTypesByUsersMapping()
        {
            PageClient page = new PageClient();
            // A click on an image button is posted as its .x and .y coordinates.
            string[] arrLines = page.Post("imgbtnDownloadFile.x=3", "imgbtnDownloadFile.y=4").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("BulkOrderUpload.csv", page.Response.Content.Headers.ContentDisposition.FileName);
            Assert.Equal(PageClient.HEADER, arrLines[0]);
            // The configured mapping renames the template's first product type to CNC.
            Assert.Equal(Rows.NSE_RELIANCE, arrLines[1]);
            Assert.Contains(",NRML,", arrLines[2]);
            Assert.Contains(",MIS,", arrLines[3]);
            // another user, none of whose product types the template names, gets the template as it is, not the one above
            PageClient.WithWebConfig("value=\"TRADER01\"", "value=\"TRADER02\"", () =>
                PageClient.WithWebConfig("DELIVERY=CNC;INTRADAY=MIS;CARRYFORWARD=NRML", "MTF=MTF", () =>
                    Assert.Contains(",DELIVERY,", new PageClient().Post("imgbtnDownloadFile.x=3", "imgbtnDownloadFile.y=4"))));
        }
    }
}
