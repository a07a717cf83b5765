/*
 * Enumerates the modes OFF, ASCII and UPDATE, with zero reserved for Invalid.
 */
namespace DccCommandLineUtility
{
    public enum BluetoothTerminalMode
    {
        Invalid = 0,
        OFF = 1,
        ASCII = 2,
        UPDATE = 3
    }
}
