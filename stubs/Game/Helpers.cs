// Stand-in for the game's small static helpers and flags (Define, GameBreak, GameDebug and its FPS label, StringHelper, MatrixHelper).
using System;
using UnityEngine;

public class Define {
    public const int PLAYER_1 = 0;
}

public class GameBreak {
    public static bool isStarDust;
}

public class GameDebug : SingletonMonoBehaviour<GameDebug> {
    public static bool canDisplayFPS;

    private void OnGUI() {
        if (canDisplayFPS) GUI.Label(new Rect(10, 10, 120, 30), $"FPS {1f / Time.deltaTime:0}", GUIStyle.none);
    }
}

public static class StringHelper {
    public struct SizeUnit {
        public int m;
        public int cm;
        public int mm;
    }

    public static SizeUnit GetDiplayKatariSizeUnit(int mm) {
        return new SizeUnit { m = mm / 1000, cm = mm / 10 % 100, mm = mm % 10 };
    }

    // For example 1234 mm gives "1m23cm4mm", 50 gives "5cm" and 0 gives "0mm".
    public static string ConvertSizeToStringNoSize(SizeUnit size) {
        string str = "";
        if (size.m > 0) str += size.m + "m";
        if (size.cm > 0) str += size.cm + "cm";
        if (size.mm > 0 || str.Length == 0) str += size.mm + "mm";
        return str;
    }
}

// The simulation's matrices are row-major: rows 0-2 are the right, up and forward axes, row 3 the
// translation (m30, m31, m32).
public static class MatrixHelper {
    public static Quaternion ExtractRotationFromMatrix(Matrix4x4 m) {
        Vector3 right = Axis(m.m00, m.m01, m.m02);
        Vector3 up = Axis(m.m10, m.m11, m.m12);
        Vector3 fwd = Axis(m.m20, m.m21, m.m22);
        // Column-vector rotation r[i][j] = axis j component i.
        float r00 = right.x, r10 = right.y, r20 = right.z;
        float r01 = up.x, r11 = up.y, r21 = up.z;
        float r02 = fwd.x, r12 = fwd.y, r22 = fwd.z;
        float trace = r00 + r11 + r22;
        float x, y, z, w;
        if (trace > 0f) {
            float s = MathF.Sqrt(trace + 1f) * 2f;
            w = 0.25f * s; x = (r21 - r12) / s; y = (r02 - r20) / s; z = (r10 - r01) / s;
        } else if (r00 > r11 && r00 > r22) {
            float s = MathF.Sqrt(1f + r00 - r11 - r22) * 2f;
            w = (r21 - r12) / s; x = 0.25f * s; y = (r01 + r10) / s; z = (r02 + r20) / s;
        } else if (r11 > r22) {
            float s = MathF.Sqrt(1f + r11 - r00 - r22) * 2f;
            w = (r02 - r20) / s; x = (r01 + r10) / s; y = 0.25f * s; z = (r12 + r21) / s;
        } else {
            float s = MathF.Sqrt(1f + r22 - r00 - r11) * 2f;
            w = (r10 - r01) / s; x = (r02 + r20) / s; y = (r12 + r21) / s; z = 0.25f * s;
        }
        return new Quaternion(x, y, z, w);
    }

    public static Vector3 ExtractTranslationFromMatrix(Matrix4x4 m) {
        return new Vector3(m.m30, m.m31, m.m32);
    }

    public static void SetTransformFromMatrix(ref Transform transform, ref Matrix4x4 m) {
        transform.rotation = ExtractRotationFromMatrix(m);
        transform.position = ExtractTranslationFromMatrix(m);
    }

    // A row normalised, so scaled matrices give a pure rotation.
    private static Vector3 Axis(float x, float y, float z) {
        float len = MathF.Sqrt(x * x + y * y + z * z);
        return len > 0f ? new Vector3(x / len, y / len, z / len) : new Vector3(x, y, z);
    }
}
