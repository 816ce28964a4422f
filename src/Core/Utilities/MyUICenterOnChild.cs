using UnityEngine;

namespace Core.Utilities
{
    /// <summary>
    /// Moves its object so that the child nearest to its origin sits on it.
    /// </summary>
    public class MyUICenterOnChild : MonoBehaviour
    {
        void LateUpdate()
        {
            Transform t = transform;
            Transform nearest = null;
            float best = float.MaxValue;
            foreach (Transform child in t)
            {
                float d = (t.localPosition + child.localPosition).magnitude;
                if (d < best)
                {
                    best = d;
                    nearest = child;
                }
            }
            if (nearest != null && best > 0f)
            {
                t.localPosition = -nearest.localPosition;
            }
        }
    }
}
