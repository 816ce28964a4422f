// Stand-in for NGUI's controls (buttons, event listener, progress bar, grid, scroll view, text list): kept as data.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	void OnClick()
	{
		if (enabled) EventDelegate.Execute(onClick);
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	void OnClick()
	{
		if (onClick != null) onClick(gameObject);
	}

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		return listener ? listener : go.AddComponent<UIEventListener>();
	}
}

public class UISlider : MonoBehaviour
{
	float mValue = 1f;

	public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

public class UIScrollBar : UISlider { }

public class UIToggle : MonoBehaviour { }

public class UITable : MonoBehaviour { }

/// <summary>Lays its active children out left to right in one row of cells.</summary>
public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;
	public bool repositionNow;

	public void Reposition()
	{
		repositionNow = false;
		int n = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeSelf) continue;
			t.localPosition = new Vector3(n * cellWidth, 0f, t.localPosition.z);
			n++;
		}
	}
}

/// <summary>Scrolling moves the view's transform; ResetPosition puts it back where it started.</summary>
public class UIScrollView : MonoBehaviour
{
	Vector3 mStart;

	void Awake()
	{
		mStart = transform.localPosition;
	}

	public void ResetPosition()
	{
		transform.localPosition = mStart;
	}
}

/// <summary>Keeps the last paragraphHistory entries added.</summary>
public class UITextList : MonoBehaviour
{
	public int paragraphHistory = 100;
	public readonly List<string> paragraphs = new List<string>();

	public void Add(string text)
	{
		paragraphs.Add(text);
		if (paragraphs.Count > paragraphHistory) paragraphs.RemoveAt(0);
	}

	public void Clear()
	{
		paragraphs.Clear();
	}
}

public class UIInput : MonoBehaviour { }

public class UIPlayTween : MonoBehaviour { }
