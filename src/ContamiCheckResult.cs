/*
 * Holds check statistics for one channel, with an IsValidValue flag stored alongside them.
 */
namespace BRIVETEC
{
    struct ContamiCheckResult
    {
        public int channel;
        public int checkAverage;
        public int checkMax;
        public int checkMin;
        public bool IsValidValue;
    }
}
