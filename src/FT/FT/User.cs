using System.Data;

namespace FT
{
    /// <summary>The signed-in user, kept in the session by SessionManager.</summary>
    public class User
    {
        public string UserCode = string.Empty;
        public string ExchangesAllowed = string.Empty;
        public int LoginMode;
        public string UserStatus = string.Empty;
        /// <summary>Column 0: the product type as the upload template writes it; column 1: the name this user trades it under.</summary>
        public DataTable ProductTypeNameMaping;
        public UserInfo UserInfo = new UserInfo();
    }

    public class UserInfo
    {
        public string OFConString = string.Empty;
    }

    public enum LoginMode
    {
        NetNetOnlineMode = 0,
        NetNetOfflineMode = 1
    }

    public enum MktSegmentId
    {
        BSEEquity = 1,
        BSEDerivatives = 2,
        NSEEquity = 3,
        NSEDerivatives = 4,
        BSECurrency = 5,
        BSEMutualFund = 6,
        MCXCommodity = 7,
        NCDEXCommodity = 8,
        NSECurrency = 9,
        NSEDebt = 10,
        NSEEquityPreOpen = 11,
        NSEDerivativesPreOpen = 12,
        BSEEquityPreOpen = 13,
        BSEDerivativesPreOpen = 14,
        NSEDebtPreOpen = 15,
        MCXEnergy = 16,
        CDSChange = 17
    }
}
