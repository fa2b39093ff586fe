using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using PMod.Category;
using PMod.Score;
using PMod.Splits;
using PMod.Stats;

namespace PMod.Save
{
    /// <summary>
    /// Everything the mod keeps between sessions, one public-field section per owner.
    /// </summary>
    public class SaveData
    {
        public HotkeyMacrosSaveData console = new HotkeyMacrosSaveData();
        public GameOptionsSaveData gameOptions = new GameOptionsSaveData();
        public ModOptionsSaveData modOptions = new ModOptionsSaveData();
        public OverallStatsSaveData overallStats = new OverallStatsSaveData();
        public RecordingSaveData recording = new RecordingSaveData();
        public List<ILStat> ilStats = new List<ILStat>();
        public List<PBHistoryEntry> pbHistory = new List<PBHistoryEntry>();
        public List<RunScoreHistory> scoreHistory = new List<RunScoreHistory>();
        public List<SplitTimes> splits = new List<SplitTimes>();
        public List<ObjectCount> objectCounts = new List<ObjectCount>();
    }

    /// <summary>
    /// Loads the save file when first touched (creating it when absent) and writes it whole on
    /// every change. It lives in the folder named by PMOD_SAVE_DIR, else the working directory.
    /// </summary>
    public class XmlSaveFile : SingletonMonoBehaviour<XmlSaveFile>
    {
        const string FILE_NAME = "pmod_save.xml";

        /// <summary>
        /// Scores are stored under their abstract type, so the serializer is told the concrete
        /// ones.
        /// </summary>
        static readonly XmlSerializer serializer = new XmlSerializer(typeof(SaveData),
            new[] { typeof(TimeScore), typeof(SizeScore), typeof(CountScore) });

        EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;

        public SaveData saveData;

        public XmlSaveFile()
        {
            saveData = ReadSaveFile();
            if (saveData.modOptions.enabledCategoryGroups.Count == 0)
            {
                saveData.modOptions.enabledCategoryGroups.Add(CATEGORY_GROUP_TAG.SPEED_ANYPCT);
            }
        }

        public static string SavePath()
        {
            string dir = Environment.GetEnvironmentVariable("PMOD_SAVE_DIR");
            return Path.Combine(string.IsNullOrEmpty(dir) ? Directory.GetCurrentDirectory() : dir, FILE_NAME);
        }

        private SaveData ReadSaveFile()
        {
            string path = SavePath();
            if (!File.Exists(path))
            {
                saveData = new SaveData();
                WriteSaveFile();
                return saveData;
            }

            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return (SaveData)serializer.Deserialize(stream);
                }
            }
            catch (InvalidOperationException e)
            {
                // An unreadable file is kept aside, not overwritten, so nothing in it is lost.
                File.Copy(path, path + ".bad", true);
                UnityEngine.Debug.LogError($"Could not read {path} (kept as {FILE_NAME}.bad): {e.Message}");
                return new SaveData();
            }
        }

        public void WriteSaveFile()
        {
            string path = SavePath();
            string tempPath = path + ".tmp";
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Written beside the file first, so a failed write never leaves half a save.
            using (var stream = File.Create(tempPath))
            {
                serializer.Serialize(stream, saveData);
            }
            File.Move(tempPath, path, true);
        }

        /// <summary>
        /// Applies the change, writes it and tells the listeners (e.g. the loadout) about it.
        /// </summary>
        public void UpdateModOptions(Action<ModOptionsSaveData> update)
        {
            update(saveData.modOptions);
            WriteSaveFile();
            eventBus.Emit(MOD_OPTIONS_EVENT.MOD_OPTIONS_CHANGED, saveData.modOptions);
        }
    }
}
