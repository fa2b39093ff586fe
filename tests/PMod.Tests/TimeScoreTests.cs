/*
 * Checks TimeScore's parsing, formatting, comparison, addition and serialization, where frames are
 * 30 per second. Worked cases: "5.37" is 161.1 frames and keeps 161; "0.99" is 29.7 and keeps 29;
 * "1:05" with no hundredths gives 1979, which is what 65.99 s truncates to. Formatting also
 * truncates: 1979 frames shows as 1:05.96.
 */
using System.Linq;
using PMod;
using PMod.Score;
using Xunit;

public class TimeScoreTests {
    [Theory]
    [InlineData("1:05", 1979)]
    [InlineData("5.37", 161)]
    [InlineData("1.5", 45)]
    [InlineData("0.99", 29)]
    public void ParseImportReadsMinutesSecondsAndHundredths(string text, int frames) {
        Assert.Equal(frames, TimeScore.ParseImport(text).igtFrames);
    }

    [Theory]
    [InlineData("")]
    [InlineData("1:")]
    [InlineData("x")]
    public void UnfinishedImportTextIsNoScore(string text) {
        // Empty, half-typed and non-numeric text parses to null instead of throwing.
        Assert.Null(AbstractScore.ParseImport(SCORE_TAG.TIME, text));
    }

    [Fact]
    public void FormatsFramesAsTimes() {
        Assert.Equal("0.70", new TimeScore(21).ToString());
        Assert.Equal("1:05.96", new TimeScore(1979).ToString());
        // 29 frames is 0.97 s, and the seconds format truncates it to "0".
        Assert.Equal("0", PModStrings.ConvertFramesToString(29, TIMER_FORMAT_TAG.SECONDS));
        Assert.Equal("1:05", new TimeScore(1979).ToPrimaryString());
        // The spreadsheet format drops the half second: 45 frames shows as 1.00.
        Assert.Equal("00:00:1.00", new TimeScore(45).ToSpreadsheetString());
    }

    [Fact]
    public void FewerFramesCompareBetter() {
        // CompareTo is positive for the smaller frame count, so OrderByDescending puts the fastest
        // score first.
        Assert.True(new TimeScore(900).CompareTo(new TimeScore(960)) > 0);
        Assert.Equal(0, new TimeScore(900).CompareTo(new TimeScore(900)));
        var best = new AbstractScore[] { new TimeScore(960), new TimeScore(900), new TimeScore(1000) }.OrderByDescending(s => s).First();
        Assert.Equal(900, ((TimeScore)best).igtFrames);
    }

    [Fact]
    public void SumsTruncateToWholeSecondsAndRoundTrip() {
        // Each 59-frame score truncates to 30 frames (1 s) before adding, so the sum is 60, not
        // 118.
        Assert.Equal(60, ((TimeScore)new TimeScore(59).Add(new TimeScore(59))).igtFrames);
        // Adding a score of another kind gives null.
        Assert.Null(new TimeScore(59).Add(new SizeScore(10f)));
        Assert.Equal(1979, ((TimeScore)AbstractScore.Parse(SCORE_TAG.TIME, new TimeScore(1979).Serialize())).igtFrames);
    }
}
