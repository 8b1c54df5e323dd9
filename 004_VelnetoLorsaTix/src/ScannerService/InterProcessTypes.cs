namespace Velneto.LorsaTix.ScannerService
{
    /// <summary>
    /// Who reads the message; the lower-case name is the IPC file name and the XML root tag.
    /// </summary>
    public enum InterProcessMode
    {
        Unknown = 0,
        Desktop,
        Service
    }

    /// <summary>
    /// Addressing of a message: everyone, everyone but &lt;notuser&gt;, or only &lt;user&gt;.
    /// </summary>
    public enum InterProcessDestination
    {
        All = 0,
        AllButUs,
        SpecificUser
    }

    /// <summary>
    /// The command of a message; the lower-case name is the text of &lt;action&gt;.
    /// </summary>
    public enum InterProcessAction
    {
        Unknown = 0,
        Debug,
        Start,
        Pause,
        Stop,
        LogFlush
    }

    /// <summary>
    /// Receives each command that reaches an InterProcess reader, with the text after "debug".
    /// </summary>
    public delegate void InterProcessEvent(InterProcessAction interProcessAction, string data);
}
