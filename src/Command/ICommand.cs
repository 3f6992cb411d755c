/*
 * Exposes a command's Cmd and Status strings and its CommunicationStatus.
 */
namespace BRIVETEC.Command
{
    public interface ICommand
    {
        CommunicationStatus CommunicationStatus { get; }
        string Status { get; }
        string Cmd { get; }
    }
}
