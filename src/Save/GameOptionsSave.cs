/*
 * Loads the stored volume settings at construction, clamps them to their ranges, and pushes the
 * music and sound-effect volumes into GlobalWork and the sound controller. SaveVolume only records
 * new values and writes the file; it neither clamps nor applies them.
 */
using UnityEngine;

namespace PMod.Save
{
    public class GameOptionsSaveData
    {
        public float bgmVolume = 0.5f;
        public float soundEffectVolume = 0.5f;
        public float gunVolume = 1.0f;
    }

    class GameOptionsSave : SingletonMonoBehaviour<GameOptionsSave>
    {
        XmlSaveFile saveFile = SingletonMonoBehaviour<XmlSaveFile>.Instance;
        GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
        SoundController soundController = SingletonMonoBehaviour<SoundController>.Instance;

        public GameOptionsSave()
        {
            InitVolume();
        }

        public void SaveVolume(float bgmVolume, float soundEffectVolume, float gunVolume)
        {
            var gameOptions = GetGameOptions();
            gameOptions.bgmVolume = bgmVolume;
            gameOptions.soundEffectVolume = soundEffectVolume;
            gameOptions.gunVolume = gunVolume;

            saveFile.WriteSaveFile();
        }

        public float GetGunVolume()
        {
            return GetGameOptions().gunVolume;
        }

        private GameOptionsSaveData GetGameOptions()
        {
            return saveFile.saveData.gameOptions;
        }

        private void InitVolume()
        {
            var gameOptions = GetGameOptions();

            // The clamp happens only in memory: a stored 1.4 is used as 1.0, but the file keeps
            // 1.4 until some later write.
            gameOptions.bgmVolume = Mathf.Clamp(gameOptions.bgmVolume, 0.0f, 1.0f);
            gWork.bgmVolume = gameOptions.bgmVolume;
            soundController.SetVolume(SoundController.eAudioMixerGroup.BGM, gameOptions.bgmVolume);

            gameOptions.soundEffectVolume = Mathf.Clamp(gameOptions.soundEffectVolume, 0.0f, 1.0f);
            gWork.seVolume = gameOptions.soundEffectVolume;
            soundController.SetVolume(SoundController.eAudioMixerGroup.SE, gameOptions.soundEffectVolume);

            // Gun volume has a floor of 0.3, so a stored 0.1 reads back as 0.3 from GetGunVolume.
            // This value is not sent to the sound controller here.
            gameOptions.gunVolume = Mathf.Clamp(gameOptions.gunVolume, 0.3f, 1.0f);
        }
    }
}
