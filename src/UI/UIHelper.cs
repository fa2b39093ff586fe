/*
 * Builds new UI text by copying style and position from existing game text captured when game
 * events fire. The constructor subscribes to three events, one each for the overworld, the in-game
 * HUD and the pause menu, and each handler stores the prototype text or canvas for its screen. The
 * Create methods copy from those prototypes, so each one works only after its event has fired. Two
 * rectangles, one between two overworld labels and one between two HUD elements, turn x/y ratios
 * into screen positions.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PMod.UI
{
	/*
	 * Adds several configurable UI methods
	 * such as clone text.
	 */
	public class UIHelper : SingletonMonoBehaviour<UIHelper>
	{
		private GlobalWork gWork = SingletonMonoBehaviour<GlobalWork>.Instance;
		private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;

		private StartsMover startsMover = null;
		private Text overworldTextPrototype;
		public Transform overworldCanvas = null;

		private Text hudTextPrototype;
		public Transform hudCanvas = null;

		private Text pauseMenuTextPrototype;

		public UIHelper()
		{
			// The type name serves as the subscriber ID for all three event subscriptions.
			string subId = GetType().ToString();

			eventBus.On(STARTS_MOVER_EVENT.OVERWORLD_START, subId, 100, OnOverworldStart);
			eventBus.On(VOID_EVENT.GAME_HUD_START, subId, 100, OnGameHUDStart);
			eventBus.On(PAUSE_MENU_EVENT.GAME_PAUSED, subId, 100, OnGamePaused);
		}

		private void OnOverworldStart(StartsMover startsMover)
		{
			this.startsMover = startsMover;
			// The overworld title text is both the style prototype and, through its parent, the
			// default canvas for new overworld text.
			overworldTextPrototype = startsMover._uiCommon._text_title;
			overworldCanvas = overworldTextPrototype.transform.parent;
		}

		private void OnGameHUDStart()
		{
			hudCanvas = gWork.manHUD.objUICanvas.transform;
			hudTextPrototype = gWork.manHUD.mCollectedPropName;
		}

		private void OnGamePaused(PauseMenu pauseMenu)
		{
			pauseMenuTextPrototype = pauseMenu.canvas.Find("Canvas/Guide/Text_PrinceStar").gameObject.GetComponent<Text>();
		}

		public Font GetOverworldTextFont()
		{
			return overworldTextPrototype.font;
		}

		public Text CreateOverworldText(Transform parent)
		{
			GameObject textObject = new GameObject();
			textObject.transform.parent = parent;
			Text text = textObject.AddComponent<Text>();
			// CopyTextProps sets the world position after parenting, so the new text lands exactly
			// on the prototype.
			CopyTextProps(overworldTextPrototype, text);
			return text;
		}

		public Text CreateOverworldText()
		{
			return CreateOverworldText(overworldCanvas);
		}

		/*
		 * 'go_earchUI' is a typo for 'go_searchUI'.
		 */
		public UIRect GetOverworldBoundaryRect()
		{
			// Both lookups use child paths in the overworld canvas. If a name does not match, Find
			// returns null, and reading its transform throws.
			Vector3 upperLeft = overworldCanvas.Find("go_earchUI/Text_L1<<").transform.position;
			Vector3 lowerRight = overworldCanvas.Find("Text_title").transform.position;
			return new UIRect(upperLeft, lowerRight);
		}

		public Vector3 GetOverworldPosition(float x, float y)
		{
			return GetOverworldBoundaryRect().GetRatioPosition(x, y);
		}

		public Text CloneText(Text source)
		{
			GameObject textObject = new GameObject();
			textObject.transform.parent = source.gameObject.transform.parent;
			var text = textObject.AddComponent<Text>();
			CopyTextProps(source, text);
			return text;
		}

		public void CopyTextProps(Text source, Text target)
		{
			target.gameObject.SetActive(true);
			target.transform.position = CloneVec3(source.transform.position);
			target.transform.localScale = CloneVec3(source.transform.localScale);

			target.horizontalOverflow = source.horizontalOverflow;
			target.alignment = source.alignment;
			target.font = source.font;
			target.fontSize = source.fontSize;
			target.fontStyle = source.fontStyle;
			target.lineSpacing = source.lineSpacing;
		}

		public Vector3 CloneVec3(Vector3 v)
		{
			return new Vector3(v.x, v.y, v.z);
		}

		public void SetTextPosition(Text text, float x, float y)
		{
			Transform t = text.transform;
			t.position = new Vector3(x, y, t.position.z);
		}

		public Text CreateHUDText(Transform parent)
		{
			GameObject textObject = new GameObject();
			// After copying the prototype, this resets the scale to 1, lets text overflow both
			// ways, sets it to black and adds a black shadow offset by (2, -4).
			textObject.transform.parent = parent;
			var text = textObject.AddComponent<Text>();
			CopyTextProps(hudTextPrototype, text);
			text.transform.localScale = new Vector3(1f, 1f, 1f);
			text.horizontalOverflow = HorizontalWrapMode.Overflow;
			text.verticalOverflow = VerticalWrapMode.Overflow;
			text.color = Color.black;
			var shadow = textObject.AddComponent<Shadow>();
			shadow.effectColor = new Color(0f, 0f, 0f, 1f);
			shadow.effectDistance = new Vector2(2f, -4f);
			return text;
		}

		public Text CreateHUDText()
		{
			return CreateHUDText(hudCanvas);
		}

		public UIRect GetHUDBoundaryRect()
		{
			Vector3 upperLeft = gWork.manHUD.mCollectedPropName.transform.position;
			Vector3 lowerRight = gWork.textTimeTarget[0].transform.position;   // 'Target'
			return new UIRect(upperLeft, lowerRight);
		}

		public Vector3 GetHUDPosition(float x, float y)
		{
			return GetHUDBoundaryRect().GetRatioPosition(x, y);
		}

		public Text CreatePauseMenuText()
		{
			GameObject textObject = new GameObject();
			// SetParent with false keeps local values, but CopyTextProps then overwrites the world
			// position and scale from the prototype anyway.
			textObject.transform.SetParent(pauseMenuTextPrototype.transform.parent, false);
			Text text = textObject.AddComponent<Text>();
			CopyTextProps(pauseMenuTextPrototype, text);
			return text;
		}
	}
}
