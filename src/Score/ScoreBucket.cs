namespace PMod.Score
{
  /// <summary>
  /// A score rounded into a display group (see SCORE_BUCKET_TAG): its label and the rounded score.
  /// </summary>
  public struct ScoreBucket
  {
    public string name;
    public AbstractScore score;
  }
}
