/*
 * One obstacle group. Open and Close set walkable on its first num grid nodes, which changes the
 * Grid the path search reads. isOpen starts true, but the nodes keep their loaded state until Open
 * or Close is called.
 */
using System;

namespace AlvaNia.Scene
{
	/// <summary>
	/// 阻挡信息
	/// </summary>
	public class ObstacleInfo
	{
		internal int id;
		
		internal int num;
		
		internal GridNode[] obstacles;

		internal bool isOpen = true;

		public ObstacleInfo()
		{
		}

		public void Open() {
			isOpen = true;
			for(int i=num-1; i>=0; i--) {
				obstacles[i].walkable = isOpen;
			}
		}

		public void Close() {
			isOpen = false;
			for(int i=num-1; i>=0; i--) {
				obstacles[i].walkable = isOpen;
			}
		}

		public void Clear() {
			for(int i=num-1; i>=0; i--) {
				obstacles[i] = null;
			}
			obstacles = null;
		}

		public override string ToString(){
			return String.Format("[ObstacleInfo:id={0},num={1},isOpen={2}]",id,num,isOpen);
		}
	}
}
