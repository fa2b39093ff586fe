// Stand-in for the game's input classes (MyGame.InputController, MyGame.InputStatus, InputPadBase): pads hold keys a host sets.
using System.Collections.Generic;

namespace MyGame {
    public class InputStatus {
        public enum IconType { Keybord }

        public enum KeyMap { Back, L2, R2, X, Y }
    }

    public class InputController : SingletonMonoBehaviour<InputController> {
        private readonly InputPadBase[] pads = { new InputPadBase(), new InputPadBase(), new InputPadBase(), new InputPadBase() };

        public InputPadBase Pad(int no) {
            return pads[no];
        }
    }
}

public class InputPadBase {
    private readonly HashSet<MyGame.InputStatus.KeyMap> held = new HashSet<MyGame.InputStatus.KeyMap>();

    public MyGame.InputStatus.IconType IconType { get; set; } = MyGame.InputStatus.IconType.Keybord;
    public int MotorStrengthL { get; set; }
    public int MotorStrengthS { get; set; }
    public float vibrationTime;

    public bool IsDown(MyGame.InputStatus.KeyMap key) {
        return held.Contains(key);
    }

    // Host side: a key stays down until set up again.
    public void SetDown(MyGame.InputStatus.KeyMap key, bool down) {
        if (down) {
            held.Add(key);
        } else {
            held.Remove(key);
        }
    }

    public void Vibration(float time) {
        vibrationTime = time;
    }
}
