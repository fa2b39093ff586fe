using System;
using UnityEngine;
using PMod.UI;
using PMod.Save;
using PMod.Console.Commands;
using PMod.Gameplay;

namespace PMod.Console
{
  /// <summary>
  /// Drawn IMGUI console that runs typed commands and bound hotkey macros. It closes itself when
  /// gameplay disallows it or focus leaves its controls.
  /// </summary>
  public class PModConsole : SingletonMonoBehaviour<PModConsole>
  {
    // Key to open/close the console
    public const KeyCode TOGGLE_CONSOLE_KEY = KeyCode.BackQuote;

    // Keys to increase/decrease the font size
    public const KeyCode INCREASE_FONT_SIZE_KEY = KeyCode.Equals;
    public const KeyCode DECREASE_FONT_SIZE_KEY = KeyCode.Minus;

    // Key to submit console input
    private const KeyCode SUBMIT_COMMAND_KEY = KeyCode.Return;

    private const string BACKGROUND_CONTROL_NAME = "background";
    private const string PROMPT_CONTROL_NAME = "prompt";
    private const string OUTPUT_CONTROL_NAME = "output";

    // Speed to scroll with the mouse wheel
    private const int V_SCROLL_SPEED = 8;
    // Width of the scroll bar
    private const int V_SCROLLBAR_WIDTH = 20;
    // Amount to change font size by
    private const int FONT_SIZE_DELTA = 3;
    // Level the console is drawn at
    private const int TOP_LAYER_DEPTH = -1;

    // Console text output
    private ConsoleOutput output;
    // Console command runner
    private CommandRunner runner = new CommandRunner(null);
    // Command entry history
    private CommandHistory commandHistory = new CommandHistory();

    // Render positions and sizes
    private Rect backgroundRect;
    private Rect promptRect;
    private Rect outputViewRect;
    private Rect outputDisplayRect;
    private Vector2 consolePos = new Vector2(50, 50);
    private Color backgroundColor = new Color(0.8f, 0.8f, 0.8f, 1);
    private Color terminalColor = new Color(0.5f, 0.5f, 0.5f, 1);
    private Color outputColor = new Color(0.3f, 0.3f, 0.3f, 1);
    private int consoleWidthPx = 600;
    private int consoleHeightPx = 500;
    private int promptHeightPx = 30;
    private int promptPaddingPx = 5;
    private int outputViewHeight = 2000;
    private bool justActive = false;

    // Cached texture values
    private Texture2D backgroundTexture;
    private Texture2D promptTexture;
    private Texture2D outputTexture;

    // Prompt box value
    private string promptStr = "";
    // Should the cursor be moved to the end of the prompt string on the next draw call?
    // Used for history scrolling.
    private bool moveCursorToEnd = false;
    // Current font size to use for GUI
    private int fontSize = 25;

    // Current scroll position of the GUI
    private Vector2 scrollPos = new Vector2();

    // Cached game state reference
    private static PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
    // Cached save file reference
    private static ConsoleSave consoleSave = SingletonMonoBehaviour<ConsoleSave>.Instance;

    /// <summary>
    /// Sets up output, layout rects and textures, and loads the saved font size. The console starts
    /// inactive, so it shows only once ToggleActive is called.
    /// </summary>
    public PModConsole()
    {
      this.output = new ConsoleOutput(this);
      UpdatePositionRects();

      fontSize = consoleSave.GetFontSize();

      // Starting inactive means OnGUI stays silent until the toggle hotkey opens the console.
      gameObject.SetActive(false);
    }

    /// <summary>
    /// Derives every rect from consolePos and the size fields and rebuilds the textures. With the
    /// defaults the prompt is 590x30 at (55, 515), and the output display is 590x450 at (55, 55).
    /// </summary>
    private void UpdatePositionRects()
    {
      backgroundRect = new Rect(consolePos.x, consolePos.y, consoleWidthPx, consoleHeightPx);
      promptRect = new Rect(
        consolePos.x + promptPaddingPx,
        consolePos.y + consoleHeightPx - (promptPaddingPx + promptHeightPx),
        consoleWidthPx - promptPaddingPx * 2,
        promptHeightPx
      );
      outputDisplayRect = new Rect(
        consolePos.x + promptPaddingPx,
        consolePos.y + promptPaddingPx,
        consoleWidthPx - promptPaddingPx * 2,
        consoleHeightPx - promptHeightPx - promptPaddingPx * 3
      );
      // The view is as wide as the display minus the scrollbar and has the fixed height
      // outputViewHeight. AlignScrollToLastOutput trims text so it stays under that height.
      outputViewRect = new Rect(
        outputDisplayRect.x,
        outputDisplayRect.y,
        outputDisplayRect.width - V_SCROLLBAR_WIDTH,
        outputViewHeight
      );

      CreateRectTextures();
    }

    /// <summary>
    /// Texture sizes follow the rects, so this must run after they are computed, as
    /// UpdatePositionRects does.
    /// </summary>
    private void CreateRectTextures()
    {
      backgroundTexture = UnityGUI.CreateSolidTexture(
        backgroundColor,
        consoleWidthPx,
        consoleHeightPx,
        Color.black
      );
      promptTexture = UnityGUI.CreateSolidTexture(
        terminalColor,
        (int)promptRect.width,
        (int)promptRect.height
      );
      outputTexture = UnityGUI.CreateSolidTexture(
        outputColor,
        (int)outputViewRect.width,
        (int)outputViewRect.height,
        Color.black
      );
    }

    public void OnGUI()
    {
      // Checked on every GUI event, so the console closes as soon as gameplay stops allowing it,
      // even while it is open, and that event is not handled.
      bool cannotUseConsole = !gameplay.CanUseConsole();
      if (cannotUseConsole)
      {
        ForceClose();
        return;
      }

      GUI.depth = TOP_LAYER_DEPTH; // Draw above the actual game level

      Event e = Event.current;
      if (e.type == EventType.ScrollWheel)
      {
        // Add this instead of assigning so reversed scroll wheel works
        scrollPos.y += e.delta.y * V_SCROLL_SPEED;
      }
      if (e.type == EventType.KeyDown)
      {
        switch (e.keyCode)
        {
          // Returns at once, so the closing keypress never reaches the prompt, the history or the
          // macros.
          case TOGGLE_CONSOLE_KEY:
            {
              gameObject.SetActive(false);
              return;
            }
          case SUBMIT_COMMAND_KEY:
            {
              ExecutePromptCommand();
              AlignScrollToLastOutput();
              break;
            }
          case INCREASE_FONT_SIZE_KEY:
            {
              // Ctrl is required so that plain '=' and '-' can still be typed into the prompt. The
              // saved value is taken back, so the save decides the limits.
              if (e.control)
              {
                fontSize = consoleSave.ChangeFontSize(FONT_SIZE_DELTA);
              }
              break;
            }
          case DECREASE_FONT_SIZE_KEY:
            {
              if (e.control)
              {
                fontSize = consoleSave.ChangeFontSize(-FONT_SIZE_DELTA);
              }
              break;
            }
        }

        // We handle up/down arrow history scrolling here
        bool isUpOrDown = (e.keyCode == KeyCode.UpArrow || e.keyCode == KeyCode.DownArrow);
        // The text typed before history browsing is kept as a temporary bottom entry, so scrolling
        // back down brings it back.
        if (isUpOrDown)
        {
          // Beginning a new scroll? Let's save what the user had typed in
          bool isInitialScroll = !commandHistory.IsCursorInitialized();
          if (isInitialScroll)
          {
            commandHistory.InitCursor(null);
            commandHistory.SetTempBottomEntry(promptStr);
          }

          // Up moves to older entries (+1) and down to newer ones (-1).
          int dir = e.keyCode == KeyCode.UpArrow ? 1 : -1;
          promptStr = commandHistory.MoveCursor(dir);
          moveCursorToEnd = true;
        }
        else
        {
          // Any other key ends history browsing, so the next up arrow starts from the newest entry
          // again.
          commandHistory.EndCursor();
        }

        // A bound macro runs, and the return skips drawing for this event. An unbound hotkey falls
        // through and can still be typed.
        foreach (KeyCode key in MacroCommand.VALID_HOTKEYS)
        {
          bool isValidHotkeyActive = e.keyCode == key;
          if (isValidHotkeyActive)
          {
            string macro = consoleSave.GetActiveMacro(key);
            bool hotkeyIsBound = macro != null;
            if (hotkeyIsBound)
            {
              ExecuteString(macro);
              return;
            }
          }
        }
      }

      GUI.Box(backgroundRect, "", GetBackgroundStyle());

      GUI.SetNextControlName(PROMPT_CONTROL_NAME);
      promptStr = GUI.TextField(promptRect, promptStr, GetPromptStyle());

      // Move the cursor of the prompt to the end of its string
      if (moveCursorToEnd)
      {
        // The TextEditor for the focused control is the prompt's own, because the prompt is the
        // only focusable control kept focused. Moving the cursor to its end after a history recall
        // leaves typing at the end of the line.
        TextEditor editor = (TextEditor)GUIUtility.GetStateObject(
          typeof(TextEditor),
          GUIUtility.keyboardControl
        );
        editor.MoveTextEnd();
        moveCursorToEnd = false;
      }

      scrollPos = GUI.BeginScrollView(
        outputDisplayRect,
        scrollPos,
        outputViewRect,
        GUIStyle.none,
        new GUIStyle(GUI.skin.verticalScrollbar)
      );

      GUI.SetNextControlName(OUTPUT_CONTROL_NAME);
      GUI.TextArea(outputViewRect, output.GetString(), GetOutputStyle());

      // Focus is given only after the prompt control exists during this event. Doing it earlier
      // would focus a name not yet registered.
      if (justActive)
      {
        GUI.FocusControl(PROMPT_CONTROL_NAME);
        AlignScrollToLastOutput();
        justActive = false;
      }

      // Do not lose focus unless we are trying to leave the console
      string focusedControl = GUI.GetNameOfFocusedControl();
      // When focus moves to any other control, for example by clicking outside, the console hides
      // itself.
      bool onlyConsoleControls = focusedControl == PROMPT_CONTROL_NAME
        || focusedControl == OUTPUT_CONTROL_NAME;
      if (!onlyConsoleControls)
      {
        gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Empty input is ignored and not added to history. The prompt is cleared only after the
    /// command has run.
    /// </summary>
    private void ExecutePromptCommand()
    {
      bool isEmpty = promptStr == "";
      if (isEmpty)
      {
        return;
      }

      commandHistory.PushCommand(promptStr);
      ExecuteString(promptStr);
      promptStr = "";
    }

    /// <summary>
    /// Executes commands.
    /// </summary>
    public void ExecuteString(string str)
    {
      // ForceDq is called before any command runs. Macros take this same path.
      gameplay.ForceDq();

      runner.ExecuteString(str, output);
    }

    /// <summary>
    /// We want the 'top' of the output to be aligned with the top of the display window.
    /// Given we trigger this when we type in a new command, we can assume we always want to align
    /// to the bottom of the text, so just calculate how far from the bottom to align.
    /// 
    /// We also delete leading lines to get the output size back under the text display height.
    /// This is preferable to just allowing the scroll to show the blank space as it is more
    /// intuitive, and also allows the relative scroll wheel speed to remain the same.
    /// </summary>
    private void AlignScrollToLastOutput()
    {
      // Drops one leading line per pass until the wrapped height fits below outputViewHeight.
      // Trailing newlines are left out of the measure, so blank lines at the end do not push the
      // text past the limit.
      float outputHeight;
      while (true)
      {
        string trimmed = output.GetString().TrimEnd('\n');
        outputHeight = GetOutputStyle().CalcHeight(
          new GUIContent(trimmed),
          outputViewRect.width
        );

        // We shouldn't see the scroll bar, so we're fine.
        bool outputSmallEnough = outputHeight < outputViewHeight;
        if (outputSmallEnough)
        {
          break;
        }

        output.TrimLeadingLines(1);
      }

      // Scrolls so the last line sits at the bottom of the display. Output shorter than the
      // display clamps to 0.
      float scrollToHeight = Math.Max(outputHeight - outputDisplayRect.height, 0);
      scrollPos.y = scrollToHeight;
    }

    /// <summary>
    /// Styles are built anew on each call, so fontSize changes show up on the next draw.
    /// </summary>
    private GUIStyle GetBackgroundStyle()
    {
      GUIStyle style = new GUIStyle(GUI.skin.box);
      style.normal.background = backgroundTexture;
      return style;
    }

    private GUIStyle GetPromptStyle()
    {
      GUIStyle style = new GUIStyle(GUI.skin.box);
      style.fontSize = fontSize;
      style.normal.background = promptTexture;
      style.alignment = TextAnchor.MiddleLeft;
      return style;
    }

    private GUIStyle GetOutputStyle()
    {
      GUIStyle style = new GUIStyle(GUI.skin.box);
      style.fontSize = fontSize;
      style.normal.background = outputTexture;
      style.alignment = TextAnchor.UpperLeft;
      style.wordWrap = true;
      return style;
    }

    public void ToggleActive()
    {
      bool cannotUseConsole = !gameplay.CanUseConsole();
      if (cannotUseConsole)
      {
        return;
      }

      // The console flips only while gameplay allows it. Opening sets justActive, so the next draw
      // focuses the prompt and scrolls to the latest output.
      gameObject.SetActive(!gameObject.activeSelf);

      bool wasOpened = gameObject.activeSelf;
      if (wasOpened)
      {
        justActive = true;
        gameplay.ForceDq();
      }
    }

    public void ForceClose()
    {
      gameObject.SetActive(false);
    }

    public bool IsActive()
    {
      return gameObject.activeSelf;
    }
  }
}
