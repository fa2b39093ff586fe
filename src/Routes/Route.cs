using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PMod.Routes
{
    /// <summary>
    /// Object lists per run and mission, as text one line per list, e.g. "RUN_1 MAS1: 45,47,419".
    /// </summary>
    public class Route
    {
        private Dictionary<RUN, Dictionary<DefineEnum.GAMEINFO_MIS, int[]>> runs;

        /// <summary>
        /// Keeps the given tables, so loaded lists replace the entries of those same dictionaries.
        /// </summary>
        public Route(Dictionary<RUN, Dictionary<DefineEnum.GAMEINFO_MIS, int[]>> runs)
        {
            this.runs = runs;
        }

        public string Serialize()
        {
            var text = new StringBuilder();
            foreach (var run in runs)
            {
                foreach (var mission in run.Value)
                {
                    text.AppendLine($"{run.Key} {mission.Key}: {string.Join(",", mission.Value)}");
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Lists not in the text keep their values. A line that doesn't parse throws a
        /// FormatException naming it.
        /// </summary>
        public void LoadInput(string input)
        {
            foreach (string line in input.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                string[] keyAndIds = line.Split(':');
                string[] key = keyAndIds[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (keyAndIds.Length != 2 || key.Length != 2
                    || !Enum.TryParse(key[0], out RUN run) || !Enum.TryParse(key[1], out DefineEnum.GAMEINFO_MIS mission))
                {
                    throw new FormatException($"bad route line: {line}");
                }
                int[] ids = keyAndIds[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(id => int.Parse(id.Trim())).ToArray();

                if (!runs.ContainsKey(run))
                {
                    runs[run] = new Dictionary<DefineEnum.GAMEINFO_MIS, int[]>();
                }
                runs[run][mission] = ids;
            }
        }
    }
}
