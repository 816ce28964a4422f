/*
 * One walkability cell and its world-space centre. Grid.InitTerrain passes (x index, y index) into
 * this constructor, so row holds the x index and col the y index. ObstacleInfo changes walkable at
 * run time.
 */
using System;
using UnityEngine;

namespace AlvaNia.Scene
{
	public class GridNode
	{
		/** 一个格子的边长 */
		public const float SIDE_LENGTH = 0.5f;
		
		public int col;
		
		public int row;
		
		public float x;
		
		public float y;
		
		public bool walkable;
		
		public GridNode(int row, int col, float x, float y, bool walkable)
		{
			this.row = row;
			this.col = col;
			this.x = x;
			this.y = y;
			this.walkable = walkable;
		}

		
		public Vector2 point {
			get { return new Vector2(x,y);}
		}
		
		public override string ToString()
		{
			return String.Format("GridNode[col={0},row={1},able={2}]", col, row, walkable);
		}
	}
}
