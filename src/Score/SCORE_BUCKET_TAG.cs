
/*
 * Three score bucket kinds, numbered 0 to 2 in declaration order.
 */
namespace PMod.Score
{
public enum SCORE_BUCKET_TAG
{
    TIME_TRUNCATED_SECOND, TIME_EXACT, SIZE_TRUNCATED_MM,
}
}
