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
            // instance. Run returns straight away and prints nothing.
            SingletonMonoBehaviour<PModOverworld>.Instance.StartCoroutine(LoadScene(argument.Trim()));
        }
        
        /// <summary>
        /// Yields one frame at a time until the async load finishes.
        /// </summary>
        private IEnumerator LoadScene(string sceneName) {
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);

            while (!operation.isDone) {
                yield return null;
            }
        }

    }

}
