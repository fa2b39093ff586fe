using System.Collections.Generic;
using System.Linq;
using PMod.Category;
using PMod.Score;

namespace PMod.Stats
{
	/*
	 * Run groups are used to segregate individual run categories
	 * into logical groupings.  They are not specific to a particular
	 * category tag, being instead used for e.g. leaderboards.
	 */
	internal abstract class RunGroup
	{
		/// <summary>
		/// Also used as the key in RunGroupHelper, so each instance has a distinct tag.
		/// </summary>
		public abstract RUN_GROUP_TAG Tag();

		public abstract SCORE_TAG ScoreTag();

		public abstract string GroupTitle();

		/// <summary>
		/// Group membership is decided by whether Runs() contains a RunID, which relies on RunID
		/// equality.
		/// </summary>
		public abstract IEnumerable<RunID> Runs();

		/* runID should be guaranteed valid for this group */
		public abstract string RunTitle(RunID runId);
	}

	internal class CategoryRunGroup : RunGroup
	{
		private RUN_GROUP_TAG tag;
		private CATEGORY_TAG category;

		public CategoryRunGroup(RUN_GROUP_TAG tag, CATEGORY_TAG category)
		{
			this.tag = tag;
			this.category = category;
		}

		public override RUN_GROUP_TAG Tag()
		{
			return tag;
		}

		public override SCORE_TAG ScoreTag()
		{
			return CategoryHelper.GetCategoryScoreTag(category);
		}

		public override string GroupTitle()
		{
			return PModStrings.GetLocalCategoryBaseName(category);
		}

		public override IEnumerable<RunID> Runs()
		{
			// One run per mission of the single category, in the order GetCategoryMissions gives.
			return CategoryHelper.GetCategoryMissions(category).Select((mission) => new RunID() { mission = mission, category = category });
		}

		/* runID should be guaranteed valid for this group */
		public override string RunTitle(RunID runId)
		{
			/* assumed category == runId.category */
			return PModStrings.GetLocalMissionName(runId.mission);
		}
	}

	/// <summary>
	/// Spans several categories, so the same mission can appear once for each category.
	/// </summary>
	internal class _1438RunGroup : RunGroup
	{
		private RUN_GROUP_TAG tag;
		private IEnumerable<CATEGORY_TAG> categories;
		private string groupTitle;

		public _1438RunGroup(RUN_GROUP_TAG tag, IEnumerable<CATEGORY_TAG> categories, string groupTitle)
		{
			this.tag = tag;
			this.categories = categories;
			this.groupTitle = groupTitle;
		}

		public override RUN_GROUP_TAG Tag()
		{
			return tag;
		}

		public override SCORE_TAG ScoreTag()
		{
			// Always ranks by time, whatever score tags its categories carry.
			return SCORE_TAG.TIME;
		}

		public override string GroupTitle()
		{
			return groupTitle;
		}

		public override IEnumerable<RunID> Runs()
		{
			/* order by current mission performed across catagory, then category, which is the order in top scores */
			return categories.SelectMany(category => CategoryHelper.GetCategoryMissions(category)
				.Select(mission => new RunID() { mission = mission, category = category })).OrderBy(runId => PModUtil.SaneMissionIndex(runId.mission));
		}

		/* runID should be guaranteed valid for this group */
		public override string RunTitle(RunID runId)
		{
			/* add identifying category info because there are up to 3 instances of the same mission */
			AbstractCategory instance = CategoryHelper.GetCategoryInstance(runId.category);
			return instance.GetAbbrevName(runId.mission);
		}
	}

	internal static class RunGroupHelper
	{
		private static readonly Dictionary<RUN_GROUP_TAG, RunGroup> INSTANCES;

		static RunGroupHelper()
		{
			var instances = new Dictionary<RUN_GROUP_TAG, RunGroup>();

			instances.Add(RUN_GROUP_TAG.ANY, new CategoryRunGroup(RUN_GROUP_TAG.ANY, CATEGORY_TAG.ANY));
			instances.Add(RUN_GROUP_TAG.ANY_NO_BOOST, new CategoryRunGroup(RUN_GROUP_TAG.ANY_NO_BOOST, CATEGORY_TAG.NO_BOOST));
			instances.Add(RUN_GROUP_TAG.ANY_KEYBOARD, new CategoryRunGroup(RUN_GROUP_TAG.ANY_KEYBOARD, CATEGORY_TAG.KEYBOARD));
			instances.Add(RUN_GROUP_TAG.ANY_HIDDEN, new CategoryRunGroup(RUN_GROUP_TAG.ANY_HIDDEN, CATEGORY_TAG.ANY_HIDDEN));
			instances.Add(RUN_GROUP_TAG.ANY_POV, new CategoryRunGroup(RUN_GROUP_TAG.ANY_POV, CATEGORY_TAG.ANY_POV));
			instances.Add(RUN_GROUP_TAG.ANY_DRIVE, new CategoryRunGroup(RUN_GROUP_TAG.ANY_DRIVE, CATEGORY_TAG.ANY_DRIVE));
			instances.Add(RUN_GROUP_TAG.ANY_VOID, new CategoryRunGroup(RUN_GROUP_TAG.ANY_VOID, CATEGORY_TAG.ANY_VOID));
			instances.Add(RUN_GROUP_TAG.RBA, new _1438RunGroup(RUN_GROUP_TAG.RBA, CategoryHelper.categoryGroupRba, PModStrings.GetLocalString("PMOD_031")));

			INSTANCES = instances;
		}

		public static RunGroup GetInstance(RUN_GROUP_TAG tag)
		{
			// Returns null for a tag that has no registered group.
			return INSTANCES.ContainsKey(tag) ? INSTANCES[tag] : null;
		}

		public static IEnumerable<RUN_GROUP_TAG> GetContainingGroups(RunID runId)
		{
			var result = new List<RUN_GROUP_TAG>();

			foreach (var entry in INSTANCES)
			{
				// Runs() is rebuilt for every group on each call, so the cost grows with the total
				// number of runs.
				bool containsRunId = entry.Value.Runs().Contains(runId);

				if (containsRunId)
				{
					result.Add(entry.Key);
				}
			}

			return result;
		}
	}
}
