using UnityEngine;

namespace Core.Utilities
{
    /// <summary>
    /// Lays its children out in rows of columns cells, perFrame children a frame, so a long list is
    /// placed over several frames.
    /// </summary>
    public class AsynPhalanx : MonoBehaviour
    {
        public int columns = 1;
        public float cellWidth = 100f;
        public float cellHeight = 100f;
        public int perFrame = 5;
        private int _placed;

        void Update()
        {
            Transform t = transform;
            for (int n = 0; n < perFrame && _placed < t.childCount; n++, _placed++)
            {
                t.GetChild(_placed).localPosition = new Vector3(_placed % columns * cellWidth, -(_placed / columns) * cellHeight, 0f);
            }
        }
    }
}
