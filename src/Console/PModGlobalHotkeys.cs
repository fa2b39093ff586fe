using UnityEngine;
using PMod.Console.Commands;
using PMod.Gameplay;
using PMod.Save;
using KeyMap = MyGame.InputStatus.KeyMap;

namespace PMod.Console
{
  /// <summary>
  /// Watches the hotkeys while the console is closed: the toggle key opens it, and a bound macro
  /// runs when its key goes down. Controller button macros only apply to Endless mode. While the
  /// console is open, its own OnGUI handles the same keys.
  /// </summary>
  public class PModGlobalHotkeys : SingletonMonoBehaviour<PModGlobalHotkeys>
  {
    private static readonly KeyMap[] MACRO_BUTTONS = { KeyMap.L2, KeyMap.R2, KeyMap.Back };

    private PModConsole console = SingletonMonoBehaviour<PModConsole>.Instance;
    private ConsoleSave consoleSave = SingletonMonoBehaviour<ConsoleSave>.Instance;
    private PModGameplay gameplay = SingletonMonoBehaviour<PModGameplay>.Instance;
    private MyGame.InputController inputController = SingletonMonoBehaviour<MyGame.InputController>.Instance;

    // Whether the console was open when this frame began: the key press that closes it in its
    // OnGUI must not open it again here.
    private bool wasConsoleActive = false;

    public void Update()
    {
      wasConsoleActive = console.IsActive();
      foreach (KeyMap button in MACRO_BUTTONS)
      {
        bool isPressed = inputController.Pad(0).IsDown(button);
        if (isPressed && !console.IsActive() && gameplay.IsEndlessCategoryActive())
        {
          RunMacro(button.GetKeyCode().Value);
        }
      }
    }

    // Keys are read from the GUI event, which is then used, so the console that opens on this
    // key press does not also take it as its closing key.
    public void OnGUI()
    {
      Event e = Event.current;
      if (e.type != EventType.KeyDown || wasConsoleActive || console.IsActive())
      {
        return;
      }

      if (e.keyCode == PModConsole.TOGGLE_CONSOLE_KEY)
      {
        console.ToggleActive();
        e.Use();
      }
      else if (RunMacro(e.keyCode))
      {
        e.Use();
      }
    }

    private bool RunMacro(KeyCode key)
    {
      string macro = System.Array.IndexOf(MacroCommand.VALID_HOTKEYS, key) >= 0 ? consoleSave.GetActiveMacro(key) : null;
      if (macro != null)
      {
        console.ExecuteString(macro);
      }
      return macro != null;
    }
  }
}
