/*
 * Holds the display parameter categories and the Low/High selector. It also holds a record of one
 * channel's DA value with its decision and check statistics.
 */
namespace BRIVETEC
{
    enum ParameterType { PreAdjustValue, FinalValue, CalcContamiValue, CheckContamiValue }
    enum DASelectType { Low, High }

    struct ContamiCalculatedValue
    {
        public int channel;
        public DASelectType type;
        public int daValue;
        public int decisionAverage;
        public int checkAverage;
        public int checkMax;
        public int checkMin;
    }
}
