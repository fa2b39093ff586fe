/*
 * A katamari diameter score held as a float in cm and plugged into AbstractScore's compare, add,
 * bucket and print hooks. Display, bucket and spreadsheet forms all go through TruncatedMm, so
 * they drop anything below a whole millimetre, while Serialize writes the float with the
 * round-trip format so Parse gets back the same value.
 */
using System.Globalization;

namespace PMod.Score
{
  /// <summary>
  /// Katamari diameter in cm; bigger is better.
  /// </summary>
  public class SizeScore : AbstractScore
  {
    public float cm = 0f;

    public SizeScore() {}
    public SizeScore(float cm) {
      tag = SCORE_TAG.SIZE;
      this.cm = cm;
    }

    public int TruncatedMm() {
      // The cast truncates toward zero: 12.37 cm gives 123.7, then 123 mm.
      return (int)(cm * 10f);
    }

    public override int CompareTo(AbstractScore other) {
      if (other.tag != tag) {
        return (int)other.tag - (int)tag;
      }
      return cm.CompareTo(((SizeScore)other).cm);
    }

    public override AbstractScore Add(AbstractScore other) {
      // Null for any other score type.
      return other is SizeScore otherSize ? new SizeScore(cm + otherSize.cm) : null;
    }

    public override ScoreBucket? ToBucket(SCORE_BUCKET_TAG bucketTag) {
      if (bucketTag != SCORE_BUCKET_TAG.SIZE_TRUNCATED_MM) {
        return null;
      }
      int mm = TruncatedMm();
      return new ScoreBucket { name = PModStrings.MmToString(mm), score = new SizeScore(mm / 10f) };
    }

    public override string ToString() {
      return PModStrings.MmToString(TruncatedMm());
    }

    public override string ToPrimaryString() {
      return ToString();
    }

    // Centimetres to the millimetre, e.g. "123.4".
    public override string ToSpreadsheetString() {
      return (TruncatedMm() / 10f).ToString("0.0", CultureInfo.InvariantCulture);
    }

    public override string Serialize() {
      return cm.ToString("R", CultureInfo.InvariantCulture);
    }

    public static SizeScore Parse(string str) {
      return new SizeScore(float.Parse(str, CultureInfo.InvariantCulture));
    }
  }
}
