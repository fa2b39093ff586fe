/*
 * A count score compares, adds and prints as plain invariant-culture digits, so the same text is
 * both shown and saved and Parse reads it back.
 */
using System.Globalization;

namespace PMod.Score
{
  /// <summary>
  /// An object count; more is better under COUNT_MAX, fewer under COUNT_MIN.
  /// </summary>
  public class CountScore : AbstractScore
  {
    public int count = 0;

    /// <summary>
    /// XmlSerializer needs this to rebuild saved scores.
    /// </summary>
    public CountScore() {}
    public CountScore(SCORE_TAG tag, int count) {
      this.tag = tag;
      this.count = count;
    }

    public override int CompareTo(AbstractScore other) {
      if (other.tag != tag) {
        // Scores with different tags are ordered by tag number, and the lower-numbered tag counts
        // as better.
        return (int)other.tag - (int)tag;
      }
      int otherCount = ((CountScore)other).count;
      // Under COUNT_MIN, 3 against 5 gives 2 (better); otherwise 5 against 3 gives 2.
      return tag == SCORE_TAG.COUNT_MIN ? otherCount - count : count - otherCount;
    }

    public override AbstractScore Add(AbstractScore other) {
      // Null when other is not a count with the same tag.
      return other is CountScore otherCount && otherCount.tag == tag ? new CountScore(tag, count + otherCount.count) : null;
    }

    // No bucket kind groups counts.
    public override ScoreBucket? ToBucket(SCORE_BUCKET_TAG bucketTag) {
      return null;
    }

    public override string ToString() {
      return count.ToString(CultureInfo.InvariantCulture);
    }

    public override string ToPrimaryString() {
      return ToString();
    }

    public override string ToSpreadsheetString() {
      return ToString();
    }

    public override string Serialize() {
      return ToString();
    }

    public static new CountScore Parse(SCORE_TAG tag, string str) {
      // NumberStyles.None rejects signs and spaces, so "-3" throws FormatException, which
      // ParseImport turns into null.
      return new CountScore(tag, int.Parse(str, NumberStyles.None, CultureInfo.InvariantCulture));
    }
  }
}
