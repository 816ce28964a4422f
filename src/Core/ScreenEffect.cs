/*
 * Fades the screen by drawing a full-screen colored quad over the game view: it fades in, holds,
 * then fades out, with a callback at the midpoint and another at the end. A lazily created
 * singleton on a persistent GameObject owns the coroutines. One material, shared by every fade,
 * draws the quad with immediate-mode GL at the end of each frame.
 */
using System;
using System.Collections;

namespace Core
{
    using UnityEngine;

    /// <summary>
    /// ScreenEffect  使用方法
    ///   #    ScreenEffect.instance.Fade(onCompleted, onMiddled, Color.white, 1, 1, 1);
    ///        1->color  2 ->fade in time 3->fade out time 4->waitTime
    /// </summary>
    public class ScreenEffect : MonoBehaviour
    {
        /// <summary>
        /// Built on the first fade and kept for the life of the app.
        /// </summary>
        private static Material _material;
        private static ScreenEffect _instance = null;
        public static ScreenEffect instance
        {
            get
            {
                // Unity's bool test treats a destroyed component as missing, so a new holder
                // object is created.
                if (!_instance)
                {
                    var go = new GameObject("ScreenEffect");
                    _instance = go.AddComponent<ScreenEffect>();
                    DontDestroyOnLoad(go);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Each call starts its own coroutine, so overlapping calls draw overlapping quads.
        /// </summary>
        public void Fade(Action onCompleted, Action onMiddled, Color from, float fadeInTime, float fadeOutTime,
            float waitTime)
        {
            StartCoroutine(_Fade(onCompleted, onMiddled, from, fadeInTime, fadeOutTime, waitTime));
        }

        IEnumerator _Fade(Action onCompleted, Action middleCallback, Color from, float fadeInTime, float fadeOutTime,
            float waitTime)
        {
            if (_material == null)
            {
                _material =
                    new Material(
                        "Shader \"Plane/No zTest\" { SubShader { Pass { Blend SrcAlpha OneMinusSrcAlpha ZWrite Off Cull Off Fog { Mode Off } BindChannels { Bind \"Color\",color } } } }");
            }
            float startAlpha = from.a;
            float t = 0;
            if (fadeInTime > 0f) //进入渐变
            {
                while (t < 1)
                {
                    // Example: with fadeInTime 0.5 and 0.1 s frames, t rises by 0.2 each frame and
                    // reaches full alpha after five frames. Clamp01 keeps t from passing 1.
                    t = Mathf.Clamp01(t + (Time.deltaTime / fadeInTime));
                    from.a = startAlpha * t;
                    _DrawQuad(ref from);
                    // Waiting for the end of the frame puts each draw after the cameras render, so
                    // the quad lands on top.
                    yield return new WaitForEndOfFrame();
                }
            }
            // Runs at peak opacity. With no fade-in, alpha is still the caller's original value.
            if (middleCallback != null) middleCallback();
            if (waitTime > 0f)
            {
                t = 0;
                while (t < waitTime)
                {
                    _DrawQuad(ref from);
                    t += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
            }
            if (fadeOutTime > 0f)//渐变结束
            {
                t = 1;
                while (t > 0)
                {
                    t = Mathf.Clamp01(t - (Time.deltaTime / fadeOutTime));
                    from.a = startAlpha * t;
                    _DrawQuad(ref from);
                    yield return new WaitForEndOfFrame();
                }
            }
            if (onCompleted != null) onCompleted();
        }

        /// <summary>
        /// LoadOrtho maps 0..1 to the screen, so these four corners cover the whole view.
        /// </summary>
        void _DrawQuad(ref Color aColor)
        {
            _material.SetPass(0);
            GL.Color(aColor);
            GL.PushMatrix();
            GL.LoadOrtho();
            // Draw a quad
            GL.Begin(GL.QUADS);
            GL.Vertex3(0, 0, -1);
            GL.Vertex3(0, 1, -1);
            GL.Vertex3(1, 1, -1);
            GL.Vertex3(1, 0, -1);
            GL.End();
            GL.PopMatrix();
        }
    }
}
