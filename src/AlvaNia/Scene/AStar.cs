/*
 * Finds a walkable route between two world points on a Grid. FindPath snaps both ends to walkable
 * cells and returns only the end point when the straight line between them is clear. Otherwise it
 * runs an eight-direction A* search over an open list that _AddNode keeps sorted by f, and
 * rebuilds the chain of cells through parent links. It then thins that chain to line-of-sight
 * waypoints. The open list, close set and start and end nodes are instance fields that each
 * FindPath call resets, so calls on one instance must not overlap.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlvaNia.Scene
{
	public class AStar
	{
		private List<AStarNode> _openList = new List<AStarNode>();
		private const int MAX_LOOPS= 50000;
		private AStarNode _startNode;
		private AStarNode _endNode;
		private AStarNode _curNode;
		private Grid _grid;
		private int _gridHeight;
		private int _gridWidth;
		/// <summary>
		/// Indexed [node.col, node.row]: 0 means untouched, 1 expanded and 99 already queued. Any
		/// nonzero mark keeps a cell from being queued again, so a cell's first g is never lowered.
		/// </summary>
		private byte[,] _closeSet;
		public AStar(Grid grid) {
			if(grid != null) {
				_grid = grid;
				_gridHeight = _grid.gridHeight;
				_gridWidth = _grid.gridWidth;
				_closeSet = new byte[_gridHeight,_gridWidth];
			}
		}

		/// <summary>
		/// Eight neighbour steps, stored as (row offset, col offset, cost) triples: 10 for a
		/// straight step and 14 for a diagonal, which is about 10 times the square root of two.
		/// </summary>
		private static int[] NEARBY = new int[]{
			-1, -1, 14,  0, -1, 10,  1, -1, 14, 
			 1,  0, 10,  1,  1, 14,  0,  1, 10, 
			-1,  1, 14, -1,  0, 10};
		
		public void Destroy() {			
			_closeSet = null;
			_openList.Clear();
			_openList = null;
		}
		
		public List<Vector2> FindPath(float startX,float startY,float endX,float endY) {
			// Both getAbleNodeBy calls write hasAmend, so after the second call it only tells
			// whether the end point was moved to another cell.
			bool hasAmend = false;
			_openList.Clear();
			_startNode = new AStarNode(_grid.getAbleNodeBy(startX,startY,ref hasAmend));
			_endNode = new AStarNode(_grid.getAbleNodeBy(endX,endY,ref hasAmend));
			if(_startNode.node.walkable && _endNode.node.walkable && _startNode.node != _endNode.node) {
				Vector2 lastPoint = hasAmend ? new Vector2(_endNode.node.x,_endNode.node.y) : new Vector2(endX,endY);
				List<Vector2> newPath = null;
				if(!_grid.isBalkPath(startX,startY,endX,endY)){
					newPath = new List<Vector2>();
					newPath.Add(lastPoint);
				}else{
					for(int i=0; i<_gridHeight; i++)
					{
						for(int j=0; j<_gridWidth; j++)
						{
							_closeSet[i,j] = 0;
						}
					}
					List<GridNode> path = _SearchPath();
					if(path!=null){
						newPath = _OptimizationPath(path);
						// Drops the start cell's point. _OptimizationPath never adds path[0], the
						// end cell, so lastPoint takes its place.
						newPath.RemoveAt(0);					
						newPath.Add(lastPoint);
					}
				}
				return newPath;
			}			
			return null;
		}
		
		/// <summary>
		/// The input runs from the end back to the start. Walking backwards from the start, each
		/// time a clear straight line breaks, a waypoint is placed at the last node that could
		/// still be reached (or at the next node when even that step is not clear), and the next
		/// line starts from that waypoint.
		/// </summary>
		private List<Vector2> _OptimizationPath(List<GridNode> path)
		{
			List<Vector2> newPath = new List<Vector2>();
			int lastIdx = path.Count - 1;
			int i = lastIdx;
			GridNode startNode = path[i];
			newPath.Add(startNode.point);
			while(i > 0){
				GridNode n = path[i];
				if(_grid.isBalkPath(startNode,n)){
					// Example: path[5] is the start and path[0] the end. If 5→2 is clear but 5→1
					// is blocked, the waypoint becomes path[2]. If 5→4 were already blocked,
					// startNode equals path[i+1], so path[4] is used. A waypoint equal to path[i]
					// then tests a zero-length line, which isBalkPath reports as clear, so i
					// always moves on.
					startNode = path[i==lastIdx || startNode==path[i+1] ? i : i+1];
					newPath.Add(startNode.point);
				}else{
					i--;
				}
			}
			return newPath;
		}
		
		private List<GridNode> _SearchPath() {
			int loop=0;
			_openList.Add(_startNode);
			while(_openList.Count>0 && loop < MAX_LOOPS) {
				 _curNode = _openList[0];
				_openList.RemoveAt(0);
				_closeSet[_curNode.node.col,_curNode.node.row] = 1;
				if(_curNode.node != _endNode.node) {
					for (int i = 0;i < 8 ; i++ ) {
						GridNode node = _grid.getNodeBy(_curNode.node.row+NEARBY[i*3],_curNode.node.col+NEARBY[i*3+1]);
						if(node != null && node.walkable && _closeSet[node.col,node.row] == 0) {
							AStarNode newNode = new AStarNode(node);
							bool isBalk = _grid.balkRound(node.row,node.col);
							// g adds the step cost to the parent's g, plus 10 when a neighbour of
							// the cell is blocked or off the grid. h is the Manhattan distance in
							// cells, not scaled by 10. Example: a diagonal step from g 20 beside a
							// wall gives 14+20+10 = 44; 3 rows and 4 cols from the end gives h 7
							// and f 51.
							float g = NEARBY[i*3+2] + _curNode.g + (isBalk?10:0);
							float h = Mathf.Abs(node.row-_endNode.node.row)+Mathf.Abs(node.col-_endNode.node.col);
							float f = g + h;
							newNode.g = g;
							newNode.f = f;
							newNode.parent = _curNode;
						    _AddNode(newNode);
							_closeSet[node.col,node.row] = 99;
						}
					}
				}else{
					// _curNode is a separate AStarNode for the end cell, so its parent is copied
					// onto _endNode, where _GetPath starts. The list comes out end first and start
					// last.
					_endNode.parent = _curNode.parent;
					return _GetPath();
				}
				loop++;
			}
			return null;
		}
		
		private List<GridNode> _GetPath() {
			List<GridNode> path = new List<GridNode>();
			AStarNode pNode = _endNode;
			while(pNode != _startNode) {
				path.Add(pNode.node);
				pNode = pNode.parent;
			}
			path.Add(_startNode.node);
			return path;
		}
		
		/// <summary>
		/// Keeps _openList in ascending f by binary insertion. Quick checks put the node at the
		/// front when its f is not above the first entry, and at the back when it is above the
		/// last. On an equal f it goes in ahead of the matching entry it meets.
		/// </summary>
		private void _AddNode(AStarNode node) {
			if(_openList.Count == 0){
				_openList.Add(node);
				return ;
			}
			float f1 = node.f;
			float f2 = _openList[0].f;
			int low = 0;
			int high = _openList.Count;
			if(f1<=f2){
				_openList.Insert(0,node);
				return ;
			}
			f2 = _openList[high-1].f;
			if(f1>f2){
				_openList.Insert(high,node);
				return ;
			}
			if(f1==f2){
				_openList.Insert(high-1,node);
				return ;
			}
			do{
				if(low==high) {
					f2= _openList[low].f;
					if(f1>f2){
						_openList.Insert(low+1,node);
					}else{
						_openList.Insert(low,node);
					}
					break;
				}
				int mid = low + (high - low)/2;
				f2 = _openList[mid].f;
				if(f1<f2){
					high = mid;
				}else if(f1>f2){
					low = mid + 1;
				}else{
					_openList.Insert(mid,node);
					break;
				}
			} while(true);
		}
		
		private void _RemoveNode(AStarNode node) {
			float f1 = node.f;
			int low = 0;
			int high = _openList.Count;
			int idx;
			AStarNode findNode = null;
			do{				
				idx = low + (high - low)/2;
				findNode = _openList[idx];
				float f2 = findNode.f;
				if(f1<f2){
					high = idx;
				}else if(f1>f2){
					low = idx+1;
				}else{
					int i=idx;
					for(; i < high; i++) {
						if(node == _openList[i]) {
							_openList.RemoveAt(i);
							return ;
						}
					}
					for(i = idx - 1; i >= 0; i--) {
						if(node == _openList[i]) {
							_openList.RemoveAt(i);
							return ;
						}
					}
					break;
				}
			} while(true);
		}
	}
}

namespace AlvaNia.Scene
{
	public class AStarNode
	{
		public float g;
		public float f;
		public GridNode node;
		public AStarNode parent = null;
		
		public AStarNode(GridNode node)
		{
			this.node = node;
		}
	}	
}
