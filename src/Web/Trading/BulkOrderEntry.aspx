<%@ Page Language="C#" AutoEventWireup="true" CodeFile="BulkOrderEntry.aspx.cs" Inherits="Trading_BulkOrderEntry" %>
<%@ Register Src="~/UserControls/OrderEntryUC.ascx" TagPrefix="uc" TagName="OrderEntryUC" %>
<%@ Register Assembly="FT" Namespace="FTWebControl" TagPrefix="ft" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Bulk Order Entry</title>
    <style type="text/css">
        body { font-family: Arial, sans-serif; font-size: 12px; }
        .noDisplay { display: none; }
        .err { color: #c00; display: block; }
        table.counts td, table.counts th { padding: 2px 8px; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <h3>Bulk Order Entry</h3>
        <uc:OrderEntryUC ID="OEUC" runat="server" />
        <asp:HiddenField ID="hidBlkOEData" runat="server" />
        <asp:HiddenField ID="hidMarketStatus" runat="server" />
        <asp:Button ID="btnhidAdd" runat="server" Text="Add" OnClick="btnhidAdd_Click" />
        <div id="divUserStatus" runat="server" class="noDisplay"></div>
        <p>Market segments: <asp:CheckBoxList ID="chklstMarketSegmentId" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow" /></p>
        <p>
            <asp:FileUpload ID="BlkFileUpload" runat="server" />
            <asp:Button ID="btnBlkUpload" runat="server" Text="Upload" OnClick="btnBlkUpload_Click" />
            <span id="spLoader1" runat="server" class="noDisplay">Uploading...</span>
            Template: <asp:ImageButton ID="imgbtnDownloadFile" runat="server" ImageUrl="~/Images/btn_download.gif" AlternateText="Download template" ToolTip="Download template" OnClick="imgbtnDownloadFile_Click" Width="16" Height="16" BorderWidth="1" />
            <asp:Button ID="btnSaveToFile" runat="server" Text="Save to file" OnClick="btnSaveToFile_Click" />
        </p>
        <p>Maximum allowed: <asp:Label ID="lblTotalEntry1" runat="server" /> Entries remaining: <asp:Label ID="lblEntryRem1" runat="server" /></p>
        <asp:Label ID="lblErrMsg" runat="server" CssClass="err" />
        <asp:Label ID="lblMarketSegmentIdErrorMsg" runat="server" CssClass="err" />
        <asp:Label ID="lblRecExceed" runat="server" CssClass="err" />
        <div id="divLoadRecord" runat="server">
            <table class="counts">
                <tr><th>Total records</th><th>Success</th><th>Failed</th><th>Discarded</th></tr>
                <tr><td id="tdTotalRecords" runat="server"></td><td id="tdSucessRecords" runat="server"></td><td id="tdFailedRecords" runat="server"></td><td id="tdDiscarded" runat="server"></td></tr>
            </table>
            <asp:LinkButton ID="lnkShowErrorLog" runat="server" Text="Show error log" OnClick="lnkShowErrorLog_Click" />
        </div>
        <div id="divOrderSend" runat="server">
            <table class="counts">
                <tr><th>Orders sent</th><th>Success</th><th>Failed</th></tr>
                <tr><td id="tdTotalOrdersSend" runat="server"></td><td id="tdSuccessOrders" runat="server"></td><td id="tdFailedOrders" runat="server"></td></tr>
            </table>
            <asp:LinkButton ID="lnkShowErrorLog1" runat="server" Text="Show error log" OnClick="lnkShowErrorLog1_Click" />
        </div>
        <asp:Label ID="lblGrid" runat="server" />
        <ft:FTReportGridUC ID="FTReportGridUC1" runat="server" AutoGenerateColumns="true" AllowPaging="true"
            PageSize='<%# FT.ConfigManager.CONST_MAX_BULKORDERALLWOEDINGRID %>'
            OnRowCreated="FTReportGridUC1_RowCreated" OnRowDataBound="FTReportGridUC1_RowDataBound" OnRowCommand="FTReportGridUC1_RowCommand"
            OnRowDeleting="FTReportGridUC1_RowDeleting" OnPageIndexChanging="FTReportGridUC1_PageIndexChanging" />
        <div id="divSubmitBtn" runat="server">
            <asp:Button ID="btnSubmitSelected" runat="server" Text="Submit selected" OnClick="btnSubmitSelected_Click" />
            <asp:Button ID="btnSubmitDisbaled" runat="server" Text="Submitting..." Enabled="false" />
            <asp:Button ID="btnSubmitAll" runat="server" Text="Submit all" OnClick="btnSubmitAll_Click" />
            <asp:Button ID="btnSubmitToNSE" runat="server" Text="Submit to NSE" OnClick="btnSubmitToNSE_Click" />
            <asp:Button ID="btnDelete" runat="server" Text="Delete selected" OnClick="btnDelete_Click" />
            <asp:Button ID="btnDeleteDisabled" runat="server" Text="Deleting..." Enabled="false" />
            <asp:Image ID="imgLoader" runat="server" ImageUrl="~/Images/loader.gif" CssClass="noDisplay" />
        </div>
    </form>
</body>
</html>
