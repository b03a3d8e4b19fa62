/*
 * Lets tests use the Bulk Order Entry page as a browser would. Each PageClient opens the page with
 * its own cookie jar, so it holds one ASP.NET session, and each post rebuilds the form from the
 * last HTML page received. Send keeps the page's hidden fields and ticked checkboxes, applies the
 * caller's added or removed fields, and always adds a file part; downloads return their body
 * without replacing the kept HTML. Static helpers build CSV text, read the site's error log and
 * database, and swap Web.config text for a test. Tests run one at a time because they share one
 * site, its Web.config, its log folder and its database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FT.Tests
{
    /// <summary>Orders as CSV rows, as the grid shows them too.</summary>
    public static class Rows
    {
        /// <summary>
        /// Each row has the template's sixteen fields, and empty fields stay empty in the grid.
        /// </summary>
        public const string NSE_RELIANCE = "NSE,EQ,RELIANCE,EQ,,,,CNC,BUY,RL,10,2450.05,,,DAY,";
        public const string NSE_NIFTY = "NSE,FUTIDX,NIFTY,XX,31DEC2026,,,NRML,SELL,SL,75,24500.50,,24550.00,GTD,3";
        public const string BSE_SBIN = "BSE,EQ,SBIN,A,,,,MIS,BUY,RL-MKT,5,,,,IOC,";
        public const string BSE_SENSEX = "BSE,FUTIDX,SENSEX,XX,31DEC2026,,,NRML,BUY,RL-MKT,20,,,,DAY,";
    }

    /// <summary>
    /// One browser session on the Bulk Order Entry page: a GET, then form posts that carry the page's hidden fields
    /// (__VIEWSTATE, __EVENTVALIDATION, ...) and its ticked checkboxes outside the grid, and always a file part as a browser sends it.
    /// </summary>
    public class PageClient
    {
        /// <summary>
        /// The upload template's header, with sixteen columns.
        /// </summary>
        public const string HEADER = "MarketSegment,InstrumentName,Symbol,Series,ExpiryDate,StrikePrice,OptionType,ProductType,BuySell,OrderType,TotalQuantity,Price,DisclosedQuantity,TriggerPrice,Validity,Days";
        public static readonly string WebRoot = FindWebRoot();
        /// <summary>
        /// Reads the connection string named OF from the site's Web.config, so tests query the same
        /// database the site writes.
        /// </summary>
        public static readonly string OFConString = XDocument.Load(Path.Combine(WebRoot, "Web.config")).Descendants("add")
            .First(e => (string)e.Attribute("name") == "OF").Attribute("connectionString").Value;
        /// <summary>
        /// SITE_ADDR, when set, gives the host and port of the running site.
        /// </summary>
        private static readonly string strPageUrl = "http://" + (Environment.GetEnvironmentVariable("SITE_ADDR") ?? "127.0.0.1:8080") + "/Trading/BulkOrderEntry.aspx";

        /// <summary>
        /// The cookie container keeps the session cookie, so each request from this client reaches
        /// the same session and grid.
        /// </summary>
        private readonly HttpClient objClient = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        public HttpResponseMessage Response;
        /// <summary>
        /// The last HTML page received; each form post is built from it.
        /// </summary>
        public string Html;

        public PageClient()
        {
            Response = objClient.GetAsync(strPageUrl).Result;
            Html = Response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts the form with "name=value" fields added (a click is its button's field) and "-name" fields left out; returns the body.</summary>
        public string Post(params string[] arrFields)
        {
            return Send("", "", arrFields);
        }

        public string Upload(string strFileName, string strCsv)
        {
            return Send(strFileName, strCsv, new[] { "btnBlkUpload=Upload" });
        }

        private string Send(string strFileName, string strFileText, string[] arrFields)
        {
            Dictionary<string, string> dctFields = new Dictionary<string, string>();
            // Hidden inputs and checked checkboxes are sent as a browser would send them, except
            // the grid's checkboxes, which only Tick adds, so no row stays selected from an
            // earlier post.
            foreach (Match m in Regex.Matches(Html, "<input ([^>]*)>"))
            {
                string strType = Attr(m.Value, "type"), strName = Attr(m.Value, "name");
                if (strType == "hidden" || (strType == "checkbox" && m.Value.Contains("checked=") && !strName.StartsWith("FTReportGridUC1")))
                    dctFields[strName] = Attr(m.Value, "value");
            }
            // Caller fields are applied after the page's, so they override page values; a field
            // written as "-name" is dropped.
            foreach (string strField in arrFields)
            {
                if (strField.StartsWith("-"))
                    dctFields.Remove(strField.Substring(1));
                else
                    dctFields[strField.Substring(0, strField.IndexOf('='))] = strField.Substring(strField.IndexOf('=') + 1);
            }
            MultipartFormDataContent objForm = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> kvField in dctFields)
                objForm.Add(new StringContent(kvField.Value), "\"" + kvField.Key + "\"");
            // A file part goes with every post; when no file is given it is empty with an empty
            // file name, as a browser sends an empty file input.
            ByteArrayContent objFile = new ByteArrayContent(Encoding.UTF8.GetBytes(strFileText));
            objFile.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"BlkFileUpload\"", FileName = "\"" + strFileName + "\"" };
            objForm.Add(objFile);
            Response = objClient.PostAsync(strPageUrl, objForm).Result;
            string strBody = Response.Content.ReadAsStringAsync().Result;
            // A download such as a CSV leaves Html as the last page, so later posts still carry
            // that page's fields.
            if (Response.Content.Headers.ContentType.MediaType == "text/html")
                Html = strBody;
            return strBody;
        }

        private static string Attr(string strTag, string strName)
        {
            // The leading space keeps the name from matching the end of a longer attribute name; a
            // missing attribute gives "" because a failed match's group is empty.
            Match m = Regex.Match(strTag, " " + strName + "=\"([^\"]*)\"");
            return WebUtility.HtmlDecode(m.Groups[1].Value);
        }

        /// <summary>The text of the element with this id.</summary>
        public string Text(string strId)
        {
            // Takes the text up to the first '<' after the start tag, so an element whose content
            // begins with a tag gives "".
            return WebUtility.HtmlDecode(Regex.Match(Html, "id=\"" + strId + "\"[^>]*>([^<]*)<").Groups[1].Value).Trim();
        }

        /// <summary>The start tag of the element with this id.</summary>
        public string Tag(string strId)
        {
            // [^<]* keeps the match inside the one tag that holds the id.
            return Regex.Match(Html, "<[^<]* id=\"" + strId + "\"[^>]*>").Value;
        }

        /// <summary>The grid's rows, each as its visible cells in a CSV line.</summary>
        public List<string> GridRows()
        {
            // Matches lazily up to the first </table>, which is the grid table's own end.
            string strGrid = Regex.Match(Html, "id=\"FTReportGridUC1\".*?</table>", RegexOptions.Singleline).Value;
            // Only rows that start with td cells are taken, so the th header row drops out. The
            // first cell, the checkbox, is skipped, inner tags are stripped and non-breaking
            // spaces removed, so an empty cell reads "" as in Rows.
            return Regex.Matches(strGrid, "<tr>\\s*<td.*?</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(r => string.Join(",", Regex.Matches(r.Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>().Skip(1)
                    .Select(c => WebUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]*>", "")).Replace("\u00a0", "")))).ToList();
        }

        /// <summary>The field that ticks the checkbox of the grid's row intRow.</summary>
        public string Tick(int intRow)
        {
            // The first match is the header's select-all checkbox, hence Skip(1 + intRow): Tick(0)
            // gives the checkbox of the first data row.
            return Regex.Matches(Html, "name=\"(FTReportGridUC1\\$ctl\\d+\\$chkSelectAll)\"").Cast<Match>().Skip(1 + intRow).First().Groups[1].Value + "=on";
        }

        public static string Csv(params string[] arrRows)
        {
            // Lines end in "\n", and the text ends with one too.
            return HEADER + "\n" + string.Join("\n", arrRows) + "\n";
        }

        /// <summary>Runs act while Web.config has strFrom replaced by strTo, the site reloaded for each change.</summary>
        public static void WithWebConfig(string strFrom, string strTo, Action act)
        {
            string strPath = Path.Combine(WebRoot, "Web.config"), strConfig = File.ReadAllText(strPath);
            try
            {
                // Replace changes every occurrence; ASP.NET restarts the application when
                // Web.config changes, and the 3-second wait gives it time.
                File.WriteAllText(strPath, strConfig.Replace(strFrom, strTo));
                Thread.Sleep(3000);
                act();
            }
            finally
            {
                // The original text is restored even when act throws, with the same wait, so later
                // tests see the original settings.
                File.WriteAllText(strPath, strConfig);
                Thread.Sleep(3000);
            }
        }

        public static object DbScalar(string strSql)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(OFConString))
            using (NpgsqlCommand cmd = new NpgsqlCommand(strSql, conn))
            {
                conn.Open();
                // Runs the SQL exactly as given, without parameters.
                return cmd.ExecuteScalar();
            }
        }

        public static string ErrorLogText()
        {
            string strFolder = Path.Combine(WebRoot, "Files", "Log");
            // Concatenates all log files in listing order, or returns "" before any log exists.
            return Directory.Exists(strFolder) ? string.Concat(Directory.GetFiles(strFolder).Select(File.ReadAllText)) : "";
        }

        private static string FindWebRoot()
        {
            DirectoryInfo objDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries to the folder that holds src/Web/Web.config; if no
            // ancestor has it, Parent becomes null and the loop throws.
            while (!File.Exists(Path.Combine(objDir.FullName, "src", "Web", "Web.config")))
                objDir = objDir.Parent;
            return Path.Combine(objDir.FullName, "src", "Web");
        }
    }
}
