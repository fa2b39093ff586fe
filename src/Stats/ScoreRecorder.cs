/*
 * Tracks per-run statistics and personal bests, saves them, and turns them into label/value tables
 * for display. ILStat holds one run's counters and best score, and reads tab-separated rows from
 * several save-format versions. PBHistoryEntry reads tab-separated history lines and stores its
 * date as text for XML. ILStatTotals adds many ILStats into one total. After a run ends,
 * ScoreRecorder.RecordCurrentRun writes to the save singletons and remembers the best score that
 * was replaced. MissionStatsTable and PbScoreBeforeLastMission later read that remembered score,
 * so they must be called after the recording step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PMod.Category;
using PMod.Gameplay;
using PMod.Overworld;
using PMod.Save;
using PMod.Score;

namespace PMod.Stats
{
	/*
	 * Each individual attempt at a single mission records its score
	 * in this structure.
	 *
	 * Individual Level format:
	 * STAGE_ID	CATEGORY	STAGE_NAME	ABBREV_CATEGORY	PB_SCORE	SCORE_DATA	ATTEMPTS	COMPLETIONS	PLAYTIME	
	 * (0)      (1)         (2)         (3)             (4)         (k=5)           (k+1)       (k+2)       (k+3)
	 */
	public class ILStat
	{
		public RunID id;
		public AbstractScore pbScore;

		public int attempts;
		public int completions;
		public int playtimeFrames;
		public int rerecords;

		/// <summary>
		/// This localized text marks a row that has no best score. The row parsers compare raw
		/// fields against it, so a saved row only round-trips in the same language.
		/// </summary>
		private static readonly string NO_PB = PModStrings.GetLocalString("PMOD_013");

		public static ILStat New(RunID _id)
		{
			return new ILStat() { id = _id, pbScore = null, attempts = 0, completions = 0, playtimeFrames = 0, rerecords = 0 };
		}

		/// <summary>
		/// The save version is picked by the number of header columns. For example, 7 columns give
		/// v0_2_0, and any count not listed gives v0_4_0. HeaderRowString writes nine columns, so a
		/// file with that header reads back as v0_3_0, which FromRowString parses the same way as
		/// later versions.
		/// </summary>
		public static PModGameplay.VERSION HeaderRowVersion(string headerRow)
		{
			var fields = headerRow.Split('\t');
			return fields.Length switch
			{
				6 => PModGameplay.VERSION.v0_1,
				7 => PModGameplay.VERSION.v0_2_0,
				9 => PModGameplay.VERSION.v0_3_0,
				_ => PModGameplay.VERSION.v0_4_0    // latest as of this edit
			};
		}

		public static string HeaderRowString()
		{
			return string.Join("\t", new[] { "Stage_ID", "Category_ID", "Stage_Name", "Category_Name", "PB_Score", "PB_ScoreData", "Attempts", "Completions", "Playtime"});
		}

		public void AddRerecords(int rerecords)
		{
			this.rerecords += rerecords;
		}

		public void RecordEarlyExit(GameTime gameTime)
		{
			attempts++;
			playtimeFrames += gameTime.katamariControlFrames;
		}

		/// <summary>
		/// Every completed attempt also counts as an attempt. The new score becomes the best when
		/// it is forced, when there is no best yet, or when the stored best compares below the new
		/// score. The method returns whether the best changed.
		/// </summary>
		public bool RecordCompletedAttempt(GameTime gameTime, AbstractScore score, bool forcedPb = false)
		{
			attempts++;
			playtimeFrames += gameTime.katamariControlFrames;
			completions++;

			bool isPB = forcedPb || pbScore == null || pbScore.CompareTo(score) < 0;
			if (isPB)
			{
				this.pbScore = score;
				return true;
			}
			return false;
		}

		public bool HasPB()
		{
			// A run in a category that cannot be completed never reports a best, even if a score
			// is stored.
			return CategoryHelper.CanCompleteCategory(id.category) && pbScore != null;
		}

		public bool IsPB(AbstractScore score)
		{
			// Unlike RecordCompletedAttempt, this also requires both scores to have the same tag
			// before it compares them.
			return pbScore == null || (pbScore.tag == score.tag && pbScore.CompareTo(score) < 0);
		}

		public string PbScoreString()
		{
			return AbstractScore.ScoreToString(pbScore);
		}

		public string PlaytimeString()
		{
			return PModStrings.ConvertFramesToPlaytimeString(this.playtimeFrames);
		}

		public static ILStat FromRowString(string row, PModGameplay.VERSION version)
		{
			// Versions v0_3_0, v0_4_0 and any later ones all use the nine-column V03 layout.
			return version switch
			{
				PModGameplay.VERSION.v0_1 => FromRowStringV01(row),
				PModGameplay.VERSION.v0_2_0 or PModGameplay.VERSION.v0_2_1 => FromRowStringV02(row),
				_ => FromRowStringV03(row),
			};
		}

		public static ILStat FromRowStringV03(string row)
		{
			var stat = new ILStat();

			string[] fields = row.Split('\t');

			/* 0 Stage_ID, 1 Category_ID, */
			stat.id = RunID.FromStrings(fields[0], fields[1]);

			SCORE_TAG tag = stat.id.GetScoreTag();

			/* 6 Attempts, 7 Completions, 8 Playtime Frames */
			stat.attempts = int.Parse(fields[6]);
			stat.completions = int.Parse(fields[7]);
			stat.playtimeFrames = int.Parse(fields[8]);

			/* 5 PB_ScoreData */
			stat.pbScore = fields[5] == NO_PB ? null : AbstractScore.Parse(tag, fields[5]);

			/* 4 PB_Score display, read as fallback for time scores */
			bool useDisplay = fields[4] != NO_PB && tag == SCORE_TAG.TIME;
			// For time scores, the display column wins when it converts to a different frame count
			// than the score data. This lets a time edited in the display column take effect.
			if (useDisplay)
			{
				// A display string that fails to convert keeps the best parsed from field 5, and
				// the rest of the row is still loaded.
				try
				{
					int pbFrames = PModStrings.ConvertStringToFrames(fields[4]);
					var newPb = new TimeScore(pbFrames);
					bool differ = newPb.CompareTo(stat.pbScore) != 0;
					if (differ)
					{
						stat.pbScore = newPb;
					}
				}
				catch
				{
					/* be silent, assume the overall data is fine, just the display is screwed */
					/* do not e.g. invalidate the entire row */
				}
			}

			return stat;
		}

		/// <summary>
		/// This layout has no category column, so the run ID comes only from the stage field. The
		/// display column is at index 2 and the score data at index 3.
		/// </summary>
		public static ILStat FromRowStringV02(string row)
		{
			var stat = new ILStat();

			string[] fields = row.Split('\t');

			/* 0 Stage_ID */
			stat.id = RunID.FromStrings(fields[0]);

			SCORE_TAG tag = stat.id.GetScoreTag();

			/* 3 PB_SCORE */
			stat.pbScore = fields[3] == NO_PB ? null : AbstractScore.Parse(tag, fields[3]);

			/* 4 Attempts, 5 Completions, 6 Playtime Frames */
			stat.attempts = int.Parse(fields[4]);
			stat.completions = int.Parse(fields[5]);
			stat.playtimeFrames = int.Parse(fields[6]);

			/* 2 PB_Score_Display */
			bool useDisplay = fields[2] != NO_PB && tag == SCORE_TAG.TIME;
			if (useDisplay)
			{
				int pbFrames = PModStrings.ConvertStringToFrames(fields[2]);
				var newPb = new TimeScore(pbFrames);

				bool differ = newPb.CompareTo(stat.pbScore) != 0;
				if (differ)
				{
					stat.pbScore = newPb;
				}
			}

			return stat;
		}

		/// <summary>
		/// The oldest layout has no counters, so loaded stats start at zero attempts, completions
		/// and playtime.
		/// </summary>
		public static ILStat FromRowStringV01(string row)
		{
			var stat = new ILStat();

			string[] fields = row.Split('\t');

			/* 0 Stage_ID */
			stat.id = RunID.FromStrings(fields[0]);

			SCORE_TAG tag = stat.id.GetScoreTag();

			/* 3 PB_SCORE */
			stat.pbScore = fields[3] == NO_PB ? null : AbstractScore.Parse(tag, fields[3]);

			/* No Attemtps, Completions, Playtime in v0_1 */
			stat.attempts = 0;
			stat.completions = 0;
			stat.playtimeFrames = 0;

			/* 2 PB_Score_Display */
			bool useDisplay = fields[2] != NO_PB && tag == SCORE_TAG.TIME;
			if (useDisplay)
			{
				int pbFrames = PModStrings.ConvertStringToFrames(fields[2]);
				var newPb = new TimeScore(pbFrames);

				bool differ = newPb.CompareTo(stat.pbScore) != 0;
				if (differ)
				{
					stat.pbScore = newPb;
				}
			}

			return stat;
		}
	}

	/*
	 * PB History Entries
	 */
	public class PBHistoryEntry
	{
		public RunID id;
		public AbstractScore score;
		public int attemptCount;
		public bool imported;

		[XmlIgnore]
		public DateTimeOffset date;

		/// <summary>
		/// XML stores the date as round-trip ("o") text, which keeps the UTC offset. The setter
		/// parses that text back into the date field.
		/// </summary>
		[XmlElement("date")]
		public string dateForXml
		{
			get
			{
				return date.ToString("o");
			}
			set => date = DateTimeOffset.Parse(value);
		}

		public PBHistoryEntry()
		{ }

		public PBHistoryEntry(RunID id, AbstractScore score, DateTimeOffset date, int attemptCount, bool imported = false)
		{
			this.id = id;
			this.score = score;
			this.date = date;
			this.attemptCount = attemptCount;
			this.imported = imported;
		}

		// compatibility constructor
		public PBHistoryEntry(RunID id, AbstractScore score, DateTimeOffset date) : this(id, score, date, -1, false)
		{ }

		/// <summary>
		/// A line with 7 fields is the v0.3.0 format, which has no attempt count and gets -1 from
		/// the compatibility constructor. A line with 8 fields adds the count at index 7. Any other
		/// length returns null instead of throwing. In both formats, field 0 is the date, fields 4
		/// and 5 are the run ID, and field 6 is the score.
		/// </summary>
		public static PBHistoryEntry FromString(string str)
		{
			string[] fields = str.Split('\t');
			return fields.Length switch
			{
				7 => FromStringV030(fields),
				8 => FromStringV040(fields),
				_ => null,
			};
		}

		public static PBHistoryEntry FromStringV040(string[] fields)
		{
			RunID id = RunID.FromStrings(fields[4], fields[5]);
			return new PBHistoryEntry(id, AbstractScore.Parse(id.GetScoreTag(), fields[6]), DateTimeOffset.Parse(fields[0]), int.Parse(fields[7]), false);
		}

		public static PBHistoryEntry FromStringV030(string[] fields)
		{
			RunID id = RunID.FromStrings(fields[4], fields[5]);
			return new PBHistoryEntry(id, AbstractScore.Parse(id.GetScoreTag(), fields[6]), DateTimeOffset.Parse(fields[0]));
		}
	}

	public class ILStatTotals
	{
		public int attempts = 0;
		public int completions = 0;
		public int playtimeFrames = 0;
		public AbstractScore pbScore;

		/// <summary>
		/// Null stats are skipped. A stat with no best still adds its counters. For best scores,
		/// the first non-null one starts the total and later ones are added with Add.
		/// </summary>
		public void AddStat(ILStat stat)
		{
			if (stat == null)
			{ return; }
			attempts += stat.attempts;
			completions += stat.completions;
			playtimeFrames += stat.playtimeFrames;
			if (pbScore == null)
			{
				pbScore = stat.pbScore;
			}
			else if (stat.pbScore != null)
			{
				pbScore = pbScore.Add(stat.pbScore);
			}
		}
	}

	public class ScoreRecorder : SingletonMonoBehaviour<ScoreRecorder>
	{
		private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;

		private PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
		private PModOverworld overworld = SingletonMonoBehaviour<PModOverworld>.Instance;

		private PBHistorySave pbHistorySave = SingletonMonoBehaviour<PBHistorySave>.Instance;
		private ScoreHistorySave scoreHistorySave = SingletonMonoBehaviour<ScoreHistorySave>.Instance;
		private ILStatsSave ilStatsSave = SingletonMonoBehaviour<ILStatsSave>.Instance;
		private OverallStatsSave overallStatsSave = SingletonMonoBehaviour<OverallStatsSave>.Instance;
		private SplitsSave splitsSave = SingletonMonoBehaviour<SplitsSave>.Instance;

		/// <summary>
		/// These hold the run that last set a new best and the best it replaced. RecordCurrentRun
		/// sets them, and the table and lookup methods read them to show the old best next to the
		/// new one.
		/// </summary>
		private RunID overwrittenRunId;
		private AbstractScore overwrittenScore;

		public ScoreRecorder()
		{
			// The component is disabled when created, so Unity does not run its per-frame
			// callbacks. It is used only through direct calls.
			enabled = false;
		}

		public bool RecordCurrentRun()
		{
			bool isPb = false;

			var runId = gameplay.ActiveRunID().StatRunID();

			var overallStats = gameplay.CurrentRunOverallStats();
			// Overall stats are recorded for every run, even ones whose mission is not part of the
			// run's category.
			overallStatsSave.RecordRun(overallStats);

			bool canRecordRun = CategoryHelper.GetCategoryMissions(runId.category).Any(mis => mis == runId.mission);
			if (canRecordRun)  /* the rest fails if these conditions don't hold */
			{
				GameTime gameTime = gameplay.CurrentGameTime();
				var runState = gameplay.CurrentRunState();

				bool completedRun = runState.canComplete && runState.completed && !runState.dq;

				if (completedRun)
				{
					var score = runState.score;

					/* note pb score before recording, not just pb bool */
					var prevPb = ilStatsSave.FindILStat(runId)?.pbScore;
					// The old best is read before RecordAttempt because a new best replaces the
					// stored pbScore. The attempt count is read after the attempt is recorded.
					isPb = ilStatsSave.RecordAttempt(runId, gameTime, true, score);

					/* record history */
					int count = ilStatsSave.AttemptCount(runId);

					if (isPb)
					{
						overwrittenScore = prevPb;
						overwrittenRunId = runId;

						/* log specifically pbs */
						pbHistorySave.RecordPb(runId, score, count);
					}

					scoreHistorySave.RecordScore(runId, score, count);
				}
				/* on early termination, only record stats */
				else
				{
					ilStatsSave.RecordAttempt(runId, gameTime, false, /* score */ null);
				}

				/* a pb attempt's splits become the comparison */
				splitsSave.RecordSplits(isPb);

				/* in event of the non-entry, still clear the score */
				if (!isPb)
				{
					// Clearing these after a run without a new best stops MissionStatsTable from
					// still highlighting an older best.
					overwrittenScore = null;
					overwrittenRunId = null;
				}

				/* endless-only stats */
				if (CategoryHelper.IsCategoryEndless(runId.category))
				{
					ilStatsSave.AddRerecords(runId, gameplay.CurrentAttemptRerecords());
				}
			}

			return isPb;
		}

		public bool RecordImportedRun(RunID runId, AbstractScore score)
		{
			// Imported runs add no playtime (GameTime.Zero). Their history entry uses the attempt
			// count read back after recording.
			bool isPb = ilStatsSave.RecordAttempt(runId, GameTime.Zero, true, score, true);
			var ilStat = ilStatsSave.FindILStatOrNew(runId);
			pbHistorySave.RecordPb(runId, score, ilStat.attempts, true);
			return isPb;
		}

		/* specifically 'most recently recorded score before the last score' */
		/* null means NA */
		public AbstractScore PbScoreBeforeLastMission(RunID runId)
		{
			// After a new best, this returns the replaced best for that run. For any other run, it
			// returns the best currently stored.
			return runId.Equals(overwrittenRunId) ? overwrittenScore : ilStatsSave.FindILStat(runId)?.pbScore;
		}

		/* null means NA */
		public AbstractScore GetOverwrittenPbScore()
		{
			return overwrittenScore;
		}

		/* For exit, timeout, and crash */
		/* Only attempts and playtime */
		public string[] UncompletableMissionStatsTable(RunID runId)
		{
			var attemptsLabel = PModStrings.GetLocalString("PMOD_003") + ":";
			var playtimeLabel = PModStrings.GetLocalString("PMOD_004") + ":";

			// FindILStatOrNew lets a run that was never played show zero attempts and playtime.
			ILStat stat = ilStatsSave.FindILStatOrNew(runId);

			var labelValuePairs = new List<string>
			{
				attemptsLabel, stat.attempts.ToString(),
				playtimeLabel, stat.PlaytimeString()
			};

			bool isEndless = CategoryHelper.IsCategoryEndless(runId.category);
			if (isEndless)
			{
				string rerecordLabel = PModStrings.GetLocalString("PMOD_063") + ":"; /* Rerecords */
				labelValuePairs.AddRange(new[] { rerecordLabel, stat.rerecords.ToString() });
			}

			return labelValuePairs.ToArray();
		}

		public string[] MissionStatsTable(RunID runId)
		{
			// Categories that cannot be completed show only attempts, playtime and, for endless
			// categories, rerecords.
			bool unrecordableMission = !CategoryHelper.CanCompleteCategory(runId.category);

			if (unrecordableMission)
			{
				return UncompletableMissionStatsTable(runId);
			}
			else
			{
				var pbLabel = PModStrings.GetLocalString("PMOD_045") + ":";          /* PB */
				var lastRunLabel = PModStrings.GetLocalString("PMOD_042") + ":";    /* Last Run */
				var completionLabel = PModStrings.GetLocalString("PMOD_002") + ":"; /* Completion */
				var attemptsLabel = PModStrings.GetLocalString("PMOD_003") + ":";
				var playtimeLabel = PModStrings.GetLocalString("PMOD_004") + ":";

				// For a completable category with no new best that is not the last played run, the
				// result has eight entries: PB, Completion, Attempts and Playtime, each followed
				// by its value.
				ILStat stat = ilStatsSave.FindILStatOrNew(runId);

				var pbLabelValuePair = new List<string> { pbLabel, stat.PbScoreString() };
				var lastRunLabelValuePair = new List<string>();
				var completionsLabelValuePair = new List<string>{ completionLabel, stat.completions.ToString() };
				var attemptsPlaytimeLabelValuePair = new List<string>{ attemptsLabel, stat.attempts.ToString(), playtimeLabel, stat.PlaytimeString() };

				/* modify both for current run */
				bool overwroteLastMissionPb = runId.Equals(overwrittenRunId);
				// When the current run set a new best, the best is shown in green, followed by the
				// replaced best in grey in brackets. In this branch no last-run row is added.
				if (overwroteLastMissionPb)
				{
					string newPbStr = PModStrings.AddColor(Colors.GREEN, stat.PbScoreString());

					/* in event title screen, not possible for this to be non-NA */
					/* but in event of save transfer or m9 prelude, possible */
					if (overwrittenScore != null)
					{
						string oldPbStr = PModStrings.AddColor(Colors.GREY, $"({overwrittenScore.ToString()})");
						newPbStr = $"{newPbStr} {oldPbStr}";
					}

					pbLabelValuePair = new List<string>{ pbLabel, newPbStr };
				}
				/* modify last run of just the prev mission */
				else if (runId.Equals(overworld.LastPlayedRun()))
				{
					/* questionable semantics because the stored score may not have drawn an accurate display */
					string lastRunScoreStr = AbstractScore.ScoreToString(gameplay.ActiveCategoryScore());
					lastRunLabelValuePair = new List<string>{ lastRunLabel, lastRunScoreStr };
				}

				// Rows come out as label/value pairs in this order: PB, last run if any,
				// completions, then attempts and playtime.
				return pbLabelValuePair.Concat(lastRunLabelValuePair).Concat(completionsLabelValuePair).Concat(attemptsPlaytimeLabelValuePair).ToArray();
			}
		}

		/* for the 2 messages on the main menu */
		public Dictionary<int, string> PbImportTableUpdates(StringEventData data)
		{
			// Keys 0 and 1 are the two text slots being updated, a label and its value. Both are
			// green when the data is valid and red otherwise. An empty value is shown as "...".
			string color = data.valid ? Colors.GREEN : Colors.RED;
			Func<string, string> colorDecorator = (str) => PModStrings.AddColor(color, str);

			return new Dictionary<int, string>
			{
				{ 0, colorDecorator(PModStrings.GetLocalString("PMOD_045") + ":") },    /* PB: */
				{ 1, colorDecorator(data.value == "" ? "..." : data.value) }            /* value */
			};
		}
	}
}
