/*
 * Holds scene references to HUD objects, cameras and tutorial and versus UI, so that other code
 * can reach them through gWork.manGame.hudController. Awake hides the EULA canvas. Start fetches
 * GlobalWork and, in tutorial mode, builds the tutorial UI under the UI canvas. Update keeps
 * checking until the game manager exists, registers this controller on it, then disables itself.
 */
using UnityEngine;

//! @brief HUD関連.
public class HUDController : MonoBehaviour
{
	[SerializeField]
	public GameObject objHUDFade = null;

	[SerializeField]
	public GameObject objEarth;
	[SerializeField]
	public GameObject objLine;

	[SerializeField]
	public GameObject objUICanvas;
	[SerializeField]
	public GameObject objUIKatamari;
	[SerializeField]
	public RectTransform transKatamariScale;
	[SerializeField]
	public RectTransform transUIGameTimer;

	[SerializeField]
	public GameObject objFpsLabel;

	[SerializeField]
	public GameObject objHUDTarget;

	[SerializeField]
	public GameObject objMaxSizeText;

	
	[SerializeField]
	public GameObject objHUDTarget2;

	[SerializeField]
	public GameObject objHUDTarget3;
	
	[SerializeField]
	public GameObject objSetSize;
	
	[SerializeField]
	public GameObject objKira;
	
	
	[SerializeField]
	public GameObject objKatamariMaxSizeText;


	[SerializeField]
	public GameObject objKatamariMaxSizeText2;

	[SerializeField]
	public Camera propCamera;
	[SerializeField]
	public Camera hudCamera;
	[SerializeField]
	public Camera topCamera;

	[SerializeField]
	public GameObject[] tutorialDisable;

	[SerializeField]
	public GameObject[] objVSEscape;

	
	[SerializeField]
	public GameObject[] objVSEscapeOn;
	
	[SerializeField]
	public GameObject[] objVSEscapeOff;

	[SerializeField]
	public GameObject objContinue;

	[SerializeField]
	public GameObject objVSPause;

	[SerializeField]
	public GameObject[] objMsgArrow;

	[SerializeField]
	public Animator[] animVSScale;
	
	[SerializeField]
	public GameObject objMsgArrowResult;
	
	[SerializeField]
	public GameObject objVSResult;

	[SerializeField]
	public GameObject objVSMask;

	[SerializeField]
	public GameObject objEulaCanvas;

	[SerializeField]
	public GameObject objTired;

	[SerializeField]
    public GameObject[] objVsGuide;

	/// <summary>
	/// These fields are public, so they can be set in the Inspector. In tutorial mode Start
	/// overwrites both with the new instance and its TutorialUI.
	/// </summary>
	public GameObject objUITutorial;
	public TutorialUI tutorialUI;
	private GlobalWork gWork;

	/// <summary>
	/// gWork is set in Start, which Unity runs before the first Update. Disabling the component
	/// stops later Update calls, so the registration happens only once.
	/// </summary>
	public void Update()
	{
		if (gWork.manGame != null)
		{
			gWork.manGame.hudController = this;
			this.enabled = false;
		}
	}

	private void Awake()
	{
		// When no canvas is assigned, Unity's null check makes this step a no-op.
		if (objEulaCanvas) {
			objEulaCanvas.SetActive(false);
		}
	}
	
	void Start ()
	{
		gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
		if(gWork.u8GameMode ==  DefineEnum.GI_GMODE.GI_GMODE_TUTORIAL){
			// Passing false to SetParent keeps the prefab's local layout relative to the canvas
			// instead of its world position.
			objUITutorial = GameObject.Instantiate(prefabUITutorial);
			objUITutorial.transform.SetParent(objUICanvas.transform,false);
			tutorialUI = objUITutorial.GetComponent<TutorialUI>();

		}

	}

	[SerializeField]
	public GameObject prefabUITutorial;
}
