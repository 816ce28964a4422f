// Stand-in for Unity's uGUI components (UnityEngine.UI): the game only names these types, so they hold nothing.
namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour { }
	public class MaskableGraphic : Graphic { }
	public class Image : MaskableGraphic { }
	public class Text : MaskableGraphic { }
	public class Selectable : MonoBehaviour { }
	public class Button : Selectable { }
}
