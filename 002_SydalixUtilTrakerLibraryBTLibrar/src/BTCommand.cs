namespace Sydalix.Util.TrakerLibrary.BTLibrary
{
    /// <summary>
    /// The file command PortEngine is running; None (0) means idle, anything above it busy.
    /// </summary>
    public enum BTCommand
    {
        None = 0,
        Upload,
        Download,
        Find,
        FindAll,
        Delete,
        SendFile,
        ClearMemory,
        GetVesselStatus,
        GetTrakerStatus,
        GetCommunicationStatus
    }

    /// <summary>
    /// How a file command ended.
    /// </summary>
    public enum BTCommandStatus
    {
        Successful,
        Error,
        Ack,
        NAck
    }

    /// <summary>
    /// The unit's mail boxes.
    /// </summary>
    public enum DirectoryType
    {
        Unknown,
        Inbox,
        Outbox
    }
}
