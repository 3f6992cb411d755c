/*
 * Parameter selector for Safety CW commands; ContamiDATable is its only member.
 */
namespace BRIVETEC.Command
{
    enum SafetyCWParams
    {
        ContamiDATable,
    }
}
