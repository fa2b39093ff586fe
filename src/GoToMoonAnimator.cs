/*
 * Each time this object is enabled, it flies _tran_parent in two legs of about one second each:
 * first from where it stands back to _tran_returnTarget, then on to _tran_moon. About 0.2 s into
 * the second leg it fades the screen to black and then loads the "UI_Moon" scene. The coroutine
 * reads _rotZ before its first yield, so SetRot has to be called before the object is enabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GoToMoonAnimator : MonoBehaviour
{
	[SerializeField] private Transform _tran_parent;
	[SerializeField] private Transform _tran_returnTarget;
	[SerializeField] private Transform _tran_moon;
	[SerializeField] private Fade2D _image_fade2D;

	[SerializeField] private Animator _animator_ouji;

	/// <summary>
	/// Z angle in degrees. The first leg faces this angle turned by 180 degrees.
	/// </summary>
	private float _rotZ;

	private void Start()
	{
		
	}

	private void Update()
	{
		
	}

	private void OnEnable()
	{
		// Every re-enable starts a new run of the whole flight, including the sound.
		StartCoroutine(GoToMoon());
	}

	public void SetRot(float rotZ)
	{
		_rotZ = rotZ;
	}

	private IEnumerator GoToMoon()
	{
		SoundController soundController = SingletonMonoBehaviour<SoundController>.Instance;
		soundController.Play(SoundController.eChannel.SE,SoundData.eClipGroup.SELECT,10,false,1.0f,0.0f,1.0f,0);
		_animator_ouji.Play("peter_pan");
		// A speed of zero holds the "peter_pan" pose still for the whole flight.
		_animator_ouji.speed = 0.0f;
		Vector3 startPos = _tran_parent.position;
		_tran_parent.rotation = Quaternion.Euler(18.3f,0.0f,_rotZ + 180.0f);
		float timer = 0f;
		while (timer < 1f)
		{
			// The timer grows by deltaTime, so a leg takes about one second at any frame rate.
			// Vector3.Lerp clamps t to 1, so if the last frame overshoots, the transform still
			// lands exactly on the target.
			timer += (1f * Time.deltaTime);
			_tran_parent.position = Vector3.Lerp(startPos, _tran_returnTarget.position, timer);
			yield return null;
		}
		_tran_parent.rotation = Quaternion.Euler(18.3f,180.0f,0.0f);
		
		var loadStarted = false;
		// The second leg starts from where the first leg ended, not from the original position.
		startPos = _tran_parent.position;
		timer = 0f;
		while (timer < 1f)
		{
			timer += (1f * Time.deltaTime);
			// The loadStarted flag makes LoadMoonScene start only once, about 0.2 s into the second
			// leg, so the fade overlaps the flight.
			if (timer > 0.2f && !loadStarted)
			{
				loadStarted = true;
				StartCoroutine(LoadMoonScene());
			}
			// The moon's position is read again every frame, so the flight follows it if it moves.
			_tran_parent.position = Vector3.Lerp(startPos, _tran_moon.position, timer);
			yield return null;
		}
		
	}

	private IEnumerator LoadMoonScene()
	{
		_image_fade2D.startColor = new Color(Color.black.r,Color.black.g,Color.black.b,0.0f);
		_image_fade2D.endColor = new Color(Color.black.r,Color.black.g,Color.black.b,1.0f);
		_image_fade2D.speed = 2.5f;
		_image_fade2D.Reset();
		_image_fade2D.gameObject.SetActive(true);
		// This wait starts at about 0.2 s into the second leg, so the scene load comes about 0.7 s
		// after the flight ends.
		yield return new WaitForSeconds(1.5f);
		SceneManager.LoadScene("UI_Moon");
	}

}
