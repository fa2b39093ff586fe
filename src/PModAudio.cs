using System.Collections.Generic;
using DefineEnum;

namespace PMod {
    public static class PModAudio {
        /// <summary>
        /// Songs the gameplay BGM option offers, in option order.
        /// </summary>
        public static readonly BGM_M[] gameplayBgms = {
            BGM_M.BGM_M_BGM1, BGM_M.BGM_M_BGM2, BGM_M.BGM_M_BGM3, BGM_M.BGM_M_BGM4, BGM_M.BGM_M_BGM5,
            BGM_M.BGM_M_BGM6, BGM_M.BGM_M_BGM7, BGM_M.BGM_M_BGM8, BGM_M.BGM_M_BGM9, BGM_M.BGM_M_BGM10,
            BGM_M.BGM_M_TUTORIAL2, BGM_M.BGM_M_TUTORIAL3,
        };

        // Clip ids per sound; a sound with several ids plays one of them at random. Game bank ids
        // are the simulation's sound ids (28 brake, 16-20 crumble).
        private static readonly Dictionary<SOUND, (SoundData.eClipGroup group, int[] ids)> SFX = new Dictionary<SOUND, (SoundData.eClipGroup, int[])> {
            [SOUND.COMMON_ACK_NEUTRAL] = (SoundData.eClipGroup.CommonBank, new[] { 1 }),
            [SOUND.COMMON_ACK_NEGATIVE] = (SoundData.eClipGroup.CommonBank, new[] { 2 }),
            [SOUND.GAME_BRAKE] = (SoundData.eClipGroup.GameBank, new[] { 28 }),
            [SOUND.GAME_BONK_RANDOM] = (SoundData.eClipGroup.GameBank, new[] { 16, 17, 18, 19, 20 }),
        };

        public static BGM_M RandomGameplayBgm() {
            return gameplayBgms[PModUtil.random.Next(gameplayBgms.Length)];
        }

        public static void PlaySFX(SOUND sound, float volume = 1f, float pitch = 1f) {
            var sfx = SFX[sound];
            int id = sfx.ids[PModUtil.random.Next(sfx.ids.Length)];
            SingletonMonoBehaviour<SoundController>.Instance.Play(SoundController.eChannel.SE, sfx.group, id, loop: false, pitch, 0f, volume);
        }
    }
}
