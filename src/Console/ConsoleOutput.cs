using System;
using System.Collections.Generic;

namespace PMod.Console
{
  /// <summary>
  /// The text shown in the console, kept as lines. Each line ends in "\n" in GetString, so the
  /// console can measure the text without the trailing newline.
  /// </summary>
  public class ConsoleOutput
  {
    private const string ERROR_PREFIX = "<color=#ff5555>Error:</color> ";
    private const string WARNING_PREFIX = "<color=#ffaa33>Warning:</color> ";

    private KingNotifManager notifs = SingletonMonoBehaviour<KingNotifManager>.Instance;

    private PModConsole console;
    private List<string> lines = new List<string>();

    public ConsoleOutput(PModConsole console)
    {
      this.console = console;
    }

    public void WriteLine(string text)
    {
      Write(text, KingNotif.INTENT.NEUTRAL);
    }

    public void WriteError(string text)
    {
      Write(ERROR_PREFIX + text.TrimStart(), KingNotif.INTENT.NEGATIVE);
    }

    public void WriteWarning(string text)
    {
      Write(WARNING_PREFIX + text.TrimStart(), KingNotif.INTENT.NEUTRAL);
    }

    /// <summary>
    /// Text with newlines becomes several lines. While the console is closed (a macro run from a
    /// global hotkey), the text is also shown as a HUD notice, so the player still sees it.
    /// </summary>
    private void Write(string text, KingNotif.INTENT intent)
    {
      lines.AddRange(text.Split('\n'));

      bool isConsoleClosed = console != null && !console.IsActive();
      if (isConsoleClosed)
      {
        notifs.SendNotif(new KingNotif() { text = text, intent = intent });
      }
    }

    public void Clear()
    {
      lines.Clear();
    }

    /// <summary>
    /// Removes up to numLines lines from the top. Any positive count removes at least one line
    /// while there is text, so repeated trimming always ends.
    /// </summary>
    public void TrimLeadingLines(int numLines)
    {
      lines.RemoveRange(0, Math.Min(Math.Max(numLines, 0), lines.Count));
    }

    public string GetString()
    {
      return lines.Count == 0 ? "" : string.Join("\n", lines) + "\n";
    }
  }
}
