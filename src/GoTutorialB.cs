/*
 * Plays the tutorial movie once when the scene starts, then hands over to the "Select" scene. It
 * marks the tutorial as done, loads Select additively, sets mission MAS1, starts the lecture on
 * the SelectManager, makes Select the active scene and unloads "GoTutorialB". All of this runs in
 * one Start coroutine, so each step waits for the one before it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GoTutorialB : MonoBehaviour
{
	private GlobalWork gWork;
	[SerializeField] private UIMoviePlayer _uiMoviePlayer;
	[SerializeField]
	string movieName = string.Empty;
	[SerializeField]
	GameObject rectImage;
	[SerializeField]
	RawImage movieImage;

	IEnumerator Start()
	{

		gWork = SingletonMonoBehaviour<GlobalWork>.Instance;

		// An empty name is only logged. The sequence carries on and still passes the name to
		// PlayMove.
		if (string.IsNullOrEmpty(movieName) == true)
		{
			Debug.LogError("movie name empty!!!");
		}

		SoundController soundController = SingletonMonoBehaviour<SoundController>.Instance;
		soundController.Stop(SoundController.eChannel.BGM, 0.0f, false);
		// The raw image stays hidden until Init has finished and playback has been started.
		movieImage.enabled = false;
		yield return StartCoroutine(_uiMoviePlayer.Init());
		// ムービー再生
		_uiMoviePlayer.gameObject.SetActive(true);
		_uiMoviePlayer.PlayMove(movieName, SingletonMonoBehaviour<GlobalWork>.Instance.bgmVolume);
		movieImage.enabled = true;
		// This loop plays a sound and stops as soon as IsEnd is true. The loop after it covers the
		// case where playback stopped before IsEnd turned true.
		while (_uiMoviePlayer.PlayingMovie())
		{
			if (_uiMoviePlayer.IsEnd())
			{
				SoundController soundCtrl = SingletonMonoBehaviour<SoundController>.Instance;
				soundCtrl.Play(SoundController.eChannel.SE, SoundData.eClipGroup.CommonBank,1,false,1.0f,0.0f,1.0f,0);
				break;
			}
			yield return null;
		}
		while (_uiMoviePlayer.IsEnd() == false)
		{
			yield return null;
		}

		gWork.siTutorial.GoTutorialB = true;
		yield return SceneManager.LoadSceneAsync("Select", LoadSceneMode.Additive);

		Scene next = SceneManager.GetSceneByName("Select");
		yield return null;

		gWork.playMission = DefineEnum.GAMEINFO_MIS.MAS1;

		gWork.LoadMissionData();

		// An active object named "Select" that carries a SelectManager must exist at this point.
		SelectManager selectMng = GameObject.Find("Select").GetComponent<SelectManager>();
		selectMng.gTj_InitLecture();
		SceneManager.SetActiveScene(next);
		GameObject debugMenu = GameObject.Find("DebugMenuCamera");
		// The debug menu camera is optional. It is only hidden when it exists.
		if (debugMenu != null)
		{
			debugMenu.SetActive(false);
		}
		SceneManager.UnloadSceneAsync("GoTutorialB");

		yield return null;
	}
}
