/*
 * Icon states with implicit values from Connecting = 0 onward, so reordering members changes their
 * numbers.
 */
namespace Welvera.NotifyIcon
{
    public enum AppIconState
    {
        Connecting,
        Connected,
        Disconnected,
        InvalidCredential,
        Synchronizing,
        Synchronized,
        General,
        Error_ReadOnlyFileSystem,
        Default,
        Normal
    }
}
