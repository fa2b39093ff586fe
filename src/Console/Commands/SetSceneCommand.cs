using PMod.Overworld;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PMod.Console.Commands {
    /// <summary>
    /// Loads a Unity scene by name, given in the trimmed argument.
    /// </summary>
    internal class SetSceneCommand : ConsoleCommand {

        public string GetName() { return "setscene"; }

        public string GetHelp() {
            return string.Join("\n",
                C.Hi("setscene [s]") + $": Loads the scene named {C.Hi("[s]")}."
            );
        }

        public void Run(ConsoleOutput output, string argument) {
            // The command is not a MonoBehaviour, so the coroutine runs on the PModOverworld
            // instance. Run returns straight away and prints nothing unless the scene can't load.
            SingletonMonoBehaviour<PModOverworld>.Instance.StartCoroutine(LoadScene(output, argument.Trim()));
        }
        
        /// <summary>
        /// Yields one frame at a time until the async load finishes.
        /// </summary>
        private IEnumerator LoadScene(ConsoleOutput output, string sceneName) {
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);
            if (operation == null) {
                output.WriteError($"no scene named {C.Hi(sceneName)} can be loaded.");
                yield break;
            }

            while (!operation.isDone) {
                yield return null;
            }
        }

    }

}
