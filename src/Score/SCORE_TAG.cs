
/*
 * Score kinds: TIME is 0, SIZE 1, COUNT_MIN 2 and COUNT_MAX 3.
 */
namespace PMod.Score
{
public enum SCORE_TAG
{
    TIME, SIZE, COUNT_MIN, COUNT_MAX,
}
}
