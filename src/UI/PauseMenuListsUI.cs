using System.Collections.Generic;
using System.Linq;
using PMod.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace PMod.UI
{
	/// <summary>
	/// The active category's pause-menu lists, side by side while the game is paused: each a title
	/// over a window of its rows, in texts made from the pause menu's own.
	/// </summary>
	public class PauseMenuListsUI : SingletonMonoBehaviour<PauseMenuListsUI>
	{
		private const int MAX_ROWS = 20;

		private EventBus eventBus = SingletonMonoBehaviour<EventBus>.Instance;
		private UIHelper ui = SingletonMonoBehaviour<UIHelper>.Instance;
		private PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;

		// The texts belong to the pause menu they were made in, and go with it.
		private PauseMenu builtFor;
		private List<(Text title, MultiTextTable table)> lists = new List<(Text, MultiTextTable)>();

		public PauseMenuListsUI()
		{
			string subId = GetType().ToString();
			// Below UIHelper's priority, so the pause menu's text is found first.
			eventBus.On(PAUSE_MENU_EVENT.GAME_PAUSED, subId, 0, OnGamePaused);
			eventBus.On(VOID_EVENT.GAME_UNPAUSED, subId, 0, OnGameUnpaused);
		}

		private void OnGamePaused(PauseMenu pauseMenu)
		{
			if (pauseMenu != builtFor)
			{
				builtFor = pauseMenu;
				lists.Clear();
			}
			var data = gameplay.ActiveCategory().GetPauseMenuListData(gameplay.ActiveMission()).ToList();
			while (lists.Count < data.Count)
			{
				lists.Add(CreateList(lists.Count));
			}
			for (int i = 0; i < lists.Count; i++)
			{
				bool isShown = i < data.Count;
				lists[i].title.text = isShown ? data[i].title : "";
				lists[i].title.enabled = isShown;
				if (isShown) lists[i].table.RenderDataList(new[] { data[i] }, null);
				else lists[i].table.SetVisibility(false);
			}
		}

		private void OnGameUnpaused()
		{
			foreach (var (title, table) in lists)
			{
				title.enabled = false;
				table.SetVisibility(false);
			}
		}

		// One column per list, a fifth of the screen wide, from the left.
		private (Text, MultiTextTable) CreateList(int column)
		{
			float x = Screen.width * (0.1f + 0.2f * column);
			Text title = ui.CreatePauseMenuText();
			title.alignment = TextAnchor.MiddleCenter;
			title.fontSize = 30;
			ui.SetTextPosition(title, x, Screen.height * 0.85f);
			Text entryText = ui.CreatePauseMenuText();
			entryText.fontSize = 22;
			var table = new MultiTextTable(new Vector3(x, Screen.height * 0.8f, 0f), entryText, MAX_ROWS, 1, Screen.height * 0.035f);
			return (title, table);
		}
	}
}
