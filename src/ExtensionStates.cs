namespace Setup
{
    /// <summary>
    /// The state that FileWatcher.ExtensionStateChanged reports for a browser's extension entry.
    /// </summary>
    public enum ExtensionStates
    {
        Installed,
        NotInstalled
    }
}
