using System;
using System.Xml.Serialization;

namespace PMod.Score
{
  /// <summary>
  /// Base of every score kind. CompareTo is positive when this score is better, so higher means
  /// better for every kind.
  /// </summary>
  [XmlInclude(typeof(TimeScore)), XmlInclude(typeof(SizeScore)), XmlInclude(typeof(CountScore))]
  public abstract class AbstractScore : IComparable<AbstractScore>, IComparable
  {
    public SCORE_TAG tag;

    public abstract int CompareTo(AbstractScore other);
    public abstract AbstractScore Add(AbstractScore other);
    public abstract ScoreBucket? ToBucket(SCORE_BUCKET_TAG tag);
    public abstract string ToPrimaryString();
    public abstract string ToSpreadsheetString();
    public abstract string Serialize();

    int IComparable.CompareTo(object obj) {
      return CompareTo(obj as AbstractScore);
    }

    /// <summary>
    /// Reads what Serialize wrote for a score of this kind.
    /// </summary>
    public static AbstractScore Parse(SCORE_TAG tag, string str) {
      switch (tag) {
        case SCORE_TAG.TIME:
          return TimeScore.Parse(str);
        case SCORE_TAG.SIZE:
          return SizeScore.Parse(str);
        default:
          return CountScore.Parse(tag, str);
      }
    }

    /// <summary>
    /// Reads a score as the player types it ("[M:]SS[.ss]" times, "1m2cm3mm" sizes, counts). Text
    /// that is not (yet) a score gives null.
    /// </summary>
    public static AbstractScore ParseImport(SCORE_TAG tag, string str) {
      try {
        switch (tag) {
          case SCORE_TAG.TIME:
            return TimeScore.ParseImport(str);
          case SCORE_TAG.SIZE:
            float? cm = PModStrings.SizeStringToCm(str);
            return cm.HasValue ? new SizeScore(cm.Value) : null;
          default:
            return CountScore.Parse(tag, str);
        }
      } catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException) {
        return null;
      }
    }

    /// <summary>
    /// Display text of a score; a missing score shows the no-PB marker.
    /// </summary>
    public static string ScoreToString(AbstractScore score) {
      return score == null ? PModStrings.GetLocalString("PMOD_013") : score.ToString();
    }
  }
}
