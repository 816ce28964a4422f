/*
 * Loads groups of grid cells, keyed by id, that can be opened or closed at run time. The data is a
 * run of records, each an int32 id, an int32 count and that many int32 pairs passed to
 * Grid.getNodeBy, read until the bytes end. Init clears earlier groups first, and a repeated id
 * makes Dictionary.Add throw. ChangeObstacleState ignores unknown ids and writes walkable straight
 * into the shared grid nodes, so later path searches see the change.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace AlvaNia.Scene
{
	/// <summary>
	/// 地图内阻挡信息 
	/// </summary>
	public class MapObstacle
	{
		private Dictionary<int,ObstacleInfo> _infos = new Dictionary<int, ObstacleInfo>();
		
		public MapObstacle()
		{
		}
		
		public Dictionary<int,ObstacleInfo> infos {
			get { return _infos;}
		}
		
		public MapObstacle Init(Grid grid,byte[] data) {
			Clear();
			int dataLen = data.Length;
			int index = 0;
			while(index< dataLen) {
				int id = BitConverter.ToInt32(data,index);
				index+=4;
				int num = BitConverter.ToInt32(data,index);
				index+=4;
				ObstacleInfo info = new ObstacleInfo();
				info.id = id;
				info.num = num;
				info.obstacles = new GridNode[num];
				for(int i=0; i<num; i++){
					int row = BitConverter.ToInt32(data,index);
					index+=4;
					int col = BitConverter.ToInt32(data,index);
					index+=4;
					info.obstacles[i] =  grid.getNodeBy(row,col);
				}
				_infos.Add(id,info);
			}
			return this;
		}
		
		public void ChangeObstacleState(int id, bool open)
		{
			ObstacleInfo info = null;
			_infos.TryGetValue(id, out info);
			if (info != null) {
				if (open)
					info.Open();
				else
					info.Close();
			}
		}
		
		public void Clear() {
			if(_infos.Count>0) {
				foreach(ObstacleInfo info in _infos.Values) {
					info.Clear();
				}
			}
			_infos.Clear();
		}

		public override String ToString(){
			StringBuilder sb = new StringBuilder();
			foreach(ObstacleInfo info in _infos.Values) {
				sb.Append(info).Append(',');
			}
			return sb.ToString();
		}
	}
}
