/*
 * Transport for commands: Transmit sends either text or bytes and returns a string.
 */
namespace BRIVETEC
{
    interface ICommandSender
    {
        bool IsConnected { get; }

        string Transmit(string Cmd);
        string Transmit(byte[] Cmd);
    }
}
