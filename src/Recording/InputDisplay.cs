/*
 * Draws a small red circle outline on screen with immediate-mode GL lines; DrawInput sets up the
 * matrix and the LINES batch.
 */
using UnityEngine;

namespace PMod.Recording
{
    class InputDisplay : SingletonMonoBehaviour<InputDisplay>
    {

        /// <summary>
        /// Must be called between GL.Begin(GL.LINES) and GL.End; ten 36° segments emit 20 vertices
        /// at z = 0.
        /// </summary>
        public static void DrawCircleLines(float cx, float cy, float r)
        {
            int segments = 10;
            var theta = 0.0f;
            var dTheta = 2 * Mathf.PI / segments;

            // Each step is one line from the point at theta to the next one.
            for (int i = 0; i < segments; i++)
            {
                GL.Vertex3(cx + r * Mathf.Cos(theta), cy + r * Mathf.Sin(theta), 0);
                theta += dTheta;
                GL.Vertex3(cx + r * Mathf.Cos(theta), cy + r * Mathf.Sin(theta), 0);
            }
        }

        public static void DrawInput(TickInput? input, Vector2 drawPos)
        {
            GL.PushMatrix();
            // LoadOrtho maps 0 to 1 across the viewport, so drawPos is in viewport fractions and
            // the radius is 1% of it.
            GL.LoadOrtho();
            {
                GL.Begin(GL.LINES);
                {
                    GL.Color(Color.red);
                    DrawCircleLines(drawPos.x, drawPos.y, 0.01f);
                }
                GL.End();
            }
            GL.PopMatrix();
        }
    }
}
