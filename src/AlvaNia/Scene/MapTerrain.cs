/*
 * Holds one shared map's walk grid, its A* path finder and an optional obstacle set, and answers
 * path and walkability queries against them; static helpers drop points onto rendered ground by
 * raycasting. InitTerrain must run first, since it builds the grid and path finder and drops any
 * obstacle set. InitObstacle then loads obstacles for the current scene onto that grid. Grid calls
 * take z before x, and FindPath writes each path point back with its coordinates swapped to match.
 */
using System.Text;
using UnityEngine;

namespace AlvaNia.Scene
{
    public class MapTerrain
    {
        public const string OBSTACLE_FLG = "_obstacle";
        static MapTerrain _instance = new MapTerrain();

        Grid _grid;
        MapObstacle _obstacle;
        AStar _astar;

        /// <summary>
        /// Ray direction for ground sampling: straight down.
        /// </summary>
        static Vector3 direction = new Vector3(0, -1, 0);
        /// <summary>
        /// Scratch origin shared by every SampleTerrainPosition call.
        /// </summary>
        static Vector3 hitOrigin;

        /// <summary>
        /// Reused by FindPath and emptied at the start of each call.
        /// </summary>
        StringBuilder _strBuilder = new StringBuilder();

        public static MapTerrain GetInstance()
        {
            return _instance;
        }

        public string FindPath(Vector3 sPt, Vector3 tPt)
        {
            // Grid coordinates take z first, then x.
            var pathList = _astar.FindPath(sPt.z, sPt.x, tPt.z, tPt.x);
            _strBuilder.Length = 0;
            if (pathList != null)
            {
                for (int i = 0; i < pathList.Count; i++)
                {
                    // Each point is written as "y*100,0,x*100" rounded to integers, with points
                    // joined by commas: x=1.234, y=5.678 becomes "568,0,123". A null path gives an
                    // empty string.
                    _strBuilder.Append(Mathf.RoundToInt(pathList[i].y * 100));
                    _strBuilder.Append(",0,");
                    _strBuilder.Append(Mathf.RoundToInt(pathList[i].x * 100));
                    if (i < pathList.Count - 1)
                    {
                        _strBuilder.Append(",");
                    }
                }
            }

            return _strBuilder.ToString();
        }

        public Vector3 GetOffsetEnable(Vector3 pt, int angle, float speed)
        {
            return _grid.GetOffsetEnable(pt, angle, speed);
        }

        public int GetCanMoveAngel(Vector3 pt, int angle, float speed)
        {
            return _grid.GetCanMoveAngel(pt.z, pt.x, angle, speed);
        }


        public Grid grid
        {
            get
            {
                return _grid;
            }
        }

        public void InitTerrain(string terrainFile)
        {
            byte[] data = Core.Utilities.Resourcer.GetBytes("Terrains", terrainFile);
            if (_grid != null)
            {
                _grid.Destroy();
                _grid = null;
            }

            _grid = new Grid(data);
            if (_astar != null)
            {
                _astar.Destroy();
            }

            _astar = new AStar(_grid);
            // Any obstacle set built on the old grid is dropped, so InitObstacle has to run again
            // after each terrain load.
            if (_obstacle != null)
            {
                _obstacle.Clear();
                _obstacle = null;
            }
        }

        public void InitObstacle()
        {
            // The obstacle file is named by the current scene id followed by OBSTACLE_FLG; with no
            // such data the map simply keeps no obstacle set.
            byte[] data = Core.Utilities.Resourcer.GetBytes("Terrains", SceneManager.GetIns().curMapSceneId + OBSTACLE_FLG);
            if (data == null)
            {
                return;
            }
            _obstacle = new MapObstacle().Init(_grid, data);
        }

        public void ChangeObstacleState(int id, bool open)
        {
            if (_obstacle != null)
            {
                _obstacle.ChangeObstacleState(id, open);
            }
        }

        /*@param p Cap2DS 地图坐标*/
        public bool IsWalkable(Vector3 pt)
        {
            if (_grid != null)
            {
                return _grid.IsWalkable(pt.z, pt.x);
            }
            return false;
        }

        /**周围是否可以走*/
        public bool IsWalkRound(Vector3 pt)
        {
            if (_grid != null)
            {
                var node = _grid.getNode(pt.z, pt.x);
                // A node counts only if it exists, is walkable and balkRound returns false for it
                // with argument 1.
                return node != null && node.walkable && !_grid.balkRound(node.row, node.col, 1);
            }
            return false;
        }

        public bool IsWalkPath(Vector3 spt, Vector3 tpt)
        {
            if (_grid != null)
            {
                // True when the straight line is clear. False is returned when no terrain is loaded.
                return !_grid.isBalkPath(spt.z, spt.x, tpt.z, tpt.x);
            }
            return false;
        }

        public bool CheckInTerrain(Vector3 pt)
        {
            // Unlike the checks above, this one does not test whether a grid is loaded.
            return _grid.CheckInTerrain(pt);
        }

        public static Vector3 SampleTerrainPosition(Vector3 pt)
        {
            hitOrigin = pt;
            // The ray starts 100 units above pt and runs 200 units down, so ground within 100
            // units above or below pt is found; with no hit on AssetConst.PHY_LAYER, pt comes back
            // unchanged.
            hitOrigin.y += 100;
            RaycastHit hit;
            Physics.Raycast(hitOrigin, direction, out hit, 200, AssetConst.PHY_LAYER);
            if (hit.collider != null)
            {
                return hit.point;
            }
            return pt;
        }

        public static void SampleTerrainPositionAndSetPos(Component co, Vector3 pt)
        {
            // Unity's bool conversion also skips destroyed objects.
            if (co)
            {
                co.transform.position = SampleTerrainPosition(pt);
            }
        }

        public static void SampleTerrainPositionAndSetPos(GameObject go, Vector3 pt)
        {
            if (go)
            {
                go.transform.position = SampleTerrainPosition(pt);
            }
        }

        public static void SampleTerrainPositionAndSetPos(Component co)
        {
            if (co)
            {
                co.transform.position = SampleTerrainPosition(co.transform.position);
            }
        }

        public static void SampleTerrainPositionAndSetPos(GameObject go)
        {
            if (go)
            {
                go.transform.position = SampleTerrainPosition(go.transform.position);
            }
        }
    }
}
