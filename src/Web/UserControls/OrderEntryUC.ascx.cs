/*
 * Fills the order entry control's lists on the first request only, with each Populate method
 * returning on postback. The lists are contracts from the scrip master, the fixed order types and
 * validities, and the user's product types. Each contract item's value is a tag message, tag=value
 * pairs joined by '|', the form BulkOrderEntry.SetOrderParameters reads.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using FT;
using FT.GenericBL;
using FT.TradingBL;

public partial class UserControls_OrderEntryUC : System.Web.UI.UserControl
{
    // the contract's tags that each item of ddlScrip carries, and the scrip master's columns they come from
    private static readonly string[,] arrContractTags = { { "200", "MarketSegment" }, { "43", "InstrumentName" }, { "31", "Symbol" }, { "32", "Series" },
        { "33", "ExpiryDate" }, { "34", "StrikePrice" }, { "35", "OptionType" }, { "7", "Token" }, { "47", "MarketLot" }, { "48", "PriceTick" }, { "399", "DecimalLocator" } };

    public void PopulateDataonPageLoad()
    {
        try
        {
            if (IsPostBack)
                return;
            DataTable dtScrips = new BulkOrderEntry().GetScripMaster(SessionManager.GetLoggedinUser);
            foreach (DataRow drScrip in dtScrips.Rows)
            {
                // The text shows only the first seven tags, market segment through option type,
                // and drops the empty ones.
                string[] arrText = new string[7];
                string[] arrValue = new string[arrContractTags.GetLength(0)];
                for (int i = 0; i < arrValue.Length; i++)
                {
                    // Example piece: "200=NSE"; a DBNull value gives "200=" with an empty value.
                    arrValue[i] = arrContractTags[i, 0] + "=" + drScrip[arrContractTags[i, 1]];
                    if (i < arrText.Length)
                        arrText[i] = Convert.ToString(drScrip[arrContractTags[i, 1]]);
                }
                ddlScrip.Items.Add(new ListItem(string.Join(" ", arrText.Where(s => s.Length > 0)), string.Join("|", arrValue)));
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed, leaving ddlScrip with any items added before the
            // failure.
            ErrorLog.WriteLog("OrderEntryUC.ascx", "PopulateDataonPageLoad", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    public void PopulateOrderTypes()
    {
        // The same order types that CheckOrder accepts, as are the validities below.
        PopulateList(ddlOrderType, new[] { "RL", "RL-MKT", "SL", "SL-MKT" });
    }

    public void PopulateProductTypes()
    {
        // Uses column 1 of the mapping, the names CheckOrder matches ProductType against.
        PopulateList(ddlProductType, SessionManager.GetLoggedinUser.ProductTypeNameMaping.Rows.Cast<DataRow>().Select(dr => Convert.ToString(dr[1])).ToArray());
    }

    public void PopulateValidity()
    {
        PopulateList(ddlValidity, new[] { "DAY", "IOC", "GTD" });
    }

    private void PopulateList(DropDownList ddlList, string[] arrValues)
    {
        if (IsPostBack)
            return;
        ddlList.DataSource = arrValues;
        ddlList.DataBind();
    }

    public void SetDefaultProductType()
    {
        try
        {
            // A configured value that is not in the list makes SelectedValue throw, and the catch
            // logs it.
            if (!IsPostBack)
                ddlProductType.SelectedValue = ConfigurationManager.AppSettings["DEFAULT_PRODUCT_TYPE"];
        }
        catch (Exception ex)
        {
            ErrorLog.WriteLog("OrderEntryUC.ascx", "SetDefaultProductType", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }

    public void FillClientID()
    {
        lblClientID.Text = SessionManager.GetLoggedinUser.UserCode;
    }

    public int GetLoggedInMode()
    {
        return SessionManager.GetLoggedinUser.LoginMode;
    }
}
