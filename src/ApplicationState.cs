/*
 * Application-wide states; InitializeState requests Stopping when the adjustment is canceled.
 */
namespace BRIVETEC
{
    enum ApplicationState { Disconnected, Connected, Calculating, Stopping, InternalError }
}
