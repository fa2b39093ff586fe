using System;
using PMod.Category;

namespace PMod {
    /// <summary>
    /// A mission played under a category: the key for stats, PBs, splits and recordings. Compared
    /// by value.
    /// </summary>
    public class RunID : IEquatable<RunID> {
        public DefineEnum.GAMEINFO_MIS mission;
        public CATEGORY_TAG category;

        public RunID() { }

        public RunID(DefineEnum.GAMEINFO_MIS mission, CATEGORY_TAG category) {
            this.mission = mission;
            this.category = category;
        }

        /// <summary>
        /// Reads "MISSION" or "MISSION:CATEGORY" (names or numbers, as ToSplitsLine writes them).
        /// Rows from before categories existed hold only the mission, which was played as Any%.
        /// </summary>
        public static RunID FromStrings(string str) {
            var parts = str.Split(':');
            return parts.Length > 1 ? FromStrings(parts[0], parts[1]) : FromStrings(parts[0], CATEGORY_TAG.ANY.ToString());
        }

        public static RunID FromStrings(string mission, string category) {
            return new RunID(
                (DefineEnum.GAMEINFO_MIS)Enum.Parse(typeof(DefineEnum.GAMEINFO_MIS), mission.Trim()),
                (CATEGORY_TAG)Enum.Parse(typeof(CATEGORY_TAG), category.Trim()));
        }

        /// <summary>
        /// The run whose stats, PBs, history and splits this run's attempts count for: its
        /// category's stat alias (Guided counts for Any%), or itself.
        /// </summary>
        public RunID StatRunID() {
            return new RunID(mission, CategoryHelper.GetCategoryInstance(category).GetAliasedStatCategory() ?? category);
        }

        public Score.SCORE_TAG GetScoreTag() {
            return CategoryHelper.GetCategoryScoreTag(category);
        }

        public string ToSplitsLine() {
            return $"{mission}:{category}";
        }

        public string MissionPreviewString() {
            return PModStrings.GetLocalRunIDName(this);
        }

        public bool Equals(RunID other) {
            return other is not null && mission == other.mission && category == other.category;
        }

        public override bool Equals(object obj) {
            return Equals(obj as RunID);
        }

        public override int GetHashCode() {
            return ((int)mission * 397) ^ (int)category;
        }
    }
}
