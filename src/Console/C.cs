namespace PMod.Console
{
  /// <summary>
  /// Colouring helpers for console text. The console draws rich text, so these wrap their text in
  /// colour tags.
  /// </summary>
  public static class C
  {
    private const string HIGHLIGHT_COLOR = "#ffd866";
    private const string ON_COLOR = "#7fff7f";
    private const string OFF_COLOR = "#ff7f7f";

    public static string Hi(string text)
    {
      return PModStrings.AddColor(HIGHLIGHT_COLOR, text);
    }

    public static string OnOff(bool isOn)
    {
      return PModStrings.AddColor(isOn ? ON_COLOR : OFF_COLOR, PModStrings.GetOnOffString(isOn));
    }

    public static void EndlessModeWarning(ConsoleOutput output)
    {
      output.WriteWarning("this command only works in Endless categories.");
    }
  }
}
