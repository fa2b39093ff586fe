using System;
using System.Collections.Generic;

namespace PMod.Console
{
  /// <summary>
  /// Entered commands, newest last, browsed with a cursor counted up from the bottom: 0 is the
  /// temporary bottom entry (what was typed before browsing), 1 the newest command, and so on.
  /// </summary>
  public class CommandHistory
  {
    private const int MAX_ENTRIES = 100;

    private List<string> entries = new List<string>();
    private int? cursor = null;
    private string tempBottomEntry = "";

    /// <summary>
    /// A command equal to the newest entry is not stored twice.
    /// </summary>
    public void PushCommand(string command)
    {
      bool isRepeat = entries.Count > 0 && entries[entries.Count - 1] == command;
      if (isRepeat)
      {
        return;
      }

      entries.Add(command);
      if (entries.Count > MAX_ENTRIES)
      {
        entries.RemoveAt(0);
      }
    }

    public bool IsCursorInitialized()
    {
      return cursor.HasValue;
    }

    /// <summary>
    /// Starts browsing at the given distance from the bottom, or at the bottom for null.
    /// </summary>
    public void InitCursor(int? start)
    {
      cursor = Math.Min(Math.Max(start ?? 0, 0), entries.Count);
    }

    public void SetTempBottomEntry(string entry)
    {
      tempBottomEntry = entry;
    }

    /// <summary>
    /// +1 moves to an older entry and -1 to a newer one, stopping at the oldest entry and at the
    /// temporary bottom entry. Returns the entry under the cursor.
    /// </summary>
    public string MoveCursor(int direction)
    {
      int position = Math.Min(Math.Max((cursor ?? 0) + direction, 0), entries.Count);
      cursor = position;
      return position == 0 ? tempBottomEntry : entries[entries.Count - position];
    }

    public void EndCursor()
    {
      cursor = null;
      tempBottomEntry = "";
    }
  }
}
