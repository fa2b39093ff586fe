/*
 * Builds text from saved run data and places it on the Windows clipboard. The ils form maps a
 * category word to a run group and writes one line per run, in the group's order, holding the
 * personal-best score in spreadsheet form, or an empty line when the run has no PB. The splits
 * form reads the saved splits for the run the overworld reports as active. Any other input prints
 * an error naming the first token, or an empty name when there are no tokens.
 */
using System;
using PMod.Save;
using PMod.Stats;
using PMod.Splits;
using PMod.Overworld;

namespace PMod.Console.Commands
{
  internal class CopyCommand : ConsoleCommand
  {
    private ILStatsSave ilStatsSave = SingletonMonoBehaviour<ILStatsSave>.Instance;
    private PModOverworld overworld = SingletonMonoBehaviour<PModOverworld>.Instance;
    private SplitsSave splitsSave = SingletonMonoBehaviour<SplitsSave>.Instance;

    public string GetName()
    {
      return "copy";
    }

    public string GetHelp()
    {
      string[] instructions = new string[]{
        $"{C.Hi("copy ils [any|nb|kb]")}: Saves a category's IL table to the clipboard.",
        $"{C.Hi("copy splits")}: Copies the currently viewed splits to the clipboard.",
      };

      return string.Join("\n", instructions);
    }

    public void Run(ConsoleOutput output, string argument)
    {
      // An empty separator array splits on whitespace, and dropping empty entries lets repeated
      // spaces between words through; an empty argument yields zero tokens, which matches neither
      // form.
      string[] tokens = argument.Split(
        new char[] { },
        StringSplitOptions.RemoveEmptyEntries
      );

      bool wantsCopyIls = tokens.Length == 2 && tokens[0] == "ils";
      if (wantsCopyIls)
      {
        RUN_GROUP_TAG? runGroupTag = ParseRunGroup(tokens[1]);
        bool wrongRunGroup = !runGroupTag.HasValue;
        if (wrongRunGroup)
        {
          output.WriteError($"invalid category: {C.Hi(tokens[1])}");
          return;
        }

        RunGroup group = RunGroupHelper.GetInstance(runGroupTag.Value);
        
        string fullLog = "";
        foreach (RunID id in group.Runs())
        {
          // A line is written for every run in the group even when it has no PB, so a pasted
          // column keeps one row per run in group order.
          ILStat stat = ilStatsSave.FindILStatOrNew(id);

          string pbRecord = stat.HasPB() ? stat.pbScore.ToSpreadsheetString() : "";
          fullLog += $"{pbRecord}\n";
        }

        WindowsClipboard.SetText(fullLog);
        string title = C.Hi(group.GroupTitle());
        output.WriteLine($"{title} IL table copied to clipboard.");
        return;
      }

      bool wantsCopySplits = tokens.Length == 1 && tokens[0] == "splits";
      if (wantsCopySplits)
      {
        RunID id = overworld.ActiveRunID();
        SplitTimes times = splitsSave.GetSavedSplits(id);
        
        string fullLog = "";
        // Each line is the split id, a tab, then the IGT formatted for a spreadsheet; a run with no
        // saved splits copies nothing.
        foreach (Split split in times?.splits ?? new System.Collections.Generic.List<Split>())
        {
          string time = PModStrings.ConvertFramesToSpreadsheetString(split.time.igtFrames);
          fullLog += $"{split.id}\t{time}\n";
        }

        WindowsClipboard.SetText(fullLog);
        string runTitle = C.Hi(PModStrings.GetLocalRunIDName(id));
        output.WriteLine($"Splits for {runTitle} copied to clipboard.");
        return;
      }

      string target = tokens.Length > 0 ? tokens[0] : "";
      output.WriteError($"invalid copy target: {C.Hi(target)}");
    }

    /// <summary>
    /// Any word other than the three listed returns null, which Run reports as an invalid category.
    /// </summary>
    private RUN_GROUP_TAG? ParseRunGroup(string runGroupWord)
    {
      switch (runGroupWord)
      {
        case "any":
          return RUN_GROUP_TAG.ANY;
        case "nb":
          return RUN_GROUP_TAG.ANY_NO_BOOST;
        case "kb":
          return RUN_GROUP_TAG.ANY_KEYBOARD;
        default:
          return null;
      }
    }


  }
}
