/*
 * Shared enums for kinds of dictionary change, protocol message types and log entry levels.
 */
namespace MyVision
{
    public enum DictionaryChangeType
    {
        Added, Removed, Renamed, Updated
    }

    public enum ProtocolType
    {
        Error,
        Normal,
        ProductChange,
        GetVersion,
        NpointCaltab,
        CenterCaltab
    }
    public enum LogInfoType
    {
        INFO, WARN, PASS, ERROR, NOSHOW
    }

}
