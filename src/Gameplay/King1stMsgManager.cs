using System.Collections.Generic;

namespace PMod.Gameplay {
    /// <summary>
    /// Decides whether the king's first-time messages play: each once per attempt, as on a fresh
    /// save, and none while king comments are blocked.
    /// </summary>
    internal class King1stMsgManager {
        private HashSet<DefineEnum.GAMEMSG_1ST> shownThisAttempt = new HashSet<DefineEnum.GAMEMSG_1ST>();

        public void OnPhysicsStart() {
            shownThisAttempt.Clear();
        }

        public bool TryTriggerKing1stMessage(DefineEnum.GAMEMSG_1ST msg) {
            // PModGameplay is still being built when this manager is.
            if (SingletonMonoBehaviour<PModGameplay>.Instance.ShouldBlockKingComments()) {
                return false;
            }
            return shownThisAttempt.Add(msg);
        }
    }
}
