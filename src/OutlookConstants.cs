/*
 * Holds one shared constant: the Exchange address-entry type code, "EX".
 */
namespace QuabeLio
{
    public class OutlookConstants
    {
        public const string EXCHANGE_ADDRESSENTRY_TYPE = "EX";
    }
}
