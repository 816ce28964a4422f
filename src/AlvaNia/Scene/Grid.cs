/*
 * Holds the walkability map as a grid of half-unit cells loaded from a packed byte array, and
 * answers point, line and neighbourhood queries against it. World coordinates map to cells by
 * rounding to the nearest cell centre. Cells out of range come back as null, which the queries
 * treat as blocked. The A* search uses isBalkPath for line of sight and balkRound for wall
 * penalties, and AmendNode snaps blocked points to a nearby open cell.
 */
using System;
using UnityEngine;

namespace AlvaNia.Scene
{
	public class Grid
	{
		/** 每个单元的大小 */
		public const float SIDE_LENGTH = 0.5f; // 客户端每格实际单元大小
		public const float SEARCH_UNIT = 0.25f; // 寻路时步进的计算大小
		
		/// <summary>
		/// Indexed [y index, x index]. InitTerrain passes the x index into GridNode's row
		/// parameter, so a node's row field holds its x index and col its y index. That is also the
		/// order getNodeBy and getAbleNode take their arguments in.
		/// </summary>
		private GridNode[,] _data;
		private int _gridWidth;
		private int _gridHeight;
		
		private float _offsetX;
		private float _offsetY;


        private int maxTurn = 60;
        private float degToRad = 0.0174532925f;
		  private Vector3 rayOrigin = new Vector3(0,100,0);
		  private Vector3 rayDown = new Vector3(0,-1,0);


		public Grid(byte[] data) {
			InitTerrain(data);
		}
		
		public float OffsetX {
			get { return _offsetX;}
		}
		
		public float OffsetY {
			get {return _offsetY;}
		}
		
		public int gridWidth {
			get {return _gridWidth;}
		}
		
		public int gridHeight {
			get {return _gridHeight;}
		}
		
		public void Destroy() {
			_data = null;
		}
		
		public void InitTerrain(byte[] data) {
			int dataLen = data.Length;
			// The header is four 32-bit ints in the platform's byte order: width, height, then the
			// x and y offsets in hundredths.
			_gridWidth = BitConverter.ToInt32(data,0);
			_gridHeight = BitConverter.ToInt32(data,4);
			_offsetX = BitConverter.ToInt32(data,8)/100.0f;
			_offsetY = BitConverter.ToInt32(data,12)/100.0f;
			_data = new GridNode[_gridHeight,_gridWidth];
			int idx = 0;
			// Each following bit, lowest bit first, is one cell in row-major order, and a set bit
			// means walkable. Example: with width 10, bit 23 is row 2, col 3, at x = offsetX +
			// 1.5. Bits past width*height are ignored.
			for (int i=16; i<dataLen;i++) {
				byte d = data[i];
				for (int j=0; j<8; j++) {
					bool able = ((d>>j) & 1) > 0;
					int row = idx/_gridWidth;
					int col = idx%_gridWidth;
					if(row < _gridHeight) {
						float x = _offsetX+col*SIDE_LENGTH;
						float y = _offsetY+row*SIDE_LENGTH;
						_data[row,col] = new GridNode(col,row,x,y,able);
					}
					idx++;
					
				}
			}
		}
		
		public GridNode getNode(float x,float y) {
			// Rounds to the nearest cell centre. With the offset at 0, x 0.74 gives 1.48 + 0.5,
			// which truncates to column 1, while x 0.76 gives column 2.
			int col = (int)((x-_offsetX)/SIDE_LENGTH+0.5f);
			int row = (int)((y-_offsetY)/SIDE_LENGTH+0.5f);
			return getNodeBy(col,row);
		}
		
		public GridNode getNodeBy(int row,int col) {
			if(row>=0 && row < _gridWidth && col>=0 && col < _gridHeight) {
				return _data[col,row];
			}
			return null;
		}
		
		/// <summary>
		/// 获得指定位置的有效节点，如果当前位置不是有效节点，则会返回最近的有效节点
		/// </summary>
		public GridNode getAbleNodeBy(float x,float y,ref bool hasAmend) {
			int col = (int)((x-_offsetX)/SIDE_LENGTH +0.5f);
			int row = (int)((y-_offsetY)/SIDE_LENGTH +0.5f);
			GridNode node = getAbleNode(col,row);
			hasAmend = (node == null);
			if(hasAmend){
				node = AmendNode(col,row);
			}
			return node;
		}
		
		/// <summary>
		/// 获得指定位置的有效节点
		/// </summary>
		public GridNode getAbleNode(int row,int col) {
			GridNode node = null;
			if(row>=0 && row < _gridWidth && col>=0 && col < _gridHeight) {
				node = _data[col,row];
				if(!node.walkable) {
					node = null;
				}
			}
			return node;
		}
		
		/// <summary>
		/// 获得不可走得节点最近的最可走节点
		/// </summary>
		public GridNode AmendNode(int row,int col) {
			int k = 1;
			int max = _gridWidth + _gridHeight;
			GridNode node = null;
			// Walks outward one step at a time, up to width+height-1, testing only the eight cells
			// on the axes and diagonals at that distance, in the order shown. A walkable cell off
			// those rays is never picked, and null comes back when none is found.
			for(; k < max; k++) {
				//level 1
				if ((node = getAbleNode(row,col-k)) != null) {
					break;
				}
				if ((node = getAbleNode(row,col+k)) != null) {
					break;
				}
				if((node = getAbleNode(row-k,col)) != null) {
					break;
				}
				if((node = getAbleNode(row+k,col)) != null) {
					break;
				}
				//level 2
				if ((node = getAbleNode(row-k,col-k)) != null) {
					break;
				}
				if ((node = getAbleNode(row-k,col+k)) != null) {
					break;
				}
				if((node = getAbleNode(row+k,col-k)) != null) {
					break;
				}
				if((node = getAbleNode(row+k,col+k)) != null) {
					break;
				}
			}
			return node;
		}


		/// <summary>
		/// Tries headings 5, 10 and so on up to maxTurn degrees either side of angle, the minus
		/// side first; angle itself is never tried. Each probe looks one unit ahead, with z taken
		/// from the cosine and passed to getNode as its x. The first open cell with open neighbours
		/// moves pt by speed along that heading and gives pt the terrain height there. If no probe
		/// succeeds, pt comes back unchanged.
		/// </summary>
		public Vector3 GetOffsetEnable(Vector3 pt,int angle,float speed )
		{
			float tz = pt.z;
			float tx = pt.x;

			for  (int turn = 5; turn <= maxTurn; turn += 5)
			{
				float radians = (angle - turn) * degToRad;	
				float cosa = Mathf.Cos(radians);
				float sina = Mathf.Sin(radians);
				float nextZ = tz + cosa * SIDE_LENGTH * 2;
				float nextX = tx + sina * SIDE_LENGTH * 2;
				GridNode node = getNode(nextZ, nextX);
				if (node != null && node.walkable == true && balkRound(node.row, node.col,1) == false)
				{
					Vector3 tp = new Vector3(node.y, pt.y, node.x);
					Vector3 m = MapTerrain.SampleTerrainPosition(tp);
					pt.y = m.y;
					pt.x = tx + sina * speed;
					pt.z = tz + cosa * speed;
					return pt;
				}

				radians = (angle + turn) * degToRad;
				cosa = Mathf.Cos(radians);
				sina = Mathf.Sin(radians);
				nextZ = tz + cosa * SIDE_LENGTH * 2;
				nextX = tx + sina * SIDE_LENGTH * 2;
				node = getNode(nextZ, nextX);
				if (node != null && node.walkable == true && balkRound(node.row, node.col,1) == false)
				{
					Vector3 tp = new Vector3(node.y, pt.y, node.x);
					Vector3 m = MapTerrain.SampleTerrainPosition(tp);
					pt.y = m.y;
					pt.x = tx + sina * speed;
					pt.z = tz + cosa * speed;					
					return pt;
				}
			}
			return pt;
		}


		/// <summary>
		/// Runs the same probe in grid x/y, with x taken from the cosine. A found heading always
		/// differs from angle by at least 5, so a return of angle itself means no free heading was
		/// found.
		/// </summary>
		public int GetCanMoveAngel(float x, float y, int angle, float speed)
		{
			for (int turn = 5; turn <= maxTurn; turn += 5)
			{
				float radians = (angle - turn) * degToRad;				
				float cosa = Mathf.Cos(radians);
				float sina = Mathf.Sin(radians);
				float nextX = x + cosa * SIDE_LENGTH * 2;
				float nextY = y + sina * SIDE_LENGTH * 2;
				GridNode node = getNode(nextX, nextY);
				if (node != null && node.walkable == true && balkRound(node.row, node.col,1) == false)
				{					
					return angle - turn;
				}

				radians = (angle + turn) * degToRad;
				cosa = Mathf.Cos(radians);
				sina = Mathf.Sin(radians);
				nextX = x + cosa * SIDE_LENGTH * 2;
				nextY = y + sina * SIDE_LENGTH * 2;
				node = getNode(nextX, nextY);
				if (node != null && node.walkable == true && balkRound(node.row, node.col,1) == false)
				{					
					return angle + turn;
				}
			}
			return angle;
		}


		public bool CheckInTerrain(Vector3 pt)
		{
			return CheckInTerrain(pt.x, pt.z);
		}


		/// <summary>
		/// Casts down from height 100 for 200 units, so only colliders between heights 100 and -100
		/// count.
		/// </summary>
		public bool CheckInTerrain(float x,float y){
			rayOrigin.x = x;
			rayOrigin.z = y;
			RaycastHit hit;
			Physics.Raycast (rayOrigin, rayDown, out hit, 200, AssetConst.PHY_LAYER);
			if(hit.collider != null) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// 测试从起点到终点之间是否存在障碍，该方法只对直线有效
		/// </summary>
		public bool isBalkPath(float sx,float sy,float tx,float ty) {
			// Samples the line in equal steps of at most SEARCH_UNIT, from one step past the start
			// through the end itself. A blocked cell or a blocked neighbour stops it. Example: a
			// length of 1.1 gives ceil(4.4) = 5 steps of 0.22. A zero-length line runs no samples
			// and counts as clear.
			float d = Mathf.Sqrt((sx-tx)*(sx-tx) + (sy-ty)*(sy-ty));
			float loop = (float)Math.Ceiling(d/SEARCH_UNIT);
			float addX = ((tx-sx)/loop);
			float addY = ((ty-sy)/loop);
			float newX = sx;
			float newY = sy;
			for(; loop > 0; loop--) { 
				newX += addX;
				newY += addY ;
				GridNode node = getNode(newX,newY);
				if(node == null || !node.walkable) {
					return true;
				}
				if(balkRound(node.row,node.col)){
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when any of the eight cells at distance r is blocked or off the grid, so with r = 1
		/// every border cell counts as touching a wall.
		/// </summary>
		public bool balkRound(int row,int col,int r=1){
			
				if(getAbleNode(row,col-r) == null) {
					return true;
				}
				if(getAbleNode(row,col+r)==null) {
					return true;
				}
				if(getAbleNode(row-r,col)==null) {
					return true;
				}
				if(getAbleNode(row+r,col)==null) {
					return true;
				}
				if(getAbleNode(row-r,col-r) == null) {
					return true;
				}
				if(getAbleNode(row-r,col+r)==null) {
					return true;
				}
				if(getAbleNode(row+r,col-r)==null) {
					return true;
				}
				if(getAbleNode(row+r,col+r)==null) {
					return true;
				}
			
			
			return false;                        
		}

		public bool IsWalkable(float x, float y)
		{
			GridNode gn = getNode(x, y);
			if (gn == null)
			{
				return false;
			}
			return gn.walkable;
		}

		public bool IsWalkable(Vector2 pt)
		{
			return IsWalkable(pt.x, pt.y);
		}

		public bool IsWalkable(Vector3 pt)
		{
            return IsWalkable(pt.x, pt.z);
		}

		/// <summary>
		/// 测试从起点到终点之间是否存在障碍，该方法只对直线有效
		/// </summary>
		public bool isBalkPath(GridNode sNode,GridNode tNode) {
			return isBalkPath(sNode.x,sNode.y,tNode.x,tNode.y);
		}
	}
}
