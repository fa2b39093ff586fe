
namespace PMod.Score 
{
  /// <summary>
  /// Scores are viewed from low to high, i.e. lower time is better, so comparisons are reversed. 
  /// </summary>
  public class TimeScore : AbstractScore
  {
    /// <summary>
    /// Count of in-game frames at 30 per second; every conversion below assumes that rate.
    /// </summary>
    public int igtFrames = 0;

    /// <summary>
    /// Create a TimeScore from a number of game frames. the game runs at 30 fps
    /// </summary>
    public TimeScore() {}
    public TimeScore(int igtFrames) {
      tag = SCORE_TAG.TIME;
      this.igtFrames = igtFrames;
    } 

    public override int CompareTo(AbstractScore other) {
      if (other.tag != tag) {
        // Scores of different kinds are ordered by tag before any time comparison, so a TimeScore
        // never has to be compared against another kind.
        return (int)other.tag - (int)tag;
      }
      TimeScore otherTime = other as TimeScore;
      // Reversed subtraction makes the lower frame count compare as greater; for example 900
      // against 960 yields 60.
      return otherTime.igtFrames - igtFrames;
    }

    /// <summary>
    /// Truncate the score to the nearest second
    /// </summary>
    public int TruncatedFrames() {
      // Drops the frames past the last whole second; for example 95 frames gives 95 - 5 = 90.
      return igtFrames - (igtFrames % 30);
    }

    public override AbstractScore Add(AbstractScore other) {
      if (other is TimeScore otherTime) {
        // Each operand is truncated before adding, so 59 + 59 frames gives 30 + 30 = 60, not 118.
        return new TimeScore(TruncatedFrames() + otherTime.TruncatedFrames());
      }
      // Any other score kind cannot be summed with a time, and null is returned.
      return null;
    }

    public override ScoreBucket? ToBucket(SCORE_BUCKET_TAG tag) {
      switch (tag) {
        case SCORE_BUCKET_TAG.TIME_TRUNCATED_SECOND:
          int frames = TruncatedFrames();
          return new ScoreBucket {
            name = PModStrings.ConvertFramesToString(frames, TIMER_FORMAT_TAG.SECONDS),
            score = new TimeScore(frames)
          };
        case SCORE_BUCKET_TAG.TIME_EXACT:
          return new ScoreBucket {
            name = PModStrings.ConvertFramesToString(igtFrames),
            score = this
          };
      }
      // Bucket tags not handled here give null, meaning this score has no bucket of that kind.
      return null;
    }

    public override string ToString() {
      return PModStrings.ConvertFramesToString(igtFrames);
    }

    public override string ToPrimaryString() {
      return PModStrings.ConvertFramesToPlaytimeString(TruncatedFrames());
    }

    public override string ToSpreadsheetString() {
      return PModStrings.ConvertFramesToSpreadsheetString(TruncatedFrames());
    }

    public override string Serialize() {
      return $"{igtFrames}";
    }

    public static TimeScore Parse(string str) {
      return new TimeScore(int.Parse(str));
    }

    /// <summary>
    /// Parses times in the [M:]SS[.ss] format. Each tenth of a second counts as 3 frames, and the hundredths
    /// digit adds 0 ([0-2]), 1 ([3-6]) or 2 ([7-9]) frames. Without a fractional part, the last frame of the second is used.
    /// </summary>
    public static TimeScore ParseImport(string str) {
      int i = str.IndexOf(':');
      int frames = 0;
      if (i > 0) {
        // One minute is 60 seconds at 30 frames, which is 1800 frames; a leading colon at index 0
        // is not treated as a minutes separator.
        frames += int.Parse(str.Substring(0, i)) * 1800;
        str = str.Substring(i + 1);
      }

      int j = str.IndexOf('.');
      if (j >= 0) {
        // Pads to two digits so "1.5" reads as "50" and extra digits past the hundredths are
        // ignored.
        string subsecs = str.Substring(j + 1).PadRight(2, '0').Substring(0, 2);
        char x1 = subsecs[0], x2 = subsecs[1];
        frames += 3 * int.Parse(x1.ToString());
        if ('0' <= x2 && x2 <= '2') {
          // nothing happens
        } else if ('3' <= x2 && x2 <= '6') {
          frames += 1;
        } else if ('7' <= x2 && x2 <= '9') {
          frames += 2;
        }
        str = str.Substring(0, j);
      } else {
        // With no fraction, 29 frames are added, which is the last frame of that second; "1:05"
        // gives 1800 + 150 + 29 = 1979.
        frames += 29;
      }
      // Whole seconds are added last, after the fraction has been cut off the string; "5.37" gives
      // 9 + 2 + 150 = 161.
      frames += int.Parse(str) * 30;
      return new TimeScore(frames);
    }
  }
}
