// Stand-in for NGUI's widgets and panels: kept as data (nothing is drawn); a label's new text is printed.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	float mAlpha = 1f;

	public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	/// <summary>The nearest widget or panel above this one.</summary>
	public UIRect parent
	{
		get { return transform.parent ? NGUITools.FindInParents<UIRect>(transform.parent.gameObject) : null; }
	}

	/// <summary>The stand-in keeps no anchors, so there is nothing to recompute.</summary>
	public void UpdateAnchors() { }
}

public class UIPanel : UIRect
{
	public int depth;
	public int startingRenderQueue = 3000;
}

public class UIDrawCall : MonoBehaviour
{
	public int renderQueue;
}

/// <summary>Size in pixels at the transform's scale, centred on the transform's position.</summary>
public class UIWidget : UIRect
{
	[NonSerialized] public UIPanel panel;
	[NonSerialized] public UIDrawCall drawCall;
	public int depth;
	public int width = 100;
	public int height = 100;

	public virtual Texture mainTexture
	{
		get { return null; }
		set { throw new NotSupportedException(GetType() + " has no settable mainTexture"); }
	}

	protected void Start()
	{
		if (panel == null) panel = NGUITools.FindInParents<UIPanel>(gameObject);
	}
}

public class UILabel : UIWidget
{
	public int fontSize = 16;
	string mText = "";

	/// <summary>A new text prints "[UILabel name] text" on one line.</summary>
	public string text
	{
		get { return mText; }
		set
		{
			if (value == null) value = "";
			if (mText == value) return;
			mText = value;
			Console.WriteLine("[UILabel " + name + "] " + value.Replace("\n", "\\n"));
		}
	}

	public void UpdateNGUIText()
	{
		NGUIText.fontSize = fontSize;
		NGUIText.bitmapFont = null;
	}

	/// <summary>Moves positions laid out from the top-left corner to the widget's centre pivot.</summary>
	public Vector2 ApplyOffset(List<Vector3> verts, int start)
	{
		Vector2 po = new Vector2(-width * 0.5f, height * 0.5f);
		for (int i = start; i < verts.Count; i++)
		{
			verts[i] = new Vector3(verts[i].x + po.x, verts[i].y + po.y, verts[i].z);
		}
		return po;
	}
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;

	public override Texture mainTexture { get { return atlas ? atlas.texture : null; } }

	public UISpriteData GetAtlasSprite()
	{
		return atlas ? atlas.GetSprite(spriteName) : null;
	}
}

public class UITexture : UIWidget
{
	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
	public Texture texture;

	public override Texture mainTexture { get { return texture; } set { texture = value; } }
}

public class UISpriteData
{
	public string name;
	public int width;
	public int height;
}

public class UIAtlas : MonoBehaviour
{
	public Texture texture;
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	public UISpriteData GetSprite(string name)
	{
		return spriteList.Find(s => s.name == name);
	}

	public BetterList<string> GetListOfSprites()
	{
		var list = new BetterList<string>();
		foreach (UISpriteData s in spriteList) list.Add(s.name);
		return list;
	}
}

public class UIFont : MonoBehaviour { }

public class UIRoot : MonoBehaviour { }
