/*
 * Error categories that a command exchange can report, plus OK.
 */
namespace BRIVETEC.Command
{
    public enum CommunicationStatus { MessageCreationError, NoReply, DisconnectError, LengthError, CRCError, StatusError, DataReshapeError, ProtocolError, OK }
}
