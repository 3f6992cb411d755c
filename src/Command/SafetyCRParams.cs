/*
 * Parameter selector for Safety CR commands; ContamiDATable is its only member.
 */
namespace BRIVETEC.Command
{
    enum SafetyCRParams
    {
        ContamiDATable,
    }
}
