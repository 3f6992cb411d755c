/*
 * The two step sizes available when adjusting the value: LargeStep and SmallStep.
 */
namespace BRIVETEC
{
    enum ContamiValueAdjustStep { LargeStep, SmallStep }
}
