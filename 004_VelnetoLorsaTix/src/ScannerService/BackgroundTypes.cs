namespace Velneto.LorsaTix.ScannerService
{
    /// <summary>
    /// How BackgroundProcess opens the device library.  Unknown must stay 0: a field left at its
    /// default means "no session hook" (BackgroundProcess._sessionEventType).
    /// </summary>
    public enum InterfaceLoadType
    {
        Unknown = 0,
        GetStatus,
        Desktop,
        DesktopUser,
        Service
    }

    /// <summary>
    /// The service's reduction of SessionChangeReason, passed to BackgroundProcess.SessionChanged.
    /// </summary>
    public enum SessionChangeType
    {
        Unknown = 0,
        LogOn,
        LogOff,
        LogOffForce
    }

    /// <summary>
    /// Called when the background worker has ended.
    /// </summary>
    public delegate void BackgroundComplete();
}
