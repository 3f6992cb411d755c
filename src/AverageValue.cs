/*
 * Groups an integer average with its minimum and maximum values.
 */
namespace BRIVETEC
{
    struct AverageValue
    {
        public int Average;
        public int Min;
        public int Max;
    }
}
