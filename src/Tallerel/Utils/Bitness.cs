namespace Tallerel.Utils
{
    /// <summary>
    /// Whether an operating system or a process is 32-bit or 64-bit.
    /// </summary>
    public enum Bitness
    {
        x32,
        x64
    }
}
