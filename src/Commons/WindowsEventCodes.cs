/*
 * Error codes of a provider; Program logs DefaultErrorCode with each failed collection.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons
{
    public enum WindowsEventCodes
    {
        TP_ERRORCODE_EXTRACT_PNPDEVICE
    }
}
