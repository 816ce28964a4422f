/*
 * Forwards the renderer's visibility changes to OnVisible as true or false, only while the
 * application is playing, and drops the handler on destroy.
 */
using UnityEngine;

public class BecameVisible : MonoBehaviour
{
    public System.Action<bool> OnVisible;

    void OnBecameInvisible()
    {
        if (OnVisible != null && Application.isPlaying)
        {
            OnVisible(false);
        }
    }

    void OnBecameVisible()
    {
        if (OnVisible != null && Application.isPlaying)
        {
            OnVisible(true);
        }
    }

    void OnDestroy()
    {
        OnVisible = null;
    }
}
