/*
 * The kinds of connection to choose from; Serial is the only member.
 */
namespace BRIVETEC
{
    enum ConnectionSelector { Serial }
}
