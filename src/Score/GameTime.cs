namespace PMod.Score
{
  /// <summary>
  /// A moment of an attempt: in-game timer frames and frames the player had control, both at 30
  /// per second.
  /// </summary>
  public class GameTime
  {
    public int igtFrames = 0;
    public int katamariControlFrames = 0;

    public static GameTime Zero => new GameTime();

    public string IGTString() {
      return PModStrings.ConvertFramesToString(igtFrames);
    }

    /// <summary>
    /// Control frames break ties, since the in-game timer can stand still while play goes on.
    /// </summary>
    public bool IsBefore(GameTime other) {
      return igtFrames < other.igtFrames
        || (igtFrames == other.igtFrames && katamariControlFrames < other.katamariControlFrames);
    }
  }
}
