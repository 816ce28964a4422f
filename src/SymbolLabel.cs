/*
 * Replaces sprite codes such as #05# in an NGUI label with atlas sprites placed where the codes
 * stood. UpdateLabel restores codes hidden by the previous run and keeps those that match the
 * atlas's sprite names. It swaps each known code for a placeholder, measures where each
 * placeholder lands, and places a pooled SymbolInfo sprite there. Finally it makes the
 * placeholders invisible. Character positions live in static buffers shared by every instance, so
 * each measurement is cleared right after use.
 */
using Core;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class SymbolLabel : MonoBehaviour
{
	private const string patternFlg = "#";
    /// <summary>
    /// A code is exactly two digits between '#' marks, such as #05#. The digits are looked up as a
    /// sprite name.
    /// </summary>
    private const string pattern = @"(#\d{2}#)";
    public UILabel label;
    public UIAtlas atlas;    
    public float offsetX;   
    public float offsetY;
    public int symbolSize = -1;                //默认为label的size的2倍   
    /// <summary>
    /// Stands in for each code while positions are measured. The default has the same length as a
    /// code.
    /// </summary>
    public string symbolPlace = @"#00#"; 
    public Transform symbolParent;

	private BetterList<string> symbolNames;
	private int depth;
	/// <summary>
	/// The placeholder wrapped in an NGUI color tag whose alpha is 00, so it still takes up space
	/// but shows nothing.
	/// </summary>
	private string hiddenSymbolPlace;
	private List<SymbolInfo> symbols = new List<SymbolInfo>();

	private static List<Vector3> mTempVerts = new List<Vector3>();
	private static List<int> mTempIndices = new List<int>();
	private void Init()
	{
		if (label == null)
		{
			label = GetComponent<UILabel>();
		}
		// One above the label, so the sprites draw over its text.
		depth = label.depth + 1;
		if (symbolNames == null)
		{
			symbolNames = atlas.GetListOfSprites();
		}

		if (! symbolParent)
		{
			symbolParent = transform;
		}

		if (symbolSize == -1)
		{
			symbolSize = label.fontSize*2;
		}
	}

	void OnDestroy()
	{
		Clear();
	}

	public void Clear()
	{
		ClearCharacterPositions();
		ClearSymbols();
		label = null;
		atlas = null;
		symbolParent = null;
		symbolNames = null;
	}

	private void ClearSymbols()
	{
		for (int i = symbols.Count - 1; i >= 0; i--)
		{
			ObjectPool.ReturnInstance(symbols[i]);
		}
		symbols.Clear();
	}

    [ContextMenu("Execute")]
    public bool UpdateLabel()
    {
		if (label == null)
		{
			label = GetComponent<UILabel>();
		}
        string text = label.text;
		// Placeholders left by the last update take back their codes, so they pair with symbols again.
		for (int i = 0, at; i < symbols.Count && (at = text.IndexOf(hiddenSymbolPlace)) >= 0; i++)
		{
			// Example: "a[00000000]#00#[-]b" with symbols[0].spriteName "05" becomes "a#05#b". The
			// i-th hidden placeholder takes back the i-th stored code.
			text = text.Remove(at, hiddenSymbolPlace.Length).Insert(at, patternFlg + symbols[i].spriteName + patternFlg);
		}
		ClearSymbols();
	    MatchCollection ms = Regex.Matches(text, pattern);
		int count = ms.Count;
		// With no codes, the label text is not reassigned, and the old sprites have already gone
		// back to the pool.
		if (count == 0) return false;

	    hiddenSymbolPlace = string.Format("[00000000]{0}[-]", symbolPlace);
	    if (symbolNames == null)
	    {
		    Init();
	    }
		Match m;
		List<string> codes = new List<string>();
        for (int i = 0; i < count; i++)
        {
            m = ms[i];
	        var str = m.Value;
	        str = str.Replace(patternFlg, string.Empty);
            // Codes that name no sprite stay in the text as typed.
            if (!symbolNames.Contains(str)) continue;

		    var spr = ObjectPool.GetInstance<SymbolInfo>();
		    spr.Init(str, symbolParent, symbolSize, depth, m.Index, atlas);
            symbols.Add(spr);

            // Each distinct code is kept once, because Replace below swaps every occurrence of it.
            if (!codes.Contains(m.Value))
                codes.Add(m.Value);
        }

	    for (int i = codes.Count - 1; i >= 0; i--)
	    {
		    var str = codes[i];
            text = text.Replace(str, symbolPlace);
	    }

        label.text = text;
        
        // NGUI有些属性不是即时生效的，比如label.printedSize可能始终返回0，直接用的话位置就不正确了（会加上label的offset），需要调用UpdateCharacterPositions方法才能取到对应的值
        // 这里的UpdateCharacterPositions方法只负责计算label中各个字符所在的位置，不会最终影响label本身的值
	    Vector3 pos = Vector3.zero;
        UpdateCharacterPositions(false);
		int startInd = 0;
	    int len = symbolPlace.Length;
	    for (int i = 0, imax = symbols.Count; i < imax; i++)
	    {
		    var data = symbols[i];
		    // Placeholders are found left to right and paired with symbols in match order. Moving
		    // startInd past each one sends repeated codes to successive spots.
		    startInd = text.IndexOf(symbolPlace, startInd);
		    pos = GetPositionAtIndex(startInd);
		    data.SetPos(pos.x + offsetX, pos.y + offsetY);
			startInd += len;
	    }
        ClearCharacterPositions();

	    // The next UpdateLabel finds these hidden placeholders and turns them back into codes.
	    text = text.Replace(symbolPlace, hiddenSymbolPlace);
        label.text = text;
       
        return true;
    }

    private void UpdateCharacterPositions(bool precise)
    {
        // 调用UpdateNGUIText方法后NGUIText.bitmapFont属性是有值的
        label.UpdateNGUIText();
        if (precise)
        {
            NGUIText.PrintExactCharacterPositions(label.text, mTempVerts, mTempIndices);
        }
        else
        {
            NGUIText.PrintApproximateCharacterPositions(label.text, mTempVerts, mTempIndices);
        }
        // Shifts the measured vertices by the label's offset.
        label.ApplyOffset(mTempVerts, 0);
    }

    private void ClearCharacterPositions()
    {
        mTempVerts.Clear();
        mTempIndices.Clear();
        // NGUIText.bitmapFont属性如果有值的话，会导致UIDrawCall.cs中的MeshToUnityMesh方法报错，所以要清空一下
        NGUIText.bitmapFont = null;
    }

    private Vector3 GetPositionAtIndex(int ind)
    {
		return mTempVerts[GetIndexFromIndices(ind, mTempIndices)];
    }


	/// <summary>
	/// Searches linearly for the vertex slot of a character index. A missing index yields 0, which
	/// places the sprite at the first vertex.
	/// </summary>
	private int GetIndexFromIndices(int index, List<int> list)
	{
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] == index) return i;
		}
		return 0;
	}

	/// <summary>
	/// A pooled holder for one sprite. Its GameObject is created on the first Init and reused
	/// afterwards, and Clear parks it under a shared inactive parent instead of destroying it.
	/// </summary>
	class SymbolInfo : IClear
	{
		private static Transform symbolPool;
		private GameObject go;
		private UISprite sprite;
		private Transform trf;
		public int index;
		public string spriteName;

		public SymbolInfo Init(string spriteName, Transform parent,int symbolSize,int depth,int index,UIAtlas atlas)
		{
			if (!go)
			{
				go = new GameObject();
				sprite = go.AddComponent<UISprite>();
				trf = sprite.gameObject.transform;
				if (symbolPool == null)
				{
					InitPool();
				}
			}

			trf.parent = parent;
			trf.name = spriteName;
			sprite.atlas = atlas;
			sprite.spriteName = spriteName;
			sprite.width = symbolSize;
			sprite.height = symbolSize;
			sprite.depth = depth;
			trf.localScale = Vector3.one;
			this.index = index;
			this.spriteName = spriteName;
			return this;
		}

		public void SetPos(float x, float y)
		{
			trf.localPosition = new Vector3(x, y, 0);
		}

		void InitPool()
		{
			// Placed under UIRoot when one exists, and made inactive so that parked sprites stop
			// drawing.
			var go = new GameObject("symbolPool");
			var root = GameObject.FindObjectOfType<UIRoot>();
			symbolPool = go.transform;
			if (root)
			{
				symbolPool.parent = root.transform;
			}
			symbolPool.localPosition = Vector3.zero;
			symbolPool.localRotation = Quaternion.identity;
			symbolPool.localScale = Vector3.one;
			go.SetActive(false);
		}

		public void Clear()
		{
			if (sprite)
			{
				sprite.atlas = null;
			}
			if (trf)
			{
				trf.parent = symbolPool;
			}
		}
	}
}
