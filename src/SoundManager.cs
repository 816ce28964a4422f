using UnityEngine;

/// <summary>
/// Keeps the persistent object that the game's sounds play from; audio itself is the engine's.
/// </summary>
public class SoundManager
{
    private static SoundManager _instance = new SoundManager();
    public static SoundManager instance { get { return _instance; } }

    private GameObject _root;

    public void Init()
    {
        if (_root) return;
        _root = new GameObject("SoundManager");
        Object.DontDestroyOnLoad(_root);
    }
}
