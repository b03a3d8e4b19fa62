/*
 * Builds a grid of pending orders for the logged-in user and sends them to the trading business
 * layer. Rows come either one at a time, from hidBlkOEData through the hidden add button, or in
 * bulk from an uploaded CSV, and they are submitted in three ways: checked rows, checked rows of
 * one market only, or all rows. The working set lives in ViewState["BlkData"] as a DataTable of
 * two unnamed leading columns followed by named string columns. Nearly every handler reads that
 * table, builds or edits a table, writes it back and rebinds FTReportGridUC1, and grid row i is
 * read as table row i. ViewState["ErrorReport"] keeps the latest failure table for CSV download.
 * Page_Load also rewrites a per-user upload template on every request, with product type names
 * mapped.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Globalization;
using FTWebControl;
using FT;
using FT.TradingBL;
using FT.GenericBL;
using System.Collections.Generic;
using System.Linq;

public partial class Trading_BulkOrderEntry : FT.BasePage
{
    string strNormalMktSegID = string.Empty;
    string strMappedMktSegmentID = string.Empty;
    Char[] chPipeDelimeter = { '|' };
    Char[] chNameDelimeter = { '=' };
    /// <summary>
    /// Cell positions of the named grid columns, found by header text when the header row binds and
    /// then used for the data and footer rows of the same bind; -1 means the header has not been
    /// seen yet in this request.
    /// </summary>
    int intMktSegID = -1;
    int intInstName = -1;
    int intSymbol = -1;
    int intSeries = -1;
    int intExpDate = -1;
    int intStrikePrice = -1;
    int intOptionType = -1;
    int intProdType = -1;
    int intBuySell = -1;
    int intOrderType = -1;
    int intTotalQty = -1;
    int intPrice = -1;
    int intDiscQty = -1;
    int intTriggerPrice = -1;
    int intValidity = -1;
    int intDays = -1;
    int intUserRemarks = -1;
    int intToken = -1;
    int intDecimalLoc = -1;
    int intMktLot = -1;
    int intPriceTick = -1;
    int intInstrumentID = 0;
    /// <summary>
    /// Copied from the session user in Page_Load. Both submit paths compare it with the offline
    /// login mode to decide whether market status comes from the server or from the hidMarketStatus
    /// field.
    /// </summary>
    protected int intGetLoginMode = 0;
    /// <summary>
    /// Set in Page_Load before the first-load setup, so the segment lookup in
    /// FillMarketSegmentCheckBoxList gets the current device flag.
    /// </summary>
    protected bool IsMobileRequest = false;

    /// <summary>
    /// Runs on every request, first load and postbacks alike, before any button or grid event
    /// handler. It resets the per-request labels and counters, so only the handler that runs in
    /// this postback fills them.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // The OEUC calls run on every request, not only the first load, so its lists and
            // defaults are rebuilt before any handler reads them.
            OEUC.PopulateDataonPageLoad();
            OEUC.PopulateOrderTypes();
            OEUC.PopulateProductTypes();
            OEUC.PopulateValidity();
            OEUC.SetDefaultProductType();
            OEUC.FillClientID();
            OEUC.GetLoggedInMode();

            // The button is never shown. Its server click, btnhidAdd_Click, is what adds or
            // replaces a single row from hidBlkOEData.
            btnhidAdd.Attributes.Add("style", "display:none");

            // Messages and upload/submit counters are blanked here on each request. Whatever a
            // handler writes later in the same request is what the user sees.
            lblErrMsg.Text = string.Empty;
            lblMarketSegmentIdErrorMsg.Text = string.Empty;
            lblRecExceed.Text = string.Empty;
            tdTotalRecords.InnerHtml = string.Empty;
            tdSucessRecords.InnerHtml = string.Empty;
            tdFailedRecords.InnerHtml = string.Empty;
            tdDiscarded.InnerHtml = string.Empty;
            tdTotalOrdersSend.InnerHtml = string.Empty;
            tdSuccessOrders.InnerHtml = string.Empty;
            tdFailedOrders.InnerHtml = string.Empty;
            btnSubmitDisbaled.Style.Add("display", "none");
            btnDeleteDisabled.Style.Add("display", "none");
            // Shows the configured cap on grid rows. Every remaining-count label on the page is
            // this cap minus the rows bound to the grid.
            lblTotalEntry1.Text = ConfigManager.CONST_MAX_BULKORDERALLWOEDINGRID.ToString();
            intGetLoginMode = SessionManager.GetLoggedinUser.LoginMode;
            IsMobileRequest = Utility.IsMobileDevice();

            // Runs before the first-load block. If it throws, for example when the master template
            // file cannot be read, control jumps to the catch and the checklist fill and button
            // setup below are skipped for that request.
            UpdateBulkUploadcsvFile();
            if (!this.Page.IsPostBack)
            {
                // The checklist is bound only on the first load. On postbacks its items and ticks
                // come back from the posted form and view state, and IsMarketSegmentChecked reads
                // them there.
                FillMarketSegmentCheckBoxList();
                lblGrid.Text = "Add records for Bulk Order Entry";
                divLoadRecord.Style.Add("display", "none");
                divOrderSend.Style.Add("display", "none");
                divSubmitBtn.Style.Add("display", "none");
                // On a first load the grid has not been bound yet, so this normally equals the
                // full cap.
                lblEntryRem1.Text = Convert.ToString(ConfigManager.CONST_MAX_BULKORDERALLWOEDINGRID - FTReportGridUC1.Rows.Count);
                // Writes "true" or "false" into the div's markup, so client-side code can read the
                // user's state.
                divUserStatus.InnerHtml = IsInactiveUser.ToString().ToLower();
                // An inactive user sees the page, but every upload, save, submit and delete button
                // is disabled.
                if (IsInactiveUser)
                {
                    btnBlkUpload.Enabled = false;
                    btnSaveToFile.Enabled = false;
                    btnSubmitDisbaled.Enabled = false;
                    btnSubmitSelected.Enabled = false;
                    btnSubmitAll.Enabled = false;
                    btnDelete.Enabled = false;
                    btnDeleteDisabled.Enabled = false;
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLog.WriteLog("BulkOrderEntry.aspx", "Page_Load", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    /// <summary>
    /// Fills the market segment checklist from the exchanges the session user may trade. The text
    /// comes from the Exchange column and the value from the SegmentId column. GetMarketSegmentName
    /// and IsMarketSegmentChecked later match item values against CommonMethods.GetMarketSegmentID,
    /// so both sides have to use the same segment ids.
    /// </summary>
    private void FillMarketSegmentCheckBoxList()
    {
        try
        {
            DataTable dtMktSegments = CommonMethods.GetExchangeswithNormalSegmentId(SessionManager.GetLoggedinUser.ExchangesAllowed, true, IsMobileRequest);
            
            chklstMarketSegmentId.DataSource = dtMktSegments;
            chklstMarketSegmentId.DataTextField = "Exchange";
            chklstMarketSegmentId.DataValueField = "SegmentId";

            chklstMarketSegmentId.DataBind();
            // Every item starts ticked, so by default no row is held back by the segment filter in
            // SubmitSelectedOrders.
            foreach (ListItem MarketSegItem in chklstMarketSegmentId.Items)
            {
                MarketSegItem.Selected = true;
            }
            
        }
        catch (Exception ex)
        {
            ErrorLog.WriteLog("BulkOrderEntry.aspx", "FillMarketSegmentCheckBoxList", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }
    /// <summary>
    /// Server side of the hidden add button. It binds whatever BindBulkEntryGrid returns, which may
    /// be the table with a new row, with a replaced row, or unchanged when the cap was hit. It then
    /// recomputes the remaining count and shows the submit buttons once there is any row.
    /// </summary>
    protected void btnhidAdd_Click(object sender, EventArgs e)
    {
        try
        {
            FTReportGridUC1.DataSource = BindBulkEntryGrid();
            FTReportGridUC1.DataBind();
            lblEntryRem1.Text = Convert.ToString(ConfigManager.CONST_MAX_BULKORDERALLWOEDINGRID - FTReportGridUC1.Rows.Count);
            if (FTReportGridUC1.Rows.Count > 0)
                divSubmitBtn.Style.Add("display", "");
        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "btnhidAdd_Click", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }
    /// <summary>
    /// Turns the pipe-delimited order posted in hidBlkOEData into one grid row. An empty
    /// GatewayOrderNo means append. A non-empty value is read as the index of an existing row to
    /// replace in place. When ViewState already holds the grid, ReturnSuccessDTSchema hands back
    /// that same table object, so the edits below go straight into it. On any exception the error
    /// is logged and the table is returned as it stood.
    /// </summary>
    public DataTable BindBulkEntryGrid() //this is calling in btnhidAdd_Click
    {
        DataTable dtReturn = new DataTable();
        try
        {

            FT.TradingBL.BulkOrderEntry objBlkOE = new FT.TradingBL.BulkOrderEntry();

            // The business object parses the raw hidden-field text and exposes each field as a
            // property that AddDataRow reads by name.
            objBlkOE.SetOrderParameters(hidBlkOEData.Value);

            dtReturn = ReturnSuccessDTSchema();

            // Below the cap, both append and replace are allowed. At the cap only a replacement
            // gets through, because it does not change the row count.
            if (dtReturn.Rows.Count < ConfigManager.CONST_MAX_BULKORDERALLWOEDINGRID)
            {
                DataRow drBlkOE = dtReturn.NewRow();
                AddDataRow(ref drBlkOE, objBlkOE);

                // Append case. With 3 rows and an empty GatewayOrderNo, the new row becomes row 3
                // and the count becomes 4.
                if (objBlkOE.GatewayOrderNo.Length == 0)
                {
                    dtReturn.Rows.Add(drBlkOE);
                }
                else
                {
                    // Replace case. RemoveAt then InsertAt at the same index keeps the other rows
                    // in place. With 3 rows and GatewayOrderNo "1", old row 1 is dropped, the new
                    // row takes index 1, and the count stays 3. A non-numeric or out-of-range
                    // value throws here and ends up in the catch.
                    dtReturn.Rows.RemoveAt(Convert.ToInt32(objBlkOE.GatewayOrderNo));
                    dtReturn.Rows.InsertAt(drBlkOE, Convert.ToInt32(objBlkOE.GatewayOrderNo));
                }
                // Storing the table is what makes the change last past this request, and the grid,
                // delete and submit handlers all read from this key.
                this.ViewState["BlkData"] = dtReturn;
            }
            else
            {
                // At the cap, an edit of an existing row is still applied, while a new row is
                // refused with the limit message and ViewState is left as it was.
                if (objBlkOE.GatewayOrderNo.Length != 0)
                {
                    DataRow drBlkOE = dtReturn.NewRow();
                    AddDataRow(ref drBlkOE, objBlkOE);

                    dtReturn.Rows.RemoveAt(Convert.ToInt32(objBlkOE.GatewayOrderNo));
                    dtReturn.Rows.InsertAt(drBlkOE, Convert.ToInt32(objBlkOE.GatewayOrderNo));
                    this.ViewState["BlkData"] = dtReturn;
                }
                else
                {
                    lblRecExceed.Text = "No. of records allowed for Bulk Order exceeds permissible limit of " + ConfigManager.CONST_MAX_BULKORDERALLWOEDINGRID.ToString();
                }
            }

            // The placeholder caption is cleared once there is at least one row to show.
            if (dtReturn.Rows.Count > 0)
            {
                lblGrid.Text = string.Empty;
            }
        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "BindOrderToBulkEntryGrid", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
        return dtReturn;
    }
    /// <summary>
    /// Copies the twenty order properties into the row by column name, so the column order of the
    /// schema does not matter. The two unnamed leading columns are left unset. If a named column is
    /// missing, the indexer throws and the error is logged, and the caller still adds the partly
    /// filled row.
    /// </summary>
    public void AddDataRow(ref DataRow drBlkOE, FT.TradingBL.BulkOrderEntry objBlkOE)
    {
        try
        {
            drBlkOE["MarketSegment"] = objBlkOE.Exchange;
            drBlkOE["InstrumentName"] = objBlkOE.Instrument;
            drBlkOE["Symbol"] = objBlkOE.Symbol;
            drBlkOE["Series"] = objBlkOE.Series;
            drBlkOE["ExpiryDate"] = objBlkOE.ExpiryDate;
            drBlkOE["StrikePrice"] = objBlkOE.StrikePrice;
            drBlkOE["OptionType"] = objBlkOE.OptionType;
            drBlkOE["ProductType"] = objBlkOE.ProductType;
            drBlkOE["BuySell"] = objBlkOE.BuySell;
            drBlkOE["OrderType"] = objBlkOE.OrderType;
            drBlkOE["TotalQuantity"] = objBlkOE.TotalQty;
            drBlkOE["Price"] = objBlkOE.Price;
            drBlkOE["DisclosedQuantity"] = objBlkOE.DisclosedQty;
            drBlkOE["TriggerPrice"] = objBlkOE.TriggerPrice;
            drBlkOE["Validity"] = objBlkOE.Validity;
            drBlkOE["Days"] = objBlkOE.Days;
            drBlkOE["Token"] = objBlkOE.Token;
            drBlkOE["DecimalLocator"] = objBlkOE.DecimalLocator;
            drBlkOE["MarketLot"] = objBlkOE.MarketLot;
            drBlkOE["PriceTick"] = objBlkOE.PriceTick;

        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "AddDataRow", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    /// <summary>
    /// Bulk load from a CSV upload. The posted file is saved under a temporary batch name, parsed
    /// into a string table keyed by its own header line, and validated by the business layer. Valid
    /// rows are then appended to the grid up to the free slots left under the cap. The finally
    /// block closes the reader and deletes the temporary file on every path, including the early
    /// returns inside the try.
    /// </summary>
    protected void btnBlkUpload_Click(object sender, EventArgs e)
    {
        DataTable dtFinalData = new DataTable();
        int intRemRec = 0;
        string strFilePath = string.Empty;
        FileStream fs = null;
        StreamReader sRead = null;
        try
        {
            // No file chosen. The existing ViewState rows are rebound so the grid does not go
            // empty after the postback, and the loader indicator is hidden again.
            if (BlkFileUpload.PostedFile.FileName.Trim().Length == 0)
            {
                lblErrMsg.Text = "Please select a file to upload";
                BlkFileUpload.Focus();
                FTReportGridUC1.DataSource = this.ViewState["BlkData"];
                FTReportGridUC1.DataBind();
                lblGrid.Text = string.Empty;
                spLoader1.Attributes.Add("class", "noDisplay");
                lblEntryRem1.Text = Convert.ToString(ConfigManager.CONST_MAX_BULKORDERALLWOEDINGRID - FTReportGridUC1.Rows.Count);
                return;
            }

            // Only the file name is checked, case-insensitively, for a .csv ending. The content is
            // judged later by the header rule and by ValidateBulkOrder.
            if (!BlkFileUpload.PostedFile.FileName.Trim().ToLower().EndsWith(".csv"))
            {
                lblErrMsg.Text = "Please select .csv file";
                BlkFileUpload.Focus();
                FTReportGridUC1.DataSource = this.ViewState["BlkData"];
                FTReportGridUC1.DataBind();
                lblGrid.Text = string.Empty;
                spLoader1.Attributes.Add("class", "noDisplay");
                lblEntryRem1.Text = Convert.ToString(ConfigManager.CONST_MAX_BULKORDERALLWOEDINGRID - FTReportGridUC1.Rows.Count);
                return;
            }
            // The path is relative, so Server.MapPath resolves it against the folder of the
            // current page. Since the literal has no trailing backslash, the check below always
            // adds one before the file name is appended.
            string folderPath = "..\\Files\\Upload";
            if (!folderPath.EndsWith("\\"))
            {
                folderPath = folderPath + "\\";
            }

            if (!Directory.Exists(Server.MapPath(folderPath)))
            {
                Directory.CreateDirectory(Server.MapPath(folderPath));
            }
            // The file takes a batch id generated from the user code, and ".csv" is appended after
            // MapPath has resolved the folder and name.
            strFilePath = Server.MapPath(folderPath + GenericMethods.GenerateBatchId(SessionManager.GetLoggedinUser.UserCode)) + ".csv";
            BlkFileUpload.SaveAs(strFilePath);
            string strLine = string.Empty;
            string[] strArr = null;
            fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            sRead = new StreamReader(fs);
            bool blColumnFlag = true;
            DataTable dtOrders = new DataTable("Details");
            dtFinalData = ReturnSuccessDTSchema();
            // The file is parsed only when the grid has room. intRemRec is the number of free
            // slots: with a cap of 100 and 40 rows already in the grid, 60 rows can still be
            // added.
            if (dtFinalData.Rows.Count < ConfigManager.CONST_MAX_BULKORDERALLWOEDINGRID)
            {
                intRemRec = ConfigManager.CONST_MAX_BULKORDERALLWOEDINGRID - dtFinalData.Rows.Count;
                while ((strLine = sRead.ReadLine()) != null)
                {
                    // The first non-empty line is taken as the header, and blank lines before it
                    // are skipped. It must split into exactly sixteen comma-separated names. Each
                    // name becomes a string column, so a name repeated in the header makes the
                    // column add throw and lands in the catch.
                    if (blColumnFlag)
                    {
                        if (strLine.Length > 0)
                        {
                            strArr = strLine.Split(new char[] { ',' });
                            if (strArr.Length == 16)
                            {
                                foreach (string str in strArr)
                                    dtOrders.Columns.Add(new DataColumn(str, typeof(string)));
                                blColumnFlag = false;
                            }
                            else
                            {
                                // A header with any other field count stops the upload with a
                                // message. The finally block still deletes the saved file.
                                lblErrMsg.Text = "Please select a valid file to upload";
                                BlkFileUpload.Focus();
                                FTReportGridUC1.DataSource = this.ViewState["BlkData"];
                                FTReportGridUC1.DataBind();
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Data lines fill columns by position. The split is on bare commas, so a
                        // quoted field that contains a comma counts as two fields. A line with
                        // more than sixteen fields throws on the extra index and ends in the
                        // catch, while a shorter line leaves its trailing columns empty.
                        if (strLine.Length > 0)
                        {
                            strArr = strLine.Split(new char[] { ',' });
                            DataRow dr = dtOrders.NewRow();
                            for (int i = 0; i < strArr.Length; i++)
                            {
                                dr[i] = strArr[i];
                            }
                            dtOrders.Rows.Add(dr);
                        }
                    }
                }

                // The business layer checks the parsed rows. Tables[0] holds rows that passed, in
                // grid column names, and Tables[1] holds the failures. The code below also uses
                // Tables[2] as a container for truncated copies.
                FT.TradingBL.BulkOrderEntry objValidateBlkData = new FT.TradingBL.BulkOrderEntry();
                DataSet dsReturn = objValidateBlkData.ValidateBulkOrder(dtOrders, SessionManager.GetLoggedinUser, true, false);
                if (dsReturn.Tables.Count > 0)
                {
                    // The strict comparison sends an exact fit to the truncation branch, which
                    // then copies every row and reports 0 discarded. With 60 free slots and 45
                    // valid rows, all 45 are merged here. With 75 valid rows, the other branch
                    // runs.
                    if (dsReturn.Tables[0].Rows.Count < intRemRec)
                    {
                        // Merge matches columns by name, so the validated rows land in the grid's
                        // named columns. The two unnamed leading columns, which DataTable gives
                        // default names, stay empty.
                        dtFinalData.Merge(dsReturn.Tables[0]);
                        tdTotalRecords.InnerHtml = Convert.ToString(dtOrders.Rows.Count);
                        tdSucessRecords.InnerHtml = Convert.ToString(dsReturn.Tables[0].Rows.Count);
                        tdFailedRecords.InnerHtml = Convert.ToString(dsReturn.Tables[1].Rows.Count);
                        tdDiscarded.InnerHtml = "0";
                    }
                    else
                    {
                        // Copies only the first intRemRec valid rows, field by field, into
                        // Tables[2], and only those are merged. With 60 free slots, 75 valid rows
                        // and Tables[2] starting empty, 60 rows are added and the discarded count
                        // shows 75 - 60 = 15.
                        for (int intCounter1 = 0; intCounter1 < intRemRec; intCounter1++)
                        {
                            DataRow drRow = dsReturn.Tables[2].NewRow();
                            drRow["MarketSegment"] = dsReturn.Tables[0].Rows[intCounter1]["MarketSegment"];
                            drRow["InstrumentName"] = dsReturn.Tables[0].Rows[intCounter1]["InstrumentName"];
                            drRow["Symbol"] = dsReturn.Tables[0].Rows[intCounter1]["Symbol"];
                            drRow["Series"] = dsReturn.Tables[0].Rows[intCounter1]["Series"];
                            drRow["ExpiryDate"] = dsReturn.Tables[0].Rows[intCounter1]["ExpiryDate"];
                            drRow["StrikePrice"] = dsReturn.Tables[0].Rows[intCounter1]["StrikePrice"];
                            drRow["OptionType"] = dsReturn.Tables[0].Rows[intCounter1]["OptionType"];
                            drRow["ProductType"] = dsReturn.Tables[0].Rows[intCounter1]["ProductType"];
                            drRow["BuySell"] = dsReturn.Tables[0].Rows[intCounter1]["BuySell"];
                            drRow["OrderType"] = dsReturn.Tables[0].Rows[intCounter1]["OrderType"];
                            drRow["TotalQuantity"] = dsReturn.Tables[0].Rows[intCounter1]["TotalQuantity"];
                            drRow["Price"] = dsReturn.Tables[0].Rows[intCounter1]["Price"];
                            drRow["DisclosedQuantity"] = dsReturn.Tables[0].Rows[intCounter1]["DisclosedQuantity"];
                            drRow["TriggerPrice"] = dsReturn.Tables[0].Rows[intCounter1]["TriggerPrice"];
                            drRow["Validity"] = dsReturn.Tables[0].Rows[intCounter1]["Validity"];
                            drRow["Days"] = dsReturn.Tables[0].Rows[intCounter1]["Days"];
                            drRow["Token"] = dsReturn.Tables[0].Rows[intCounter1]["Token"];
                            drRow["MarketLot"] = dsReturn.Tables[0].Rows[intCounter1]["MarketLot"];
                            drRow["PriceTick"] = dsReturn.Tables[0].Rows[intCounter1]["PriceTick"];
                            drRow["DecimalLocator"] = dsReturn.Tables[0].Rows[intCounter1]["DecimalLocator"];
                            dsReturn.Tables[2].Rows.Add(drRow);
                        }
                        dtFinalData.Merge(dsReturn.Tables[2]);
                        tdTotalRecords.InnerHtml = Convert.ToString(dtOrders.Rows.Count);
                        tdSucessRecords.InnerHtml = Convert.ToString(dsReturn.Tables[2].Rows.Count);
                        tdFailedRecords.InnerHtml = Convert.ToString(dsReturn.Tables[1].Rows.Count);
                        tdDiscarded.InnerHtml = Convert.ToString(dsReturn.Tables[0].Rows.Count - dsReturn.Tables[2].Rows.Count);
                    }
                    // The failure table is kept for lnkShowErrorLog_Click. The link is enabled
                    // only when there is at least one failure to download.
                    this.ViewState["ErrorReport"] = dsReturn.Tables[1];
                    if (dsReturn.Tables[1].Rows.Count == 0)
                    {
                        lnkShowErrorLog.Enabled = false;
                    }
                    else
                    {
                        lnkShowErrorLog.Enabled = true;
                    }
                    // The merged table becomes the grid's state. Later handlers index it by grid
                    // row position.
                    this.ViewState["BlkData"] = dtFinalData;
                    FTReportGridUC1.DataSource = dtFinalData;
                    FTReportGridUC1.DataBind();
                    lblEntryRem1.Text = Convert.ToString(ConfigManager.CONST_MAX_BULKORDERALLWOEDINGRID - FTReportGridUC1.Rows.Count);
                    lblErrMsg.Text = string.Empty;
                }
                else
                {
                    // A result with no tables is treated as an invalid file. The grid is rebound
                    // with the rows it already had.
                    lblErrMsg.Text = "Please select a valid file to upload";
                    spLoader1.Attributes.Add("class", "noDisplay");
                    BlkFileUpload.Focus();
                    FTReportGridUC1.DataSource = dtFinalData;
                    FTReportGridUC1.DataBind();
                    lblEntryRem1.Text = Convert.ToString(ConfigManager.CONST_MAX_BULKORDERALLWOEDINGRID - FTReportGridUC1.Rows.Count);
                }

                if (dtFinalData.Rows.Count > 0)
                    divSubmitBtn.Style.Add("display", "");
                lblGrid.Text = string.Empty;
            }
            else
            {
                // The grid was already full. The file is saved but not read, the table is stored
                // and rebound as is, and the limit message is shown.
                this.ViewState["BlkData"] = dtFinalData;
                FTReportGridUC1.DataSource = dtFinalData;
                FTReportGridUC1.DataBind();
                lblEntryRem1.Text = Convert.ToString(ConfigManager.CONST_MAX_BULKORDERALLWOEDINGRID - FTReportGridUC1.Rows.Count);
                lblRecExceed.Text = "No. of records allowed for Bulk Order exceeds permissible limit of " + ConfigManager.CONST_MAX_BULKORDERALLWOEDINGRID.ToString();
                lnkShowErrorLog.Enabled = false;
            }

            // After an upload, the load summary panel is shown and the send summary panel is
            // hidden.
            divLoadRecord.Style.Add("display", "");
            divOrderSend.Style.Add("display", "none");
            spLoader1.Attributes.Add("class", "noDisplay");
        }
        catch (Exception ex)
        {
            // Any exception during saving, parsing or validation is shown to the user as the same
            // invalid-file message and is logged.
            lblErrMsg.Text = "Please select a valid file to upload";
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "btnBlkUpload_Click", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
        finally
        {
            // The reader is closed before its stream, and only if it was opened. The early returns
            // before the save leave both streams null.
            if (sRead != null)
            {
                sRead.Close();
                sRead.Dispose();
            }
            if (fs != null)
            {
                fs.Close();
                fs.Dispose();
            }
            // Deleting the temporary copy keeps the upload folder from growing. A failure to
            // delete is ignored so it cannot replace the outcome the user already sees.
            if (File.Exists(strFilePath))
            {
                try
                {
                    File.Delete(strFilePath);
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Returns the grid table from ViewState when one exists, as the same object, so callers that
    /// add or remove rows change the stored table directly. Otherwise it returns a new, empty table
    /// with the grid schema, which is stored only when a caller assigns it to ViewState. The column
    /// list must stay identical to DTSchema's, because rows are moved between tables of both
    /// origins by column name.
    /// </summary>
    private DataTable ReturnSuccessDTSchema()
    {
        DataTable dt = new DataTable();
        try
        {
            if (this.ViewState["BlkData"] == null)
            {
                // The two unnamed columns line up with the first two grid cells, where RowCreated
                // places the delete button and the row checkbox.
                dt.Columns.Add("");
                dt.Columns.Add("");
                dt.Columns.Add("MarketSegment", typeof(System.String));
                dt.Columns.Add("InstrumentName", typeof(System.String));
                dt.Columns.Add("Symbol", typeof(System.String));
                dt.Columns.Add("Series", typeof(System.String));
                dt.Columns.Add("ExpiryDate", typeof(System.String));
                dt.Columns.Add("StrikePrice", typeof(System.String));
                dt.Columns.Add("OptionType", typeof(System.String));
                dt.Columns.Add("ProductType", typeof(System.String));
                dt.Columns.Add("BuySell", typeof(System.String));
                dt.Columns.Add("OrderType", typeof(System.String));
                dt.Columns.Add("TotalQuantity", typeof(System.String));
                dt.Columns.Add("Price", typeof(System.String));
                dt.Columns.Add("DisclosedQuantity", typeof(System.String));
                dt.Columns.Add("TriggerPrice", typeof(System.String));
                dt.Columns.Add("Validity", typeof(System.String));
                dt.Columns.Add("Days", typeof(System.String));
                dt.Columns.Add("Token", typeof(System.String));
                dt.Columns.Add("DecimalLocator", typeof(System.String));
                dt.Columns.Add("MarketLot", typeof(System.String));
                dt.Columns.Add("PriceTick", typeof(System.String));
            }

            if (this.ViewState["BlkData"] != null)
            {
                dt = (DataTable)this.ViewState["BlkData"];
            }
        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "ReturnSuccessDTSchema", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }

        return dt;
    }

    /// <summary>
    /// Downloads ViewState["ErrorReport"], the failures from the last upload or the last submit,
    /// whichever ran most recently. The table is first written as CSV to a per-user file in the
    /// configured CSV folder, and that file is then streamed back as the response.
    /// </summary>
    protected void lnkShowErrorLog_Click(object sender, EventArgs e)
    {
        try
        {
            // Fixing the en-GB culture keeps the month abbreviation in the name from depending on
            // the server's culture. The format gives a two-digit day, an abbreviated month and a
            // four-digit year, so repeated downloads on the same day overwrite the same file.
            CultureInfo culture = new CultureInfo("en-GB");
            string strFileName = DateTime.Now.ToString("ddMMMyyyy", culture);
            string strFlName = "UploadErrors" + strFileName + ".csv";
            string strFilePath = ConfigManager.CSV_FOLDER_PATH + "\\" + SessionManager.GetLoggedinUser.UserCode + "_" + strFlName;

            if (this.ViewState["ErrorReport"] != null)
            {
                DataTable dt = (DataTable)this.ViewState["ErrorReport"];

                if (!Directory.Exists(ConfigManager.CSV_FOLDER_PATH))
                {
                    Directory.CreateDirectory(ConfigManager.CSV_FOLDER_PATH);
                }
                // CreateText overwrites any file already at this path. The header row uses the
                // column names and each data row uses the cell values, all passed through
                // GenericMethods.GetWriteableValue.
                System.IO.StreamWriter objstreamwriter = System.IO.File.CreateText(strFilePath);
                string[] strArr;

                strArr = new string[dt.Columns.Count];
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    strArr[i] = dt.Columns[i].ColumnName;
                    strArr[i] = GenericMethods.GetWriteableValue(strArr[i]);
                }

                objstreamwriter.WriteLine(String.Join(",", strArr));


                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    strArr = new string[dt.Columns.Count];
                    for (int k = 0; k < dt.Columns.Count; k++)
                    {
                        object obj = dt.Rows[j][k];
                        strArr[k] = GenericMethods.GetWriteableValue(obj);
                    }

                    objstreamwriter.WriteLine(String.Join(",", strArr));
                }
                objstreamwriter.Close();


                // clear the buffer stream
                Response.ClearContent();
                // add the header that specifies the default filename for the
                // Download/SaveAs dialog box
                Response.AddHeader("content-disposition",
                                     "attachment; filename=" + strFlName);
                // set the HTTP content type to Excel
                Response.ContentType = "application/excel";
                StreamReader sr = new StreamReader(strFilePath);
                Response.Write(sr.ReadToEnd());
                sr.Close();
                Response.Flush();
                // Response.End stops the request by raising ThreadAbortException. The catch below
                // receives it too and logs it before the runtime raises it again.
                Response.End();
            }
        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "lnkShowErrorLog_Click", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    /// <summary>
    /// Saves the current grid rows as a CSV download. The file name carries a timestamp formatted
    /// with the en-GB culture, whose hh is the 12-hour clock, so the same minute and second in the
    /// morning and the afternoon produce the same name. Nothing happens when the grid table has
    /// never been stored.
    /// </summary>
    protected void btnSaveToFile_Click(object sender, EventArgs e)
    {
        try
        {
            if (this.ViewState["BlkData"] != null)
            {
                CultureInfo culture = new CultureInfo("en-GB");
                string strFileName = DateTime.Now.ToString("ddMMMyyyy_hhmmss", culture);
                DataTable dt = (DataTable)this.ViewState["BlkData"];
                ExportToCSV(dt, "BulkOrder_" + strFileName, true);
            }
        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "btnSaveToFile_Click", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    /// <summary>
    /// Writes the table with CreateCSV to a per-user file in the configured CSV folder, then sends
    /// that file's text as a text/csv attachment. Content-Length is taken from the size of the file
    /// on disk. The first catch exists because Response.End always raises ThreadAbortException; it
    /// is logged there and the runtime raises it again after the catch.
    /// </summary>
    private void ExportToCSV(DataTable dt, string strFileName, Boolean WriteHeader)
    {
        try
        {
            string strFilePath = ConfigManager.CSV_FOLDER_PATH + "\\" + SessionManager.GetLoggedinUser.UserCode + "_" + strFileName + ".csv";

            if (!Directory.Exists(ConfigManager.CSV_FOLDER_PATH))
            {
                Directory.CreateDirectory(ConfigManager.CSV_FOLDER_PATH);
            }

            CreateCSV(dt, strFilePath, WriteHeader);

            FileInfo objfileinfo = new FileInfo(strFilePath);

            // Buffered headers and content are discarded before the attachment headers are set, so
            // no page markup is mixed into the file.
            Response.Clear();
            Response.ClearHeaders();
            Response.ClearContent();
            Response.Clear();
            Response.ClearHeaders();
            Response.ClearContent();
            Response.AddHeader("content-disposition",
                "attachment; filename=" + strFileName + ".csv");
            Response.AddHeader("Content-Type", "text/csv");
            Response.ContentType = "text/csv";
            Response.AddHeader("Content-Length", objfileinfo.Length.ToString());
            Response.AddHeader("Pragma", "public");
            StreamReader sr = new StreamReader(strFilePath);
            Response.Write(sr.ReadToEnd());
            sr.Close();
            Response.End();
        }
        catch (System.Threading.ThreadAbortException ex)
        {
            ErrorLog.WriteLog("BulkOrderEntry.aspx", "WriteToExcel", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
        catch (Exception ex)
        {
            ErrorLog.WriteLog("BulkOrderEntry.aspx", "ExportToCSV", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    /// <summary>
    /// Writes the header and row lines for only the sixteen order columns listed in the dictionary,
    /// in the table's column order. Token, DecimalLocator, MarketLot, PriceTick and the two unnamed
    /// columns are left out, which leaves the sixteen fields the upload handler requires of a
    /// header. The header is written together with the first row, so a table with no rows produces
    /// an empty file.
    /// </summary>
    private void CreateCSV(DataTable dt, string strFilePath, Boolean WriteHeader)
    {
        try
        {
            // Output the CSV file 
            StreamWriter sw = File.CreateText(strFilePath);

            // The dictionary is used only as a set of column names to keep. Keys and values are
            // identical, and only ContainsKey is called on it.
            Dictionary<string, string> dctCsvColNames = new Dictionary<string, string>();
            dctCsvColNames.Add("MarketSegment", "MarketSegment");
            dctCsvColNames.Add("InstrumentName", "InstrumentName");
            dctCsvColNames.Add("Symbol", "Symbol");
            dctCsvColNames.Add("Series", "Series");
            dctCsvColNames.Add("ExpiryDate", "ExpiryDate");
            dctCsvColNames.Add("StrikePrice", "StrikePrice");
            dctCsvColNames.Add("OptionType", "OptionType");
            dctCsvColNames.Add("ProductType", "ProductType");
            dctCsvColNames.Add("BuySell", "BuySell");
            dctCsvColNames.Add("OrderType", "OrderType");
            dctCsvColNames.Add("TotalQuantity", "TotalQuantity");
            dctCsvColNames.Add("Price", "Price");
            dctCsvColNames.Add("DisclosedQuantity", "DisclosedQuantity");
            dctCsvColNames.Add("TriggerPrice", "TriggerPrice");
            dctCsvColNames.Add("Validity", "Validity");
            dctCsvColNames.Add("Days", "Days");

            DataColumnCollection dc = dt.Columns;
            string stCol = string.Empty;
            string strRow = string.Empty;
            string[] strArr = null;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (i == 0)
                {
                    for (int j = 0; j < dc.Count; j++)
                    {
                        stCol = dc[j].ColumnName;
                        if (dctCsvColNames.ContainsKey(stCol))
                        {
                            strRow = strRow + GetWriteableValue(stCol) + ",";
                        }
                    }
                    // Removes the comma left after the last kept name. For example
                    // "MarketSegment,...,Days," loses its final character.
                    strRow = strRow.Substring(0, strRow.Length - 1);

                    strArr = strRow.Split(new char[] { ',' });

                    sw.WriteLine(String.Join(",", strArr));
                }
                strRow = string.Empty;
                strArr = null;
                for (int j = 0; j < dc.Count; j++)
                {
                    stCol = dc[j].ColumnName;
                    if (dctCsvColNames.ContainsKey(stCol))
                    {
                        // Values are read by the same column index j that passed the name test, so
                        // each value sits under its own header.
                        strRow = strRow + GetWriteableValue(dt.Rows[i][j]) + ",";
                    }
                }
                strRow = strRow.Substring(0, strRow.Length - 1);

                strArr = strRow.Split(new char[] { ',' });

                sw.WriteLine(String.Join(",", strArr));
            }

            sw.Close();
        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "CreateCSV", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    /// <summary>
    /// Makes one value safe for a comma-separated line. null and DBNull become empty text, and text
    /// containing a comma is wrapped in double quotes, so A,B is written as "A,B" and reads back as
    /// one field. Anything else is written as its ToString result.
    /// </summary>
    private static string GetWriteableValue(object o)
    {
        if (o == null || o == Convert.DBNull)
            return "";

        if (o.ToString().IndexOf(",") == -1)
            return o.ToString();

        return "\"" + o.ToString() + "\"";
    }

    /// <summary>
    /// The empty override removes the page's check that a control renders inside a server form.
    /// </summary>
    public override void VerifyRenderingInServerForm(Control control)
    {

    }

    /// <summary>
    /// Runs for every grid row after it is bound. The header pass has to come first, because it
    /// stores the cell index of each named column, and the data and footer passes then use those
    /// indexes to hide the internal columns and build the symbol link. If a name is not found, its
    /// index stays -1, the indexer throws, and the catch logs it, leaving the rest of that row's
    /// setup undone.
    /// </summary>
    protected void FTReportGridUC1_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            string strOrdAddModGridOnclick = string.Empty;

            if (e.Row.RowType == DataControlRowType.Header)
            {
                // Indexes are matched against the raw column names. This must happen before the
                // localisation loop below replaces the header texts, or no name would match.
                for (int i = 0; i < e.Row.Cells.Count; i++)
                {
                    if (e.Row.Cells[i].Text == "MarketSegment")
                    {
                        intMktSegID = i;
                    }
                    else if (e.Row.Cells[i].Text == "InstrumentName")
                    {
                        intInstName = i;
                    }
                    else if (e.Row.Cells[i].Text == "Symbol")
                    {
                        intSymbol = i;
                    }
                    else if (e.Row.Cells[i].Text == "Series")
                    {
                        intSeries = i;
                    }
                    else if (e.Row.Cells[i].Text == "ExpiryDate")
                    {
                        intExpDate = i;
                    }
                    else if (e.Row.Cells[i].Text == "StrikePrice")
                    {
                        intStrikePrice = i;
                    }
                    else if (e.Row.Cells[i].Text == "OptionType")
                    {
                        intOptionType = i;
                    }
                    else if (e.Row.Cells[i].Text == "ProductType")
                    {
                        intProdType = i;
                    }
                    else if (e.Row.Cells[i].Text == "BuySell")
                    {
                        intBuySell = i;
                    }
                    else if (e.Row.Cells[i].Text == "OrderType")
                    {
                        intOrderType = i;
                    }
                    else if (e.Row.Cells[i].Text == "TotalQuantity")
                    {
                        intTotalQty = i;
                    }
                    else if (e.Row.Cells[i].Text == "Price")
                    {
                        intPrice = i;
                    }
                    else if (e.Row.Cells[i].Text == "DisclosedQuantity")
                    {
                        intDiscQty = i;
                    }
                    else if (e.Row.Cells[i].Text == "TriggerPrice")
                    {
                        intTriggerPrice = i;
                    }
                    else if (e.Row.Cells[i].Text == "Validity")
                    {
                        intValidity = i;
                    }
                    else if (e.Row.Cells[i].Text == "Days")
                    {
                        intDays = i;
                    }
                    else if (e.Row.Cells[i].Text == "Token")
                    {
                        intToken = i;
                    }
                    else if (e.Row.Cells[i].Text == "DecimalLocator")
                    {
                        intDecimalLoc = i;
                    }
                    else if (e.Row.Cells[i].Text == "MarketLot")
                    {
                        intMktLot = i;
                    }
                    else if (e.Row.Cells[i].Text == "PriceTick")
                    {
                        intPriceTick = i;
                    }
                }

                // Cell 0 and the Token, DecimalLocator, MarketLot and PriceTick cells are hidden.
                // The data and footer rows hide the same cells so the columns stay aligned with
                // the header.
                e.Row.Cells[0].Text = "";
                e.Row.Cells[0].Visible = false;
                e.Row.Cells[intToken].Visible = false;
                e.Row.Cells[intDecimalLoc].Visible = false;
                e.Row.Cells[intMktLot].Visible = false;
                e.Row.Cells[intPriceTick].Visible = false;

                // Header captions from index 2 onward are swapped for culture-specific names. The
                // two leading cells are skipped.
                for (int i = 2; i < e.Row.Cells.Count; i++)
                {
                    string strCulValue = ResourceManager.GetCultureSpecificNames(e.Row.Cells[i].Text);
                    e.Row.Cells[i].Text = strCulValue;
                }

            }
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                for (int i = 0; i < e.Row.Cells.Count; i++)
                {
                    // Only the symbol cell is changed. Its text becomes a link whose client click
                    // loads the row's values into the order form for editing.
                    if (i == intSymbol)
                    {
                        LinkButton lbSymbol = new LinkButton();
                        lbSymbol.Text = e.Row.Cells[intSymbol].Text;
                        lbSymbol.ToolTip = "Click here to modify record";
                        lbSymbol.CssClass = "mwSymTxt txtbd";
                        // Builds numbered key=value pairs joined by pipes, each key taking the
                        // cell shown beside it. Some keys are sent empty. "&nbsp;" is stripped
                        // because empty bound cells render as that entity. The row's position in
                        // the grid travels in the pairs, next to the symbol and the other fields.
                        strOrdAddModGridOnclick = ("31=" + e.Row.Cells[intSymbol].Text + "|"
                                                   + "32=" + e.Row.Cells[intSeries].Text.Replace("&nbsp;", "") + "|"
                                                   + "7=" + e.Row.Cells[intToken].Text + "|"
                                                   + "33=" + e.Row.Cells[intExpDate].Text.Replace("&nbsp;", "") + "|"
                                                   + "34=" + e.Row.Cells[intStrikePrice].Text.Replace("&nbsp;", "") + "|"
                                                   + "35=" + e.Row.Cells[intOptionType].Text.Replace("&nbsp;", "") + "|"
                                                   + "47=" + e.Row.Cells[intMktLot].Text.Replace("&nbsp;", "") + "|"
                                                   + "48=" + e.Row.Cells[intPriceTick].Text.Replace("&nbsp;", "") + "|"
                                                   + "399=" + e.Row.Cells[intDecimalLoc].Text.Replace("&nbsp;", "") + "|"
                                                   + "200=" + e.Row.Cells[intMktSegID].Text.Replace("&nbsp;", "") + "|"
                                                   + "43=" + e.Row.Cells[intInstName].Text.Replace("&nbsp;", "") + "|"
                                                   + "11=" + e.Row.Cells[intBuySell].Text.Replace("&nbsp;", "") + "|"
                                                   + "18=|"
                                                   + "28=" + e.Row.RowIndex + "|"
                                                   + "72=" + e.Row.Cells[intOrderType].Text.Replace("&nbsp;", "") + "|"
                                                   + "16=" + e.Row.Cells[intValidity].Text.Replace("&nbsp;", "") + "|"
                                                   + "12=" + e.Row.Cells[intTotalQty].Text.Replace("&nbsp;", "") + "|"
                                                   + "14=" + e.Row.Cells[intPrice].Text.Replace("&nbsp;", "") + "|"
                                                   + "21=" + e.Row.Cells[intDays].Text.Replace("&nbsp;", "") + "|"
                                                   + "383=|"
                                                   + "368=" + e.Row.Cells[intProdType].Text.Replace("&nbsp;", "") + "|"
                                                   + "13=" + e.Row.Cells[intDiscQty].Text.Replace("&nbsp;", "") + "|"
                                                   + "15=" + e.Row.Cells[intTriggerPrice].Text.Replace("&nbsp;", "") + "|"
                                                   + "254=|"
                                                   + "60=");

                        lbSymbol.OnClientClick = "javascript:return PopulateOEforSelectedScrip('" + strOrdAddModGridOnclick + "','','','" + 7 + "')";
                        // A cell that has child controls renders them instead of its Text, so the
                        // symbol shows only as the link.
                        e.Row.Cells[intSymbol].Controls.Add(lbSymbol);
                    }
                }
                e.Row.Cells[0].Visible = false;
                e.Row.Cells[intToken].Visible = false;
                e.Row.Cells[intDecimalLoc].Visible = false;
                e.Row.Cells[intMktLot].Visible = false;
                e.Row.Cells[intPriceTick].Visible = false;
            }
            if (e.Row.RowType == DataControlRowType.Footer)
            {
                e.Row.Cells[0].Visible = false;
                e.Row.Cells[intToken].Visible = false;
                e.Row.Cells[intDecimalLoc].Visible = false;
                e.Row.Cells[intMktLot].Visible = false;
                e.Row.Cells[intPriceTick].Visible = false;
            }
        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "FTReportGridUC1_RowDataBound", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    /// <summary>
    /// Removes a single row when its delete image button is clicked. CommandArgument holds the row
    /// index set in RowCreated, and it is applied to the ViewState table, so grid row order and
    /// table order must match. The submit buttons are hidden once no rows remain.
    /// </summary>
    protected void FTReportGridUC1_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        DataTable dt = new DataTable();
        try
        {
            if (e.CommandName == "Delete")
            {
                string strIndex = ((ImageButton)e.CommandSource).CommandArgument;
                dt = (DataTable)this.ViewState["BlkData"];
                dt.Rows.RemoveAt(Convert.ToInt32(strIndex));

                this.ViewState["BlkData"] = dt;
                FTReportGridUC1.DataSource = dt;
                FTReportGridUC1.DataBind();
                if (dt.Rows.Count == 0)
                {
                    divSubmitBtn.Style.Add("display", "none");
                }
            }
        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "FTReportGridUC1_RowCommand", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    /// <summary>
    /// GridView raises RowDeleting for any command named "Delete" and throws when no handler is
    /// attached and no data source control is set, so this empty handler must stay while RowCommand
    /// does the real work.
    /// </summary>
    protected void FTReportGridUC1_RowDeleting(object sender, GridViewDeleteEventArgs e)
    {
    }

    /// <summary>
    /// Adds the row controls each time a row is created, which includes rebuilding rows from view
    /// state on a postback. That is why the checkboxes exist again in time for the submit and
    /// delete handlers to read their posted state.
    /// </summary>
    protected void FTReportGridUC1_RowCreated(object sender, GridViewRowEventArgs e)
    {
        try
        {
            if (e.Row.RowType == DataControlRowType.Header)
            {
                // The header checkbox calls the client select-all script. Each data row's checkbox
                // reuses the same ID, which stays distinct per row because each grid row is its
                // own naming container.
                CheckBox chk = new CheckBox();
                chk.ID = "chkSelectAll";
                chk.Attributes.Add("onclick", "javascript:return SelectCancelOrders();");
                chk.Style.Add("border", "none");
                e.Row.Cells[1].HorizontalAlign = HorizontalAlign.Center;
                e.Row.Cells[1].Controls.Add(chk);
            }

            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                ImageButton btn = new ImageButton();
                btn.ImageUrl = BasePage.IMAGESFolder + "btn_delete_enabled.gif";
                btn.CommandName = "Delete";
                btn.CssClass = "lnkTxt";
                btn.CausesValidation = false;
                // The delete button carries the row's index, which RowCommand uses to remove that
                // position from the ViewState table.
                btn.CommandArgument = Convert.ToString(e.Row.RowIndex);
                e.Row.Cells[0].Controls.Add(btn);

                CheckBox chk = new CheckBox();
                chk.ID = "chkSelectAll";
                chk.Attributes.Add("onclick", "");
                chk.Style.Add("border", "none");
                e.Row.Cells[1].HorizontalAlign = HorizontalAlign.Center;
                e.Row.Cells[1].Controls.Add(chk);
            }
        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "FTReportGridUC1_RowCreated", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    /// <summary>
    /// Changing page rebinds the full ViewState table. The grid shows only the slice for the new
    /// page index.
    /// </summary>
    protected void FTReportGridUC1_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        FTReportGridUC1.PageIndex = e.NewPageIndex;
        FTReportGridUC1.DataSource = this.ViewState["BlkData"];
        FTReportGridUC1.DataBind();
    }

    /// <summary>
    /// Sends the per-user upload template. Page_Load runs UpdateBulkUploadcsvFile before this click
    /// handler, so the file served here has just been rewritten with the current product type
    /// mapping.
    /// </summary>
    protected void imgbtnDownloadFile_Click(object sender, EventArgs e)
    {
        try
        {
            string strPath = Server.MapPath("~/Files/NetNet/Download/" + SessionManager.GetLoggedinUser.UserCode);
            string strFile = "BulkOrderUpload.csv";
            WriteToExcelandDownload(strPath, strFile);
        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "imgbtnDownloadFile_Click", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    /// <summary>
    /// Sends an existing file as an attachment with its on-disk length, or shows "File does not
    /// exist". The flag stays "N" unless the inner block caught an ordinary failure. The outer
    /// catch uses it to avoid adding the export message on top of that earlier failure.
    /// </summary>
    private void WriteToExcelandDownload(string strFolderPath, string strFileName)
    {
        string strDownloadErrorFlag = "N";
        try
        {
            string strFilePath = strFolderPath + "\\" + strFileName;

            if (!Directory.Exists(strFolderPath))
            {
                Directory.CreateDirectory(strFolderPath);
            }
            if (File.Exists(strFilePath))
            {
                StreamReader sr = null;
                try
                {
                    FileInfo objfileinfo = new FileInfo(strFilePath);
                    Response.Clear();
                    Response.ClearHeaders();
                    Response.ClearContent();
                    Response.AddHeader("content-disposition", "attachment; filename=" + strFileName);
                    Response.AddHeader("Content-Type", "application/Excel");
                    Response.ContentType = "application/vnd.xls";
                    Response.AddHeader("Content-Length", objfileinfo.Length.ToString());
                    sr = new StreamReader(strFilePath);
                    // WriteFile streams the file straight into the response, and Response.End then
                    // stops the request with ThreadAbortException. That exception is logged below
                    // and raised again at the end of the catch, which is how it also reaches the
                    // outer catch.
                    Response.WriteFile(objfileinfo.FullName);
                    Response.End();
                }
                catch (System.Threading.ThreadAbortException ex)
                {
                    ErrorLog.WriteLog("BulkOrderEntry.aspx", "WriteToExcel", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                }
                catch (Exception)
                {
                    strDownloadErrorFlag = "Y";
                }
                finally
                {
                    sr.Close();
                    sr.Dispose();
                }
            }
            else
            {
                lblErrMsg.Text = "File does not exist";
            }
        }
        catch (Exception ex)
        {
            if (strDownloadErrorFlag == "N")
            {
                lblErrMsg.Text = "Error occurred while exporting file";
            }
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "WriteToExcel", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    /// <summary>
    /// Submits the checked rows through the shared routine, with the market segment checklist
    /// applied as a filter.
    /// </summary>
    protected void btnSubmitSelected_Click(object sender, EventArgs e)
    {
        SubmitSelectedOrders();
    }

    /// <summary>
    /// Submits checked rows only when every checked row's MarketSegment is exactly the literal
    /// tested below. A single checked row of any other market stops the whole submission with a
    /// message, and nothing is sent.
    /// </summary>
    protected void btnSubmitToNSE_Click(object sender, EventArgs e)
    {
        bool blnErr = false;
        for (int i = 0; i < FTReportGridUC1.Rows.Count; i++)
        {
            // Cell 1 holds only the checkbox added in RowCreated. FindControl on it resolves
            // through the row's naming container to that row's chkSelectAll. Grid row i is then
            // read as ViewState row i.
            CheckBox chkSelectAll = (CheckBox)FTReportGridUC1.Rows[i].Cells[1].Controls[0].FindControl("chkSelectAll");

            if (chkSelectAll.Checked)
            {
                string strMktSegment = ((DataTable)this.ViewState["BlkData"]).Rows[i]["MarketSegment"].ToString();
                if (strMktSegment != "NSE")
                    blnErr = true;
            }
        }

        if (blnErr)
        {
            lblErrMsg.Text = "Kindly select only NSE Exchange Orders";
            return;
        }

        SubmitSelectedOrders();
    }

    /// <summary>
    /// Splits the grid into rows to send and rows to keep. A row is sent only if it is checked and
    /// its market segment passes IsMarketSegmentChecked. Every other row, including checked rows of
    /// unticked segments, goes into dtModOrd, which becomes the new grid. The sent rows go to
    /// SubmitBulkOrder along with a market status table, and the counts of sent, succeeded and
    /// failed orders are shown.
    /// </summary>
    private void SubmitSelectedOrders()
    {
        try
        {
            DataTable dtSubOrd = DTSchema();
            DataTable dtModOrd = DTSchema();

            Hashtable htMktStatus = null;
            string[] arrMktStatus = null;
            // hidMarketStatus carries one status per segment separated by '$'. It is read only in
            // offline mode below.
            if (hidMarketStatus.Value.Length > 0)
                arrMktStatus = hidMarketStatus.Value.Split('$');

            // Online, status comes from the server through the user's connection string. Offline,
            // the table is built from the hidden field by position.
            if (intGetLoginMode != (int)LoginMode.NetNetOfflineMode)
            {
                htMktStatus = CommonMethods.GetMarketStatus(SessionManager.GetLoggedinUser.UserInfo.OFConString, null);
            }
            else
            {
                // Each key is seeded first and then overwritten by the indexer. Parts map to keys
                // in this fixed order: part 0 to BSEEquity, part 1 to BSEDerivatives, and so on up
                // to part 16 to CDSChange. With fewer than 17 parts, or an empty hidden field, an
                // exception is raised, the catch logs it, and nothing is sent or changed.
                htMktStatus = new Hashtable();
                htMktStatus.Add((int)MktSegmentId.BSEEquity, string.Empty);
                htMktStatus.Add((int)MktSegmentId.BSEDerivatives, string.Empty);
                htMktStatus.Add((int)MktSegmentId.NSEEquity, string.Empty);
                htMktStatus.Add((int)MktSegmentId.NSEDerivatives, string.Empty);
                htMktStatus.Add((int)MktSegmentId.BSECurrency, string.Empty);
                htMktStatus.Add((int)MktSegmentId.BSEMutualFund, string.Empty);
                htMktStatus.Add((int)MktSegmentId.MCXCommodity, string.Empty);
                htMktStatus.Add((int)MktSegmentId.NCDEXCommodity, string.Empty);
                htMktStatus.Add((int)MktSegmentId.NSECurrency, string.Empty);

                htMktStatus.Add((int)MktSegmentId.NSEDebt, string.Empty);
                //Pre Open Market Status
                htMktStatus.Add((int)MktSegmentId.NSEEquityPreOpen, string.Empty);
                htMktStatus.Add((int)MktSegmentId.NSEDerivativesPreOpen, string.Empty);
                htMktStatus.Add((int)MktSegmentId.BSEEquityPreOpen, string.Empty);
                htMktStatus.Add((int)MktSegmentId.BSEDerivativesPreOpen, string.Empty);
                htMktStatus.Add((int)MktSegmentId.NSEDebtPreOpen, string.Empty);

                htMktStatus.Add((int)MktSegmentId.MCXEnergy, string.Empty);
                htMktStatus.Add((int)MktSegmentId.CDSChange, string.Empty);

                htMktStatus[(int)MktSegmentId.BSEEquity] = arrMktStatus[0];
                htMktStatus[(int)MktSegmentId.BSEDerivatives] = arrMktStatus[1];
                htMktStatus[(int)MktSegmentId.NSEEquity] = arrMktStatus[2];
                htMktStatus[(int)MktSegmentId.NSEDerivatives] = arrMktStatus[3];
                htMktStatus[(int)MktSegmentId.BSECurrency] = arrMktStatus[4];
                htMktStatus[(int)MktSegmentId.BSEMutualFund] = arrMktStatus[5];
                htMktStatus[(int)MktSegmentId.MCXCommodity] = arrMktStatus[6];
                htMktStatus[(int)MktSegmentId.NCDEXCommodity] = arrMktStatus[7];
                htMktStatus[(int)MktSegmentId.NSECurrency] = arrMktStatus[8];
                htMktStatus[(int)MktSegmentId.NSEDebt] = arrMktStatus[9];

                htMktStatus[(int)MktSegmentId.NSEEquityPreOpen] = arrMktStatus[10];
                htMktStatus[(int)MktSegmentId.NSEDerivativesPreOpen] = arrMktStatus[11];
                htMktStatus[(int)MktSegmentId.BSEEquityPreOpen] = arrMktStatus[12];
                htMktStatus[(int)MktSegmentId.BSEDerivativesPreOpen] = arrMktStatus[13];
                htMktStatus[(int)MktSegmentId.NSEDebtPreOpen] = arrMktStatus[14];

                htMktStatus[(int)MktSegmentId.MCXEnergy] = arrMktStatus[15];
                htMktStatus[(int)MktSegmentId.CDSChange] = arrMktStatus[16];
            }

            bool blnMarketChecked = false;
            ArrayList arrMarketSegmentNames = new ArrayList();

            for (int i = 0; i < FTReportGridUC1.Rows.Count; i++)
            {
                // Both rows are created for every grid row, but only one of them is added,
                // depending on the test below.
                DataRow drNewSubOrd = dtSubOrd.NewRow();
                DataRow drNewModOrd = dtModOrd.NewRow();
                CheckBox chkSelectAll = (CheckBox)FTReportGridUC1.Rows[i].Cells[1].Controls[0].FindControl("chkSelectAll");

                if (chkSelectAll.Checked)
                {
                    string Exchange = ((DataTable)this.ViewState["BlkData"]).Rows[i]["MarketSegment"].ToString();
                    string InstrumentName = ((DataTable)this.ViewState["BlkData"]).Rows[i]["InstrumentName"].ToString();
                    string MarketSegmentID = CommonMethods.GetMarketSegmentID(Exchange, InstrumentName);

                    // The segment id is derived from the row's exchange and instrument texts. A
                    // checked row whose segment is not ticked has its display name recorded once,
                    // for the message below.
                    blnMarketChecked = IsMarketSegmentChecked(Exchange, InstrumentName, MarketSegmentID);
                    string strMarketSegmentName = "";
                    if (!blnMarketChecked)
                    {
                        strMarketSegmentName = GetMarketSegmentName(MarketSegmentID);
                        if (!arrMarketSegmentNames.Contains(strMarketSegmentName))
                            arrMarketSegmentNames.Add(strMarketSegmentName);
                    }
                }

                // Checked alone is not enough to send. blnMarketChecked is evaluated only for
                // checked rows, so a value left over from an earlier row is never used for an
                // unchecked one.
                if ((chkSelectAll.Checked) && (blnMarketChecked != false))
                {
                    drNewSubOrd["MarketSegment"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["MarketSegment"];
                    drNewSubOrd["InstrumentName"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["InstrumentName"];
                    drNewSubOrd["Symbol"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Symbol"];
                    drNewSubOrd["Series"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Series"];
                    drNewSubOrd["ExpiryDate"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["ExpiryDate"];
                    drNewSubOrd["StrikePrice"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["StrikePrice"];
                    drNewSubOrd["OptionType"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["OptionType"];
                    drNewSubOrd["ProductType"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["ProductType"];
                    drNewSubOrd["BuySell"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["BuySell"];
                    drNewSubOrd["OrderType"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["OrderType"];
                    drNewSubOrd["TotalQuantity"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["TotalQuantity"];
                    drNewSubOrd["Price"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Price"];
                    drNewSubOrd["DisclosedQuantity"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["DisclosedQuantity"];
                    drNewSubOrd["TriggerPrice"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["TriggerPrice"];
                    drNewSubOrd["Validity"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Validity"];
                    drNewSubOrd["Days"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Days"];
                    drNewSubOrd["DecimalLocator"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["DecimalLocator"];
                    drNewSubOrd["Token"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Token"];
                    drNewSubOrd["MarketLot"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["MarketLot"];
                    drNewSubOrd["PriceTick"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["PriceTick"];
                    dtSubOrd.Rows.Add(drNewSubOrd);
                }
                else
                {
                    drNewModOrd["MarketSegment"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["MarketSegment"];
                    drNewModOrd["InstrumentName"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["InstrumentName"];
                    drNewModOrd["Symbol"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Symbol"];
                    drNewModOrd["Series"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Series"];
                    drNewModOrd["ExpiryDate"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["ExpiryDate"];
                    drNewModOrd["StrikePrice"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["StrikePrice"];
                    drNewModOrd["OptionType"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["OptionType"];
                    drNewModOrd["ProductType"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["ProductType"];
                    drNewModOrd["BuySell"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["BuySell"];
                    drNewModOrd["OrderType"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["OrderType"];
                    drNewModOrd["TotalQuantity"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["TotalQuantity"];
                    drNewModOrd["Price"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Price"];
                    drNewModOrd["DisclosedQuantity"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["DisclosedQuantity"];
                    drNewModOrd["TriggerPrice"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["TriggerPrice"];
                    drNewModOrd["Validity"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Validity"];
                    drNewModOrd["Days"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Days"];
                    drNewModOrd["DecimalLocator"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["DecimalLocator"];
                    drNewModOrd["Token"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Token"];
                    drNewModOrd["MarketLot"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["MarketLot"];
                    drNewModOrd["PriceTick"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["PriceTick"];
                    dtModOrd.Rows.Add(drNewModOrd);
                }
            }

            // Builds the list of unticked segments. The prefix is added only when the label is
            // blank, which it is at the start of each request. With names A and B, the text ends
            // "A, B, ", and the trims leave "...: A, B".
            if (arrMarketSegmentNames.Count > 0)
            {
                if (lblMarketSegmentIdErrorMsg.Text == "")
                    lblMarketSegmentIdErrorMsg.Text = "Please select following Market Segements: ";
                for (int iCount = 0; iCount < arrMarketSegmentNames.Count; iCount++)
                {
                    lblMarketSegmentIdErrorMsg.Text += arrMarketSegmentNames[iCount].ToString() + ", ";
                }
                lblMarketSegmentIdErrorMsg.Text = lblMarketSegmentIdErrorMsg.Text.Trim().Trim(',').Trim();
            }

            FT.TradingBL.BulkOrderEntry objsubBlkOrders = new FT.TradingBL.BulkOrderEntry();
            // The call is made even when no row qualified, with an empty table. Tables[0] is
            // counted as successes and Tables[1] as failures.
            DataSet dsReturn = objsubBlkOrders.SubmitBulkOrder(dtSubOrd, SessionManager.GetLoggedinUser, htMktStatus);
            if (dsReturn.Tables.Count > 0)
            {
                // The submit failures replace any upload failures kept earlier, so both error
                // links now download this table.
                this.ViewState["ErrorReport"] = dsReturn.Tables[1];
                tdTotalOrdersSend.InnerHtml = Convert.ToString(dtSubOrd.Rows.Count);
                tdSuccessOrders.InnerHtml = Convert.ToString(dsReturn.Tables[0].Rows.Count);
                tdFailedOrders.InnerHtml = Convert.ToString(dsReturn.Tables[1].Rows.Count);
                lblErrMsg.Text = string.Empty;
            }

            // Rows that were not sent, whether unchecked or held back by the segment filter, stay
            // in the grid for another try. Sent rows leave the grid whatever their result.
            this.ViewState["BlkData"] = dtModOrd;
            FTReportGridUC1.DataSource = dtModOrd;
            FTReportGridUC1.DataBind();
            lblEntryRem1.Text = Convert.ToString(ConfigManager.CONST_MAX_BULKORDERALLWOEDINGRID - FTReportGridUC1.Rows.Count);
            if (FTReportGridUC1.Rows.Count > 0)
                divSubmitBtn.Style.Add("display", "");
            else
                divSubmitBtn.Style.Add("display", "none");
            // After a submit, the send summary panel is shown in place of the load summary, and
            // the loader image is hidden.
            divLoadRecord.Style.Add("display", "none");
            divOrderSend.Style.Add("display", "");
            btnSubmitSelected.Style.Add("display", "");
            btnSubmitDisbaled.Style.Add("display", "none");
            imgLoader.Attributes.Add("class", "noDisplay");
            if (dsReturn.Tables[1].Rows.Count == 0)
            {
                lnkShowErrorLog1.Enabled = false;
            }
            else
            {
                lnkShowErrorLog1.Enabled = true;
            }
        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "btnSubmitSelected_Click", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    /// <summary>
    /// Sends every row in the ViewState table, ignoring the checkboxes and the segment checklist,
    /// then empties the grid. The offline market status table here has sixteen entries, parts 0 to
    /// 15 of hidMarketStatus, and unlike SubmitSelectedOrders it has no CDSChange entry. When the
    /// hidden field has fewer parts, or is empty, the exception is logged and the grid is left
    /// unchanged.
    /// </summary>
    protected void btnSubmitAll_Click(object sender, EventArgs e)
    {
        try
        {
            Hashtable htMktStatus = null;
            string[] arrMktStatus = null;
            if (hidMarketStatus.Value.Length > 0)
                arrMktStatus = hidMarketStatus.Value.Split('$');

            if (intGetLoginMode != (int)LoginMode.NetNetOfflineMode)
            {
                htMktStatus = CommonMethods.GetMarketStatus(SessionManager.GetLoggedinUser.UserInfo.OFConString, null);
            }
            else
            {
                htMktStatus = new Hashtable();
                htMktStatus.Add((int)MktSegmentId.BSEEquity, string.Empty);
                htMktStatus.Add((int)MktSegmentId.BSEDerivatives, string.Empty);
                htMktStatus.Add((int)MktSegmentId.NSEEquity, string.Empty);
                htMktStatus.Add((int)MktSegmentId.NSEDerivatives, string.Empty);
                htMktStatus.Add((int)MktSegmentId.BSECurrency, string.Empty);
                htMktStatus.Add((int)MktSegmentId.BSEMutualFund, string.Empty);
                htMktStatus.Add((int)MktSegmentId.MCXCommodity, string.Empty);
                htMktStatus.Add((int)MktSegmentId.NCDEXCommodity, string.Empty);
                htMktStatus.Add((int)MktSegmentId.NSECurrency, string.Empty);

                htMktStatus.Add((int)MktSegmentId.NSEDebt, string.Empty);
                //Pre Open Market Status
                htMktStatus.Add((int)MktSegmentId.NSEEquityPreOpen, string.Empty);
                htMktStatus.Add((int)MktSegmentId.NSEDerivativesPreOpen, string.Empty);
                htMktStatus.Add((int)MktSegmentId.BSEEquityPreOpen, string.Empty);
                htMktStatus.Add((int)MktSegmentId.BSEDerivativesPreOpen, string.Empty);
                htMktStatus.Add((int)MktSegmentId.NSEDebtPreOpen, string.Empty);
                //MCX Energy
                htMktStatus.Add((int)MktSegmentId.MCXEnergy, string.Empty);

                htMktStatus[(int)MktSegmentId.BSEEquity] = arrMktStatus[0];
                htMktStatus[(int)MktSegmentId.BSEDerivatives] = arrMktStatus[1];
                htMktStatus[(int)MktSegmentId.NSEEquity] = arrMktStatus[2];
                htMktStatus[(int)MktSegmentId.NSEDerivatives] = arrMktStatus[3];
                htMktStatus[(int)MktSegmentId.BSECurrency] = arrMktStatus[4];
                htMktStatus[(int)MktSegmentId.BSEMutualFund] = arrMktStatus[5];
                htMktStatus[(int)MktSegmentId.MCXCommodity] = arrMktStatus[6];
                htMktStatus[(int)MktSegmentId.NCDEXCommodity] = arrMktStatus[7];
                htMktStatus[(int)MktSegmentId.NSECurrency] = arrMktStatus[8];
                htMktStatus[(int)MktSegmentId.NSEDebt] = arrMktStatus[9];

                htMktStatus[(int)MktSegmentId.NSEEquityPreOpen] = arrMktStatus[10];
                htMktStatus[(int)MktSegmentId.NSEDerivativesPreOpen] = arrMktStatus[11];
                htMktStatus[(int)MktSegmentId.BSEEquityPreOpen] = arrMktStatus[12];
                htMktStatus[(int)MktSegmentId.BSEDerivativesPreOpen] = arrMktStatus[13];
                htMktStatus[(int)MktSegmentId.NSEDebtPreOpen] = arrMktStatus[14];

                htMktStatus[(int)MktSegmentId.MCXEnergy] = arrMktStatus[15];
            }

            FT.TradingBL.BulkOrderEntry objsubBlkOrders = new FT.TradingBL.BulkOrderEntry();
            DataSet dsReturn = objsubBlkOrders.SubmitBulkOrder((DataTable)this.ViewState["BlkData"], SessionManager.GetLoggedinUser, htMktStatus);
            if (dsReturn.Tables.Count > 0)
            {
                this.ViewState["ErrorReport"] = dsReturn.Tables[1];
                // The sent count is read from the ViewState table before the table is replaced by
                // an empty one a few lines below, so this order must be kept.
                tdTotalOrdersSend.InnerHtml = Convert.ToString(((DataTable)this.ViewState["BlkData"]).Rows.Count);
                tdSuccessOrders.InnerHtml = Convert.ToString(dsReturn.Tables[0].Rows.Count);
                tdFailedOrders.InnerHtml = Convert.ToString(dsReturn.Tables[1].Rows.Count);
                lblErrMsg.Text = string.Empty;
            }
            // The grid is reset to an empty schema whatever the business layer returned, so failed
            // orders are left only in the error report.
            this.ViewState["BlkData"] = DTSchema();
            FTReportGridUC1.DataSource = DTSchema();
            FTReportGridUC1.DataBind();
            lblEntryRem1.Text = Convert.ToString(ConfigManager.CONST_MAX_BULKORDERALLWOEDINGRID - FTReportGridUC1.Rows.Count);
            if (FTReportGridUC1.Rows.Count > 0)
                divSubmitBtn.Style.Add("display", "");
            else
                divSubmitBtn.Style.Add("display", "none");

            divLoadRecord.Style.Add("display", "none");
            divOrderSend.Style.Add("display", "");
        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "btnSubmitAll_Click", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    /// <summary>
    /// Builds a new, empty grid table. Its column names must match ReturnSuccessDTSchema's, because
    /// the delete and submit handlers copy rows between tables from both builders by column name.
    /// </summary>
    private DataTable DTSchema()
    {
        DataTable dt = new DataTable();
        try
        {
            dt.Columns.Add("");
            dt.Columns.Add("");
            dt.Columns.Add("MarketSegment", typeof(System.String));
            dt.Columns.Add("InstrumentName", typeof(System.String));
            dt.Columns.Add("Symbol", typeof(System.String));
            dt.Columns.Add("Series", typeof(System.String));
            dt.Columns.Add("ExpiryDate", typeof(System.String));
            dt.Columns.Add("StrikePrice", typeof(System.String));
            dt.Columns.Add("OptionType", typeof(System.String));
            dt.Columns.Add("ProductType", typeof(System.String));
            dt.Columns.Add("BuySell", typeof(System.String));
            dt.Columns.Add("OrderType", typeof(System.String));
            dt.Columns.Add("TotalQuantity", typeof(System.String));
            dt.Columns.Add("Price", typeof(System.String));
            dt.Columns.Add("DisclosedQuantity", typeof(System.String));
            dt.Columns.Add("TriggerPrice", typeof(System.String));
            dt.Columns.Add("Validity", typeof(System.String));
            dt.Columns.Add("Days", typeof(System.String));
            dt.Columns.Add("Token", typeof(System.String));
            dt.Columns.Add("DecimalLocator", typeof(System.String));
            dt.Columns.Add("MarketLot", typeof(System.String));
            dt.Columns.Add("PriceTick", typeof(System.String));
        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "DTSchema", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }

        return dt;
    }

    /// <summary>
    /// Same download as lnkShowErrorLog_Click, under a different file prefix. Both read
    /// ViewState["ErrorReport"], so either link serves whichever failure table was stored last,
    /// from an upload or a submit. The file is overwritten by downloads made on the same day, and
    /// Response.End raises ThreadAbortException, which the catch below logs.
    /// </summary>
    protected void lnkShowErrorLog1_Click(object sender, EventArgs e)
    {
        try
        {
            CultureInfo culture = new CultureInfo("en-GB");
            string strFileName = DateTime.Now.ToString("ddMMMyyyy", culture);
            string strFlName = "OrderSubmittedErrors" + strFileName + ".csv";
            string strFilePath = ConfigManager.CSV_FOLDER_PATH + "\\" + SessionManager.GetLoggedinUser.UserCode + "_" + strFlName;

            if (this.ViewState["ErrorReport"] != null)
            {
                DataTable dt = (DataTable)this.ViewState["ErrorReport"];

                if (!Directory.Exists(ConfigManager.CSV_FOLDER_PATH))
                {
                    Directory.CreateDirectory(ConfigManager.CSV_FOLDER_PATH);
                }
                System.IO.StreamWriter objstreamwriter = System.IO.File.CreateText(strFilePath);
                string[] strArr;

                strArr = new string[dt.Columns.Count];
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    strArr[i] = dt.Columns[i].ColumnName;
                    strArr[i] = GenericMethods.GetWriteableValue(strArr[i]);
                }

                objstreamwriter.WriteLine(String.Join(",", strArr));

                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    strArr = new string[dt.Columns.Count];
                    for (int k = 0; k < dt.Columns.Count; k++)
                    {
                        object obj = dt.Rows[j][k];
                        strArr[k] = GenericMethods.GetWriteableValue(obj);
                    }

                    objstreamwriter.WriteLine(String.Join(",", strArr));
                }
                objstreamwriter.Close();

                // clear the buffer stream
                Response.ClearContent();

                // add the header that specifies the default filename for the
                // Download/SaveAs dialog box
                Response.AddHeader("content-disposition",
                                     "attachment; filename=" + strFlName);
                // set the HTTP content type to Excel
                Response.ContentType = "application/excel";
                StreamReader sr = new StreamReader(strFilePath);
                Response.Write(sr.ReadToEnd());
                sr.Close();
                Response.Flush();
                Response.End();
            }
        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "lnkShowErrorLog1_Click", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    /*Method that deletes Selected rows from Grid*/
    protected void btnDelete_Click(object sender, EventArgs e)
    {
        // Rebuilds the grid without the checked rows. Checked rows are copied into dtDelOrd and go
        // no further, unchecked rows are copied into dtSubOrd, and dtSubOrd becomes the new
        // ViewState table and grid source.
        try
        {
            DataTable dtSubOrd = DTSchema();
            DataTable dtDelOrd = DTSchema();

            for (int i = 0; i < FTReportGridUC1.Rows.Count; i++)
            {
                DataRow drNewSubOrd = dtSubOrd.NewRow();
                DataRow drNewDelOrd = dtDelOrd.NewRow();
                // Grid row i and ViewState row i are taken as the same order, so the checkbox of
                // row i decides the fate of table row i.
                CheckBox chkSelectAll = (CheckBox)FTReportGridUC1.Rows[i].Cells[1].Controls[0].FindControl("chkSelectAll");
                if (chkSelectAll.Checked)
                {
                    drNewDelOrd["MarketSegment"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["MarketSegment"];
                    drNewDelOrd["InstrumentName"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["InstrumentName"];
                    drNewDelOrd["Symbol"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Symbol"];
                    drNewDelOrd["Series"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Series"];
                    drNewDelOrd["ExpiryDate"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["ExpiryDate"];
                    drNewDelOrd["StrikePrice"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["StrikePrice"];
                    drNewDelOrd["OptionType"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["OptionType"];
                    drNewDelOrd["ProductType"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["ProductType"];
                    drNewDelOrd["BuySell"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["BuySell"];
                    drNewDelOrd["OrderType"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["OrderType"];
                    drNewDelOrd["TotalQuantity"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["TotalQuantity"];
                    drNewDelOrd["Price"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Price"];
                    drNewDelOrd["DisclosedQuantity"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["DisclosedQuantity"];
                    drNewDelOrd["TriggerPrice"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["TriggerPrice"];
                    drNewDelOrd["Validity"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Validity"];
                    drNewDelOrd["Days"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Days"];
                    drNewDelOrd["DecimalLocator"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["DecimalLocator"];
                    drNewDelOrd["Token"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Token"];
                    drNewDelOrd["MarketLot"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["MarketLot"];
                    drNewDelOrd["PriceTick"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["PriceTick"];
                    dtDelOrd.Rows.Add(drNewDelOrd);
                }
                else
                {
                    drNewSubOrd["MarketSegment"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["MarketSegment"];
                    drNewSubOrd["InstrumentName"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["InstrumentName"];
                    drNewSubOrd["Symbol"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Symbol"];
                    drNewSubOrd["Series"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Series"];
                    drNewSubOrd["ExpiryDate"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["ExpiryDate"];
                    drNewSubOrd["StrikePrice"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["StrikePrice"];
                    drNewSubOrd["OptionType"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["OptionType"];
                    drNewSubOrd["ProductType"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["ProductType"];
                    drNewSubOrd["BuySell"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["BuySell"];
                    drNewSubOrd["OrderType"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["OrderType"];
                    drNewSubOrd["TotalQuantity"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["TotalQuantity"];
                    drNewSubOrd["Price"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Price"];
                    drNewSubOrd["DisclosedQuantity"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["DisclosedQuantity"];
                    drNewSubOrd["TriggerPrice"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["TriggerPrice"];
                    drNewSubOrd["Validity"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Validity"];
                    drNewSubOrd["Days"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Days"];
                    drNewSubOrd["DecimalLocator"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["DecimalLocator"];
                    drNewSubOrd["Token"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["Token"];
                    drNewSubOrd["MarketLot"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["MarketLot"];
                    drNewSubOrd["PriceTick"] = ((DataTable)this.ViewState["BlkData"]).Rows[i]["PriceTick"];
                    dtSubOrd.Rows.Add(drNewSubOrd);
                }
            }
            lblErrMsg.Text = string.Empty;

            this.ViewState["BlkData"] = dtSubOrd;
            FTReportGridUC1.DataSource = dtSubOrd;
            FTReportGridUC1.DataBind();
            lblEntryRem1.Text = Convert.ToString(ConfigManager.CONST_MAX_BULKORDERALLWOEDINGRID - FTReportGridUC1.Rows.Count);
            if (FTReportGridUC1.Rows.Count > 0)
                divSubmitBtn.Style.Add("display", "");
            else
                divSubmitBtn.Style.Add("display", "none");
            // After a delete, both summary panels are hidden, since the counts shown belong to an
            // earlier upload or submit.
            divLoadRecord.Style.Add("display", "none");
            divOrderSend.Style.Add("display", "none");
            btnDelete.Style.Add("display", "");
            btnDeleteDisabled.Style.Add("display", "none");
            imgLoader.Attributes.Add("class", "noDisplay");
        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "btnDelete_Click", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    /// <summary>
    /// Looks up the checklist text for a segment id, ignoring case and surrounding spaces. Returns
    /// an empty string when no item matches or the lookup fails, and that empty name is then added
    /// to the message like any other.
    /// </summary>
    private string GetMarketSegmentName(string MarketSegmentID)
    {
        try
        {
            foreach (ListItem chklstItem in chklstMarketSegmentId.Items)
            {
                if (chklstItem.Value.ToUpper().Trim() == MarketSegmentID.Trim().ToUpper())
                    return chklstItem.Text.Trim();
            }
        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "GetMarketSegmentName", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
        return "";
    }

    /// <summary>
    /// Decides whether a row's segment may be sent. A ticked item whose value matches the id gives
    /// true. Ticks that exist but none match give false. No ticks at all gives true, so clearing
    /// every box turns the filter off. For example, with A and B ticked, a row of segment C is held
    /// back, while with nothing ticked it is sent. On error it returns false, which keeps the row
    /// in the grid.
    /// </summary>
    private bool IsMarketSegmentChecked(string MarketSegment, string InstrumentName, string MarketSegmentID)
    {
        try
        {
            bool blnAnySelected = false;
            foreach (ListItem chklstItem in chklstMarketSegmentId.Items)
            {
                if (chklstItem.Selected)
                {
                    blnAnySelected = true;
                    if (chklstItem.Value.Trim().ToUpper() == MarketSegmentID.Trim().ToUpper())
                        return true;
                }
            }
            if (!blnAnySelected)
            {
                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            FT.GenericBL.ErrorLog.WriteLog("BulkOrderEntry.aspx", "IsMarketSegmentChecked", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            return false;
        }
    }

    /// <summary>
    /// Rewrites the user's download template from the master file on every page request. For each
    /// mapping row, column 0 is the mapped product type name and column 1 the normal one. A mapping
    /// is applied only when the mapped name appears between two commas. When it does, Replace swaps
    /// every occurrence anywhere in the text, not only that field. For example, "a,P1,b" with the
    /// mapping (P1, N1) becomes "a,N1,b".
    /// </summary>
    private void UpdateBulkUploadcsvFile()
    {
        string strFolderPath = Server.MapPath("~/Files/NetNet/Download");
        string strOriginalFileName = "BulkOrderUpload_original.csv";
        string strFileName = "BulkOrderUpload.csv";

        DataTable dtTable = SessionManager.GetLoggedinUser.ProductTypeNameMaping;

        // Reads the whole master template into memory. An I/O error here is not caught in this
        // method and surfaces in Page_Load's catch.
        string csvFile = File.ReadAllText(strFolderPath + "\\" + strOriginalFileName);

        for (int iCount = 0; iCount < dtTable.Rows.Count; iCount++)
        {
            string strMappedProdType = dtTable.Rows[iCount][0] as string;

            if (csvFile.Contains("," + strMappedProdType + ","))
            {
                // change all occurences in the CSV content.
                string strNormalProdType = dtTable.Rows[iCount][1] as string;
                csvFile = csvFile.Replace(strMappedProdType, strNormalProdType);
            }
        }

        // each user downloads a template of its own, in a folder named by its user code
        string strUserFolderPath = strFolderPath + "\\" + SessionManager.GetLoggedinUser.UserCode;
        // CreateDirectory returns without error when the folder already exists, and WriteAllText
        // replaces the previous template, so each request leaves one current file per user.
        Directory.CreateDirectory(strUserFolderPath);
        File.WriteAllText(strUserFolderPath + "\\" + strFileName, csvFile);
    }
}
