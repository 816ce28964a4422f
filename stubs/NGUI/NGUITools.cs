// Stand-in for NGUI's BetterList, EventDelegate, NGUIText and NGUITools (only what the game calls).
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class BetterList<T>
{
	readonly List<T> mList = new List<T>();

	public void Add(T item) { mList.Add(item); }

	public bool Contains(T item) { return mList.Contains(item); }
}

/// <summary>A callback; buttons run their lists on a click.</summary>
public class EventDelegate
{
	public delegate void Callback();

	readonly Callback mCallback;

	public EventDelegate(Callback call) { mCallback = call; }

	public static void Execute(List<EventDelegate> list)
	{
		// A delegate may change the list (e.g. by destroying its panel), so a copy is walked.
		foreach (EventDelegate del in list.ToArray())
		{
			del.mCallback();
		}
	}
}

/// <summary>
/// Text layout of the stand-in: each character advances fontSize/2 pixels, each line fontSize pixels downwards,
/// from the label's top-left corner; colour tags ([rrggbb], [rrggbbaa], [-]) take no room. No wrapping.
/// </summary>
public static class NGUIText
{
	public static UIFont bitmapFont;
	public static int fontSize = 16;
	static readonly Regex mTag = new Regex(@"\G\[(?:[0-9a-fA-F]{6}(?:[0-9a-fA-F]{2})?|-)\]");

	/// <summary>One vertex per character, at its left edge and the middle of its line.</summary>
	public static void PrintApproximateCharacterPositions(string text, List<Vector3> verts, List<int> indices)
	{
		Print(text, verts, indices, false);
	}

	/// <summary>Two vertices per character: its bottom-left and its top-right corner.</summary>
	public static void PrintExactCharacterPositions(string text, List<Vector3> verts, List<int> indices)
	{
		Print(text, verts, indices, true);
	}

	static void Print(string text, List<Vector3> verts, List<int> indices, bool exact)
	{
		float adv = fontSize * 0.5f, x = 0f, y = 0f;
		for (int i = 0; i < text.Length; i++)
		{
			if (text[i] == '\n')
			{
				x = 0f;
				y -= fontSize;
				continue;
			}
			Match m = mTag.Match(text, i);
			if (m.Success)
			{
				i += m.Length - 1;
				continue;
			}
			if (exact)
			{
				verts.Add(new Vector3(x, y - fontSize, 0f));
				indices.Add(i);
				verts.Add(new Vector3(x + adv, y, 0f));
			}
			else
			{
				verts.Add(new Vector3(x, y - fontSize * 0.5f, 0f));
			}
			indices.Add(i);
			x += adv;
		}
	}
}

public static class NGUITools
{
	/// <summary>Widgets under go look up their panel again after a reparenting.</summary>
	public static void MarkParentAsChanged(GameObject go)
	{
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true))
		{
			w.panel = FindInParents<UIPanel>(w.gameObject);
		}
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp) return comp;
		}
		return null;
	}
}
