<%@ Control Language="C#" AutoEventWireup="true" CodeFile="OrderEntryUC.ascx.cs" Inherits="UserControls_OrderEntryUC" %>
<div id="divOrderEntry">
    Client: <asp:Label ID="lblClientID" runat="server" />
    <asp:DropDownList ID="ddlScrip" runat="server" />
    <select id="ddlBuySell"><option>BUY</option><option>SELL</option></select>
    <asp:DropDownList ID="ddlOrderType" runat="server" />
    <asp:DropDownList ID="ddlProductType" runat="server" />
    <asp:DropDownList ID="ddlValidity" runat="server" />
    Days <input id="txtDays" size="3" />
    Qty <input id="txtQty" size="6" />
    Price <input id="txtPrice" size="8" />
    Disc. qty <input id="txtDiscQty" size="6" />
    Trigger <input id="txtTriggerPrice" size="8" />
    <input type="button" value="Add" onclick="return AddOrder();" />
</div>
<script type="text/javascript">
    // the order's tags that the form holds, beside the contract's tags in ddlScrip's value
    var arrOEFields = [['11', 'ddlBuySell'], ['72', '<%= ddlOrderType.ClientID %>'], ['16', '<%= ddlValidity.ClientID %>'], ['12', 'txtQty'],
        ['14', 'txtPrice'], ['21', 'txtDays'], ['368', '<%= ddlProductType.ClientID %>'], ['13', 'txtDiscQty'], ['15', 'txtTriggerPrice']];
    var strOEModifyRow = '';

    function AddOrder() {
        var strMessage = document.getElementById('<%= ddlScrip.ClientID %>').value;
        for (var i = 0; i < arrOEFields.length; i++)
            strMessage += '|' + arrOEFields[i][0] + '=' + document.getElementById(arrOEFields[i][1]).value;
        document.getElementById('hidBlkOEData').value = strMessage + '|28=' + strOEModifyRow + '|18=|383=|254=|60=';
        strOEModifyRow = '';
        document.getElementById('btnhidAdd').click();
        return false;
    }

    function PopulateOEforSelectedScrip(strMessage, strArg1, strArg2, strTokenTag) {
        var objTags = {};
        var arrPairs = strMessage.split('|');
        for (var i = 0; i < arrPairs.length; i++)
            objTags[arrPairs[i].split('=')[0]] = arrPairs[i].substr(arrPairs[i].indexOf('=') + 1);
        var ddlScrip = document.getElementById('<%= ddlScrip.ClientID %>');
        for (var j = 0; j < ddlScrip.options.length; j++) {
            if (('|' + ddlScrip.options[j].value + '|').indexOf('|' + strTokenTag + '=' + objTags[strTokenTag] + '|') >= 0)
                ddlScrip.selectedIndex = j;
        }
        for (var k = 0; k < arrOEFields.length; k++)
            document.getElementById(arrOEFields[k][1]).value = objTags[arrOEFields[k][0]];
        strOEModifyRow = objTags['28'];
        return false;
    }

    function SelectCancelOrders() {
        var arrChecks = [];
        var arrInputs = document.getElementById('FTReportGridUC1').getElementsByTagName('input');
        for (var i = 0; i < arrInputs.length; i++) {
            if (arrInputs[i].type == 'checkbox' && /chkSelectAll/.test(arrInputs[i].id))
                arrChecks.push(arrInputs[i]);
        }
        for (var j = 1; j < arrChecks.length; j++)
            arrChecks[j].checked = arrChecks[0].checked;
        return true;
    }
</script>
