/*
 * Selects between Auto and Manual continuation styles.
 */
namespace BRIVETEC
{
    public enum ContinueStyle { Auto, Manual }
}
