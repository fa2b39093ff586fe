/*
 * Stores the recording settings (on/off flag, autosave preference and player name) in the shared
 * save data, and translates autosave preferences to and from text. RecAutosavePref supplies the
 * console words, the localized labels and the order the GUI cycles through. RecordingSave reads
 * and writes the stored values and falls back to a language-dependent default name when none is
 * set.
 */
using System.Collections.Generic;

namespace PMod.Save
{
    /// <summary>
    /// Maps each autosave preference to a localized string id, and the words the `recording
    /// autosave` command lists to preferences.
    /// </summary>
    public static class RecAutosavePref
    {
        /// <summary>
        /// Filled in the static constructor with one id per preference. PrefToString looks these
        /// ids up by indexer, so it accepts only those four values.
        /// </summary>
        private static Dictionary<REC_AUTOSAVE_PREF, string> autosavePrefStrIds = new Dictionary<REC_AUTOSAVE_PREF, string>();
        /// <summary>
        /// The keys are lowercase and StringToPref lowercases its input, so "PB" and "pb" both give
        /// PBS.
        /// </summary>
        private static Dictionary<string, REC_AUTOSAVE_PREF> autosavePrefWords = new Dictionary<string, REC_AUTOSAVE_PREF> {
            {"none", REC_AUTOSAVE_PREF.NONE}, {"pb", REC_AUTOSAVE_PREF.PBS}, {"completion", REC_AUTOSAVE_PREF.COMPLETIONS}, {"all", REC_AUTOSAVE_PREF.ALL},
        };

        static RecAutosavePref()
        {
            autosavePrefStrIds.Add(REC_AUTOSAVE_PREF.ALL, "PMOD_097");
            autosavePrefStrIds.Add(REC_AUTOSAVE_PREF.COMPLETIONS, "PMOD_002");
            autosavePrefStrIds.Add(REC_AUTOSAVE_PREF.NONE, "PMOD_098");
            autosavePrefStrIds.Add(REC_AUTOSAVE_PREF.PBS, "PMOD_045");
        }

        public static string PrefToString(REC_AUTOSAVE_PREF pref)
        {
            return PModStrings.GetLocalString(autosavePrefStrIds[pref]);
        }

        // compressed to 4 chars for the GUI
        public static string PrefToGuiString(REC_AUTOSAVE_PREF pref)
        {
            // Only the COMPLETIONS label is cut to its first four characters; the other labels
            // pass through whole.
            return (pref == REC_AUTOSAVE_PREF.COMPLETIONS) ? PrefToString(REC_AUTOSAVE_PREF.COMPLETIONS).Substring(0, 4) : PrefToString(pref);
        }

        // null if no match found
        public static REC_AUTOSAVE_PREF? StringToPref(string str)
        {
            // The whole word must match, so "completions" is not a key and gives null.
            return autosavePrefWords.TryGetValue(str.ToLower(), out var pref) ? pref : (REC_AUTOSAVE_PREF?)null;
        }

        public static REC_AUTOSAVE_PREF NextGuiPref(REC_AUTOSAVE_PREF pref)
        {
            // The GUI order is NONE, then PBS, then ALL, then back to NONE. COMPLETIONS and any
            // other value fall back to NONE, so cycling never lands on COMPLETIONS.
            switch (pref)
            {
                case REC_AUTOSAVE_PREF.NONE:
                    return REC_AUTOSAVE_PREF.PBS;

                case REC_AUTOSAVE_PREF.PBS:
                    return REC_AUTOSAVE_PREF.ALL;
                    
                case REC_AUTOSAVE_PREF.ALL:
                case REC_AUTOSAVE_PREF.COMPLETIONS:
                default:
                    return REC_AUTOSAVE_PREF.NONE;
                    
            }
        }

    }

    public class RecordingSaveData
    {
        public REC_AUTOSAVE_PREF autosavePref = REC_AUTOSAVE_PREF.NONE;
        public string playerName = null;
        public bool enabled = false;
    }

    class RecordingSave : SingletonMonoBehaviour<RecordingSave>
    {
        XmlSaveFile saveFile = SingletonMonoBehaviour<XmlSaveFile>.Instance;

        /// <summary>
        /// Each setter writes the save file, so the change outlives the session.
        /// </summary>
        public void SetPlayerName(string username)
        {
            saveFile.saveData.recording.playerName = username;
            saveFile.WriteSaveFile();
        }

        public bool IsPlayerNameNull()
        {
            // Tells "never set" apart from a set name, since GetPlayerName hides a null behind a
            // default.
            return (saveFile.saveData.recording.playerName == null);
        }

        public string GetPlayerName()
        {
            return (saveFile.saveData.recording.playerName != null)
                ? saveFile.saveData.recording.playerName
                : DefaultPlayerName();
        }

        private string DefaultPlayerName()
        {
            var gwork = SingletonMonoBehaviour<GlobalWork>.Instance;
            // The default follows the current game language, so the same save shows a different
            // name per language until a name is set.
            return (gwork.language == DefineEnum.LANGUAGE.JAPANESE) ? "バンクシー" : "Banksy";
        }

        public void SetAutosavePref(REC_AUTOSAVE_PREF autosavePref)
        {
            saveFile.saveData.recording.autosavePref = autosavePref;
            saveFile.WriteSaveFile();
        }

        public REC_AUTOSAVE_PREF GetAutosavePref()
        {
            return saveFile.saveData.recording.autosavePref;
        }

        public bool GetRecEnabled()
        {
            return saveFile.saveData.recording.enabled;
        }

        public void ToggleRecEnabled()
        {
            // Flips the stored flag and writes it, so two calls leave the file as it was.
            saveFile.saveData.recording.enabled = !saveFile.saveData.recording.enabled;
            saveFile.WriteSaveFile();
        }

        public void SetRecEnabled(bool enabled)
        {
            saveFile.saveData.recording.enabled = enabled;
            saveFile.WriteSaveFile();
        }
    }
}
