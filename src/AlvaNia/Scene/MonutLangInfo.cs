using UnityEngine;

namespace AlvaNia.Scene
{
    /// <summary>
    /// A mount point of the scene (children of "MounLans"): its trigger radius and mount id.
    /// </summary>
    public class MonutLangInfo : MonoBehaviour
    {
        public float trigger_radius;
        public int mount_id;
    }
}
