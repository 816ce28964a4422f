using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Plays a movie full screen for Lua (VideoPlayerWrap) and calls onComplete once it has ended.
/// </summary>
public class VideoPlayer
{
    public static void PlayVideo(string path, Color color, int mode, Action onComplete)
    {
        Engine.instance.StartCoroutine(DoPlayVideo(path, color, mode, onComplete));
    }

    public static IEnumerator DoPlayVideo(string path, Color color, int mode, Action onComplete)
    {
        // The movie holds the player until it ends; the callback waits for the frame after.
        Handheld.PlayFullScreenMovie(path, color, (FullScreenMovieControlMode)mode);
        yield return null;
        if (onComplete != null) onComplete();
    }
}
