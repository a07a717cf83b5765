/*
 * Holds one parsed reply: its message number and payload bytes.
 */
namespace DCC1448ControlInterface
{
    public class Dcc1448Message
    {
        public MessageNumberEnum MessageNumber;
        public byte[] PayloadBytes;
    }
}
