using UnityEngine;

namespace Core.Utilities
{
    /// <summary>
    /// Keeps an effect's render queue offset above a UI widget, following the widget's draw call as it
    /// changes. With no target the queue is offset alone.
    /// </summary>
    public class EffectUIDepthAnchor : MonoBehaviour
    {
        private UIWidget _target;
        private int _offset;
        private int _queue = -1;

        public static void AddAnchor(GameObject go, UIWidget target, int offset)
        {
            EffectUIDepthAnchor anchor = go.GetComponent<EffectUIDepthAnchor>();
            if (anchor == null)
            {
                anchor = go.AddComponent<EffectUIDepthAnchor>();
            }
            anchor._target = target;
            anchor._offset = offset;
            anchor._queue = -1;
            anchor.Apply();
        }

        void LateUpdate()
        {
            Apply();
        }

        private void Apply()
        {
            int queue = _target != null && _target.drawCall != null ? _target.drawCall.renderQueue : 0;
            if (queue != _queue)
            {
                _queue = queue;
                UIUtil.SetEffectOrder(gameObject, _target, _offset);
            }
        }
    }
}
