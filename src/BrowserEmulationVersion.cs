namespace QuabeLio
{
    /// <summary>
    /// Values of Internet Explorer's FEATURE_BROWSER_EMULATION setting: the document mode the
    /// embedded browser control renders in. Default means the setting is absent.
    /// </summary>
    public enum BrowserEmulationVersion
    {
        Default = 0,
        Version7 = 7000,
        Version8 = 8000,
        Version8Standards = 8888,
        Version9 = 9000,
        Version9Standards = 9999,
        Version10 = 10000,
        Version10Standards = 10001,
        Version11 = 11000,
        Version11Edge = 11001
    }
}
