// Stand-in for the game's input classes (MyGame.InputController, MyGame.InputStatus, InputPadBase): pads hold keys a host sets; the first pad's icons follow the last input used.
using System.Collections.Generic;
using System.Linq;

namespace MyGame {
    public class InputStatus {
        public enum IconType { Keybord, Pad }

        // B is the stand-in's boost button (the simulation input's b bytes).
        public enum KeyMap { Back, L2, R2, X, Y, B }
    }

    public class InputController : SingletonMonoBehaviour<InputController> {
        private readonly InputPadBase[] pads = { new InputPadBase(), new InputPadBase(), new InputPadBase(), new InputPadBase() };

        public InputPadBase Pad(int no) {
            return pads[no];
        }

        // The first pad's icons follow the last input used: a keyboard key, or its buttons and sticks.
        private void Update() {
            InputPadBase pad = pads[0];
            if (UnityEngine.Input.anyKeyDown) {
                pad.IconType = InputStatus.IconType.Keybord;
            } else if (System.Enum.GetValues<InputStatus.KeyMap>().Any(pad.IsDown) || pad.leftStick.magnitude > 0f || pad.rightStick.magnitude > 0f) {
                pad.IconType = InputStatus.IconType.Pad;
            }
        }
    }
}

public class InputPadBase {
    private readonly HashSet<MyGame.InputStatus.KeyMap> held = new HashSet<MyGame.InputStatus.KeyMap>();

    public MyGame.InputStatus.IconType IconType { get; set; } = MyGame.InputStatus.IconType.Keybord;
    public int MotorStrengthL { get; set; }
    public int MotorStrengthS { get; set; }
    public float vibrationTime;
    // Host side: stick positions, -1..1 each, y up.
    public UnityEngine.Vector2 leftStick;
    public UnityEngine.Vector2 rightStick;

    private readonly Dictionary<MyGame.InputStatus.KeyMap, int> pressedFrame = new Dictionary<MyGame.InputStatus.KeyMap, int>();

    // True on the frame the key goes down.
    public bool IsDown(MyGame.InputStatus.KeyMap key) {
        return held.Contains(key) && pressedFrame[key] == UnityEngine.EngineLoop.FrameCount;
    }

    public bool IsHeld(MyGame.InputStatus.KeyMap key) {
        return held.Contains(key);
    }

    // Host side: a key stays down until set up again; it counts as pressed on the next frame.
    public void SetDown(MyGame.InputStatus.KeyMap key, bool down) {
        if (down && held.Add(key)) {
            pressedFrame[key] = UnityEngine.EngineLoop.FrameCount;
        } else if (!down) {
            held.Remove(key);
        }
    }

    public void Vibration(float time) {
        vibrationTime = time;
    }
}
