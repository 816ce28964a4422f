// Stand-in for Unity's uGUI components (UnityEngine.UI): the game only names these types, so they hold nothing.
namespace UnityEngine.UI
{
	public class Image : MonoBehaviour { }
	public class Text : MonoBehaviour { }
	public class Button : MonoBehaviour { }
}
