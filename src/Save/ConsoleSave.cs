/*
 * Keeps the console's key-bound macros and its font size. Saved macros live in the shared save
 * data, while temp macros exist only in this object's list. Lookups check the temp list before the
 * saved one, so a temp macro hides a saved macro on the same key until it is deleted. Changes to
 * saved data are followed by WriteSaveFile, but temp changes are not written. At construction an
 * empty saved list gets the full default set, while a non-empty one gets only those
 * DEFAULT_MACROS_V071 entries whose keys are still free.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PMod.Save
{
    public class HotkeyMacrosSaveData
    {
        public List<MacroData> macros = new List<MacroData>();
        public int fontSize = 22;
    }

    public class ConsoleSave : SingletonMonoBehaviour<ConsoleSave>
    {
        const int MIN_FONT_SIZE = 10;
        const int MAX_FONT_SIZE = 34;

        /// <summary>
        /// Captured when the object is created, before the constructor body runs, so the
        /// constructor's default-macro checks already read and write through it.
        /// </summary>
        XmlSaveFile saveFile = SingletonMonoBehaviour<XmlSaveFile>.Instance;

        // Similar to ConsoleCommand.tempMacros, but this doesn't get wiped when a level is loaded.
        public List<MacroData> tempMacros = new List<MacroData>();

        /// <summary>
        /// Used only when the saved list is empty. The last three keys are not fixed key codes;
        /// they are resolved through KeyCodeExtension.GetKeyCode from the game's input key map.
        /// </summary>
        static readonly List<MacroData> DEFAULT_MACROS = new List<MacroData> {
            new MacroData {key = KeyCode.F1, macro = "frameadvance"},
            new MacroData {key = KeyCode.F2, macro = "freeze"},
            new MacroData {key = KeyCode.F3, macro = "noclip"},
            new MacroData {key = KeyCode.F4, macro = "draw katamaricollision"},
            new MacroData {key = KeyCode.F5, macro = "draw objectboxes vaultpoints"},
            new MacroData {key = KeyCode.F6, macro = "overlay"},
            new MacroData {key = KeyCode.F10, macro = "initialrng"},
            new MacroData {key = KeyCode.F7, macro = "randomlevel"},
            new MacroData {key = KeyCodeExtension.GetKeyCode(MyGame.InputStatus.KeyMap.R2).Value, macro = "savestate"},
            new MacroData {key = KeyCodeExtension.GetKeyCode(MyGame.InputStatus.KeyMap.L2).Value, macro = "loadstate"},
            new MacroData {key = KeyCodeExtension.GetKeyCode(MyGame.InputStatus.KeyMap.Back).Value, macro = "lockstate"},
        };

        /// <summary>
        /// Added to a non-empty saved list only for keys with no macro, so a key the player already
        /// bound, even to another command, keeps its binding.
        /// </summary>
        static readonly List<MacroData> DEFAULT_MACROS_V071 = new List<MacroData> {
            new MacroData {key = KeyCode.F7, macro = "randomlevel"},
            new MacroData {key = KeyCodeExtension.GetKeyCode(MyGame.InputStatus.KeyMap.R2).Value, macro = "savestate"},
            new MacroData {key = KeyCodeExtension.GetKeyCode(MyGame.InputStatus.KeyMap.L2).Value, macro = "loadstate"},
            new MacroData {key = KeyCodeExtension.GetKeyCode(MyGame.InputStatus.KeyMap.Back).Value, macro = "lockstate"},
        };

        public List<MacroData> GetSavedMacros()
        {
            return saveFile.saveData.console.macros;
        }

        public ConsoleSave()
        {
            // At this point tempMacros is still empty, so only the saved list decides which path
            // is taken.
            if (GetSavedMacros().Count == 0)
            {
                SaveDefaultMacros();
            }
            else
            {
                TrySaveV071DefaultMacros();
            }
        }

        private void SaveDefaultMacros()
        {
            saveFile.saveData.console.macros = DEFAULT_MACROS;
            saveFile.WriteSaveFile();
        }

        private void TrySaveV071DefaultMacros()
        {
            bool save = false;
            var macros = GetSavedMacros();

            foreach (var data in DEFAULT_MACROS_V071)
            {
                // GetActiveMacro returns null only when neither list has the key, so an existing
                // binding is not overwritten here; if F7 is already saved as "noclip", it stays
                // "noclip".
                if (GetActiveMacro(data.key) == null)
                {
                    UpdateMacroList(macros, data.key, data.macro);
                    save = true;
                }
            }

            if (save)
            {
                saveFile.WriteSaveFile();
            }
        }

        public int GetFontSize()
        {
            return saveFile.saveData.console.fontSize;
        }

        // Increase font size by `delta` pts (while keeping it within bounds).
        // Returns the new font size.
        public int ChangeFontSize(int delta)
        {
            // The sum is clamped to 10–34 before it is stored: 30 with delta 6 gives 34, and 12
            // with delta -5 gives 10. The file is written even when the clamp leaves the size
            // unchanged.
            int newSize = Mathf.Clamp(saveFile.saveData.console.fontSize + delta, MIN_FONT_SIZE, MAX_FONT_SIZE);
            saveFile.saveData.console.fontSize = newSize;
            saveFile.WriteSaveFile();
            return newSize;
        }

        public IEnumerable<MacroData> GetAllActiveMacros()
        {
            // Temp macros come first, so a caller taking the first match per key sees the same
            // macro GetActiveMacro returns. A key can appear twice, once in each list.
            return tempMacros.Concat(GetSavedMacros());
        }

        public IEnumerable<MacroData> GetActiveMacrosOfType(bool saved)
        {
            return saved ? GetSavedMacros() : tempMacros;
        }

        // If there's a macro for the given key (saved or temp), return it; otherwise, null.
        public string GetActiveMacro(KeyCode key)
        {
            // Temp wins over saved: with F2 bound to "noclip" as temp and to "freeze" as saved,
            // the result is "noclip".
            var tempMacro = FindMacroWithKey(tempMacros, key);
            if (tempMacro.HasValue)
            {
                return tempMacro.Value.macro;
            }

            var savedMacro = FindMacroWithKey(GetSavedMacros(), key);
            if (savedMacro.HasValue)
            {
                return savedMacro.Value.macro;
            }

            return null;
        }

        // If a macro exists for this key, overwrite it; otherwise create a new one.
        public void SetMacro(KeyCode key, string macro, bool shouldSave)
        {
            // shouldSave picks both the target list and whether the file is written. A temp set
            // leaves any saved macro for the key in place, but hides it.
            var macros = shouldSave ? GetSavedMacros() : tempMacros;
            UpdateMacroList(macros, key, macro);

            if (shouldSave)
            {
                saveFile.WriteSaveFile();
            }
        }

        // Delete the macro for a certain key. If a macro exists for the key, return the macro text and whether
        // or not it was saved. Otherwise, null.
        public DeleteMacroResult? DeleteMacro(KeyCode key)
        {
            // See if there's a matching temp macro first.
            int tempIndex = tempMacros.FindIndex(data => data.key == key);
            // When both lists bind the key, only the temp entry is removed and nothing is written.
            // A second call then removes the saved entry and writes the file.
            if (tempIndex >= 0)
            {
                string macro = tempMacros[tempIndex].macro;
                tempMacros.RemoveAt(tempIndex);
                return new DeleteMacroResult {saved = false, macro = macro};
            }

            // Otherwise, see if there's a matching saved macro.
            var macros = GetSavedMacros();
            int savedIndex = macros.FindIndex(data => data.key == key);
            if (savedIndex >= 0)
            {
                string macro = macros[savedIndex].macro;
                macros.RemoveAt(savedIndex);
                saveFile.WriteSaveFile();
                return new DeleteMacroResult {saved = true, macro = macro};
            }

            return null;
        }

        private MacroData? FindMacroWithKey(List<MacroData> macros, KeyCode key)
        {
            // FindIndex returns the first match, so a later entry with the same key is never
            // returned.
            int index = macros.FindIndex(data => data.key == key);
            // MacroData is a value type, so a miss is signalled by an empty nullable rather than a
            // null reference.
            return (index != -1) ? macros[index] : (MacroData?)null;
        }

        private void UpdateMacroList(List<MacroData> macros, KeyCode key, string macro)
        {
            // The first entry with this key is replaced in place, keeping its position; otherwise
            // the new entry is appended. A fresh value is built because list elements are struct
            // copies.
            int index = macros.FindIndex(data => data.key == key);
            MacroData data = new MacroData {key = key, macro = macro};
            if (index == -1)
            {
                macros.Add(data);
            }
            else
            {
                macros[index] = data;
            }
        }
    }

}
