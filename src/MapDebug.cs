/*
 * Debug view for the walk grid, obstacles and paths, drawn as editor gizmos on the ground surface.
 * Static helpers hand data to one persistent MapDebug object created on first use, and
 * OnDrawGizmos draws whatever that object holds. An on-screen field and button let a tester open
 * or close an obstacle by id. Map coordinates (x, y) are placed in the world as (y, 0, x), then
 * snapped to the ground with MapTerrain.SampleTerrainPosition.
 */
using AlvaNia.Scene;
using System.Collections.Generic;
using UnityEngine;

public class MapDebug : MonoBehaviour
{
    /// <summary>
    /// Turns the OnGUI controls on or off.
    /// </summary>
    public static bool flt = true;

    private static MapDebug _tester;
    public Grid grid;
    public MapObstacle obstacle;
    /// <summary>
    /// Obstacle cubes are drawn only while this is set.
    /// </summary>
    public static bool showObstacle = false;

    bool open = false;

    public List<Vector3> paths = new List<Vector3>();
    public List<GridNode> paths2 = new List<GridNode>();

    void Start()
    {
    }

    /// <summary>
    /// Reuses an object named MapDebug if it has the component, otherwise creates one; either way
    /// it survives scene loads.
    /// </summary>
    public static MapDebug tester
    {
        get
        {
            if (!_tester)
            {
                GameObject go = GameObject.Find("MapDebug");
                if (go)
                {
                    _tester = go.GetComponent<MapDebug>();
                }

                if (!_tester)
                {
                    _tester = new GameObject("MapDebug").AddComponent<MapDebug>();
                }

                DontDestroyOnLoad(_tester.gameObject);
            }

            return _tester;
        }
    }

    public static void DrawLine(List<Vector2> paths)
    {
        if (paths == null)
        {
            return;
        }
        List<Vector3> list = new List<Vector3>();
        for (int i = 0; i < paths.Count; i++)
        {
            Vector2 pt = paths[i];
            // Map x and y are swapped into world z and x, matching how MapTerrain.FindPath writes
            // points.
            list.Add(MapTerrain.SampleTerrainPosition(new Vector3(pt.y, 0, pt.x)));
        }

        DrawLine(list);
    }

    public static void DrawLine(List<Vector3> paths)
    {
        if (paths == null)
        {
            return;
        }
        // Replaces the shown path; an empty list clears it, while a null one is ignored.
        tester.paths = paths;
    }

    public static void DrawGrid(Grid grid, MapObstacle _obstacle)
    {
        if (grid == null)
        {
            return;
        }
        tester.grid = grid;
        tester.obstacle = _obstacle;
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = new Color(0, 0, 1f, 0.6f);
        float depth = 0.4f;
        float size = .4f;
        if (grid != null)
        {
            int w = grid.gridWidth;
            int h = grid.gridHeight;
            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    // Only walkable nodes are drawn, as blue cubes.
                    GridNode node = grid.getNodeBy(i, j);
                    if (!node.walkable)
                    {
                        continue;
                    }

                    Vector2 pt = node.point;
                    Gizmos.DrawCube(MapTerrain.SampleTerrainPosition(new Vector3(pt.y, 0, pt.x)), new Vector3(size, size, depth));
                }
            }
        }

        if (showObstacle)
        {
            if (obstacle != null)
            {
                foreach (var info in obstacle.infos.Values)
                {
                    // Each obstacle group gets a fresh random color on every redraw, so
                    // neighboring groups look different.
                    Gizmos.color = new Color(Random.Range(0f, 1f), Random.Range(0f, 0.5f), Random.Range(0f, 0.5f), 0.6f);
                    foreach (var node in info.obstacles)
                    {
                        Vector2 pt = node.point;
                        Gizmos.DrawCube(MapTerrain.SampleTerrainPosition(new Vector3(pt.y, 0, pt.x)), new Vector3(size, size, depth));
                    }
                }
            }
        }

        if (paths2 != null)
        {
            for (int i = 0; i < paths2.Count; i++)
            {
                var node = paths2[i];
                Vector2 pt = paths2[i].point;
                Gizmos.color = Color.yellow;
                // Walkable nodes in paths2 show yellow, blocked ones green.
                if (node.walkable)
                {
                    Gizmos.DrawCube(MapTerrain.SampleTerrainPosition(new Vector3(pt.y, 0, pt.x)), new Vector3(size, size, depth));
                }
                else
                {
                    Gizmos.color = Color.green;
                    Gizmos.DrawCube(MapTerrain.SampleTerrainPosition(new Vector3(pt.y, 0, pt.x)), new Vector3(size, size, depth));
                }
            }
        }

        if (paths != null)
        {
            Gizmos.color = Color.red;
            for (int i = 1; i < paths.Count; i++)
            {
                // Each segment is a debug line lasting 0.2 seconds, with a sphere at every point
                // after the first.
                Debug.DrawLine(paths[i - 1], paths[i], Gizmos.color, .2f);
                Gizmos.DrawSphere(paths[i], 0.1f);
            }
        }
    }

    int id = 1;

    private void OnGUI()
    {
        if (!flt)
        {
            return;
        }
        // Controls sit one eighth of the way across the screen, one row below the top.
        int x = Screen.width >> 3;
        int y = 0;
        int lWth = 100;
        int lHth = 30;
        if (obstacle != null)
        {
            GUI.Label(new Rect(x, y += lHth, lWth, lHth), "id=");
            // An empty field or one that is not a number gives id 0.
            int.TryParse(GUI.TextField(new Rect(x + 20, y, lWth, lHth), id + string.Empty), out id);

            if (GUI.Button(new Rect(x + lWth + 25, y, lWth, lHth), open ? "关障碍" : "开障碍"))
            {
                // The button label follows open; each press flips it and sends the new state for
                // the typed id.
                open = !open;
                obstacle.ChangeObstacleState(id, open);
            }
        }
    }
}
