using System;
using UnityEngine;

namespace PMod.UI {
    /// <summary>
    /// Textures and styles for IMGUI boxes.
    /// </summary>
    public static class UnityGUI {
        /// <summary>
        /// A width x height texture of one colour, with a one-pixel frame of the border colour when
        /// one is given. Sizes below 1 are raised to 1.
        /// </summary>
        public static Texture2D CreateSolidTexture(Color color, int width, int height, Color? border = null) {
            width = Math.Max(width, 1);
            height = Math.Max(height, 1);

            Color[] pixels = new Color[width * height];
            for (int y = 0; y < height; y++) {
                for (int x = 0; x < width; x++) {
                    bool isEdge = x == 0 || y == 0 || x == width - 1 || y == height - 1;
                    pixels[y * width + x] = border.HasValue && isEdge ? border.Value : color;
                }
            }

            Texture2D texture = new Texture2D(width, height);
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// A box style whose background is the given texture.
        /// </summary>
        public static GUIStyle GetBoxStyle(Texture2D background) {
            GUIStyle style = new GUIStyle(GUI.skin.box);
            style.normal.background = background;
            return style;
        }
    }
}
