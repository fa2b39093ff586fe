using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using KeyMap = MyGame.InputStatus.KeyMap;

namespace PMod {
    /// <summary>
    /// Names keys for macros. The controller buttons that can hold a macro are given stand-in
    /// joystick key codes, so keyboard keys and buttons share one KeyCode-keyed macro list.
    /// </summary>
    public static class KeyCodeExtension {
        private static readonly Dictionary<KeyMap, KeyCode> BUTTON_KEY_CODES = new Dictionary<KeyMap, KeyCode> {
            [KeyMap.L2] = KeyCode.JoystickButton6,
            [KeyMap.R2] = KeyCode.JoystickButton7,
            [KeyMap.Back] = KeyCode.JoystickButton8,
        };

        /// <summary>
        /// Null for buttons that have no key code.
        /// </summary>
        public static KeyCode? GetKeyCode(this KeyMap button) {
            KeyCode key;
            return BUTTON_KEY_CODES.TryGetValue(button, out key) ? key : (KeyCode?)null;
        }

        /// <summary>
        /// Buttons get the name the game shows for them ("L2", "Select"); keys get their KeyCode
        /// name ("F5").
        /// </summary>
        public static string KeyCodeToString(this KeyCode key) {
            foreach (var kvp in BUTTON_KEY_CODES) {
                if (kvp.Value == key) {
                    return PModStrings.KeyMapToString(kvp.Key);
                }
            }
            return key.ToString();
        }

        /// <summary>
        /// Takes an upper-cased name: a button's shown or enum name ("SELECT", "BACK") or a KeyCode
        /// name ("F5"). Null when nothing matches; numbers are not taken as key codes.
        /// </summary>
        public static KeyCode? ParseKeyCode(this string name) {
            foreach (var kvp in BUTTON_KEY_CODES) {
                bool isButtonName = PModStrings.KeyMapToString(kvp.Key).ToUpper() == name
                    || kvp.Key.ToString().ToUpper() == name;
                if (isButtonName) {
                    return kvp.Value;
                }
            }

            string keyName = Enum.GetNames(typeof(KeyCode)).FirstOrDefault(n => n.ToUpper() == name);
            return keyName == null ? (KeyCode?)null : (KeyCode)Enum.Parse(typeof(KeyCode), keyName);
        }
    }
}
