/*
 * Holds a graph of child PathPoint objects and finds routes over it. Awake caches the children,
 * and Cleanup drops missing entries and makes every link two-way. Callers name the ends as
 * GameObjects, PathPoints or positions; each is resolved to a point, then SearchPathOptimal runs a
 * Dijkstra search whose costs come from Weight and are stored in each point's searchWeight, and
 * returns a Path built from the chosen points. SearchPathAdvanced then bends the end of that route
 * onto an entry point of the target object, while SearchPathRaw is a second search that fills
 * weights by recursion and walks back downhill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Classes;
using Game.Classes.Path;
using UnityEngine;

/// <summary>
/// Runs in the editor as well, so Awake and its Cleanup also run there.
/// </summary>
[ExecuteInEditMode]
public class PathData : MonoBehaviour
{
    public MapEntity.eVirtualSortingLayer Layer = MapEntity.eVirtualSortingLayer.DEFAULT;

    public bool MainPath = true;

    public bool Cycle;
    public GameObject PointStart;
    public GameObject PointFinish;
    
    /// <summary>
    /// Cached in Awake; every search and lookup indexes this array, so points added as children
    /// later are not seen until Awake runs again.
    /// </summary>
    private PathPoint[] innerPoints;

    public void Awake()
    {
        innerPoints = transform.GetComponentsInChildren<PathPoint>();

        Cleanup();
    }

    public int GetPathCount()
    {
        return transform.childCount;
    }

    public void RemoveObjectLink(GameObject target)
    {
        foreach (PathPoint point in innerPoints)
        {
            if (point.HaveObjectLink(target))
            {
                point.RemoveObjectLink(target);
            }
        }
    }

    public PathPoint[] GetAnnouncedPoints(GameObject obj)
    {
        return innerPoints.Where(x => x.HaveObjectWeakLink(obj)).ToArray();
    }

    /// <summary>
    /// Passing null to each Remove call strips empty or destroyed entries, since Unity objects
    /// compare equal to null once destroyed. Each neighbor then gets a link back, so afterwards
    /// every link is two-way and the searches can walk it either way.
    /// </summary>
    public void Cleanup()
    {
        var points = GetComponentsInChildren<PathPoint>();

        foreach (var point in points)
        {
            point.RemoveLink(null);
            point.RemoveObjectLink(null);
            point.RemoveObjectWeakLink(null);

            foreach (var link in point.links)
            {
                link.CreateLink(point);
            }
        }
    }

    /// <summary>
    /// An entryIndex below zero asks for an automatic choice among entry slots 0 to 3 of the
    /// target.
    /// </summary>
    public Path SearchPathAdvanced(GameObject from, GameObject to, int entryIndex = 0)
    {
        var searchResult = SearchPathGameObject(from, to);

        if (searchResult.IsValid())
        {
            if (searchResult.walkPoints.Length > 1)
            {
                if (entryIndex < 0)
                {
                    // Counts available entries; with exactly one, entryIndex ends as that slot.
                    var entryCount = 0;
                    // INITIAL
                    for (int i = 0; i < 4; i++)
                    {
                        if (to.HaveEntryPoint(i))
                        {
                            entryCount++;
                            entryIndex = i;
                        }
                    }

                    // NEAREST
                    if (entryCount > 1)
                    {
                        // Example: entries at slots 0 and 2 give entryCount 2; slot 0's distance
                        // to the last walk point is the baseline, and slot 2 replaces it only if
                        // strictly nearer.
                        entryIndex = 0;
                        var minDistance = Vector2.Distance(to.GetEntryPoint(entryIndex), searchResult.walkPoints[searchResult.walkPoints.Length - 1]);
                        for (int i = 1; i < 4; i++)
                        {
                            if (to.HaveEntryPoint(i))
                            {
                                var resultLength = Vector2.Distance(to.GetEntryPoint(i), searchResult.walkPoints[searchResult.walkPoints.Length - 1]);
                                if (resultLength < minDistance)
                                {
                                    entryIndex = i;
                                    minDistance = resultLength;
                                }
                            }
                        }
                    }
                }

                if (to.HaveEntryPoint(entryIndex))
                {
                    // Walks back from the end, replacing each walk point that lies closer to the
                    // target's centre than the entry point does, and stops at the first that
                    // doesn't; indices 0 and 1 are never replaced. The route thus never passes
                    // nearer the centre than the entry.
                    for (int i = searchResult.walkPoints.Length - 1; i > 1; i--)
                    {
                        if (Vector2.Distance(searchResult.walkPoints[i], to.transform.position) <
                            Vector2.Distance(to.GetEntryPoint(entryIndex), to.transform.position))
                        {
                            searchResult.walkPoints[i] = to.GetEntryPoint(entryIndex);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // The final walk point becomes the entry even when it lay farther out than the
                    // entry.
                    searchResult.walkPoints[searchResult.walkPoints.Length - 1] = to.GetEntryPoint(entryIndex);
                }
            }
        }
        
        return searchResult;
    }

    public PathPoint GetPointAttached(GameObject go)
    {
        for (int i = 0; i < innerPoints.Length; i++)
        {
            if (innerPoints[i] != null && innerPoints[i].HaveObjectLink(go))
            {
                return innerPoints[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Among points holding go as an object link, picks the lowest searchWeight; those weights are
    /// whatever the last search left, since CleanupSearch only runs later inside SearchPathOptimal.
    /// With no such point, falls back to the nearest point by position.
    /// </summary>
    public PathPoint GetBestPointFor(GameObject go)
    {
        List<PathPoint> bestPoints = new List<PathPoint>();

        for (int i = 0; i < innerPoints.Length; i++)
        {
            if (innerPoints[i].HaveObjectLink(go))
            {
                bestPoints.Add(innerPoints[i]);
            }
        }

        return bestPoints.Count > 0 ? FindTruePoint(bestPoints) : GetNearestPathPoint(go.transform.position);
    }

    /// <summary>
    /// Ties go to the first in list order, which follows innerPoints.
    /// </summary>
    private PathPoint FindTruePoint(List<PathPoint> bestPoints)
    {
        var minWeight = bestPoints.Min(p => p.searchWeight);
        return bestPoints.FirstOrDefault(p => p.searchWeight == minWeight);
    }

    public Path SearchPathGameObject(GameObject from, GameObject to, bool CutLast = true)
    {
        PathPoint fromPoint = GetBestPointFor(from);
        PathPoint toPoint = GetBestPointFor(to);

        return SearchPathOptimal(fromPoint, toPoint, CutLast);
    }

    /// <summary>
    /// Each end may be a Vector3, resolved to the nearest point, or a PathPoint; anything else
    /// becomes null.
    /// </summary>
    public Path SearchPath(object from, object to, bool CutLast = true)
    {
        var fromPoint = !(from is Vector3) ? from as PathPoint : GetNearestPathPoint((Vector3)from);
        var toPoint = !(to is Vector3) ? to as PathPoint : GetNearestPathPoint((Vector3)to);

        return SearchPathOptimal(fromPoint, toPoint, CutLast);

    }

    /// <summary>
    /// Compares in the XY plane only, with z zeroed on both sides; returns null when there are no
    /// points.
    /// </summary>
    PathPoint GetNearestPathPoint(Vector3 position)
    {
        position.z = 0;
        float minDistance = Single.MaxValue;
        PathPoint result = null;
        for (int i = 0; i < innerPoints.Length; i++)
        {
            var pathPointPos = innerPoints[i].transform.position;
            pathPointPos.z = 0;
            if (Vector3.Distance(position, pathPointPos) < minDistance)
            {
                minDistance = Vector3.Distance(position, pathPointPos);
                result = innerPoints[i];
            }
        }

        return result;
    }

    /// <summary>
    /// from and to must be entries of innerPoints, because DijkstraSearch indexes by their
    /// positions in that array.
    /// </summary>
    public Path SearchPathOptimal(PathPoint from, PathPoint to, bool CutLast)
    {
        CleanupSearch();

        List<PathPoint> path = new List<PathPoint>();

        DijkstraSearch(from, to, path);

        path.Reverse();

        // Drops the destination point itself. Example: an unreachable target leaves only itself in
        // the path, so the result has no points; if the search added nothing at all, RemoveAt(-1)
        // throws ArgumentOutOfRangeException.
        if (CutLast)
            path.RemoveAt(path.Count - 1);

        var result = new Path { points = path.ToArray() };
        result.InitWalkpoints();

        return result;
    }

    /// <summary>
    /// Costs live on the points rather than in local arrays, so CleanupSearch must reset them
    /// first.
    /// </summary>
    private void DijkstraSearch(PathPoint from, PathPoint to, List<PathPoint> path)
    {
        if (innerPoints == null)
            return;

        bool[] visited = new bool[innerPoints.Length];
        int[] previous = new int[innerPoints.Length];
        for (int i = 0; i < innerPoints.Length; i++)
        {
            previous[i] = -1;
        }

        int start = Array.IndexOf(innerPoints, from);
        int end = Array.IndexOf(innerPoints, to);
        if (innerPoints[start] != null)
            innerPoints[start].searchWeight = 0;
        previous[start] = -1;
        while (true)
        {
            // Every point starts at 10,000,000 from CleanupSearch, below this bound, so each
            // non-null point is picked exactly once and the loop ends when none are left.
            var min = 100000000f;
            var minindex = -1;

            for (int j = 0; j < innerPoints.Length; j++)
            {
                if (visited[j]) continue;
                if (innerPoints[j] != null && innerPoints[j].searchWeight < min)
                {
                    min = innerPoints[j].searchWeight;
                    minindex = j;
                }
            }

            if (minindex == -1)
                break;
            visited[minindex] = true;
            if (innerPoints[minindex] != null)
            {
                foreach (var link in innerPoints[minindex].links)
                {
                    int linkIndex = Array.IndexOf(innerPoints, link);

                    if (link != null)
                    {
                        var dist = (float) link.searchWeight;
                        // Relaxation: the new cost is the picked point's cost plus the edge
                        // Weight; a lower one records the picked point as predecessor.
                        var alt = innerPoints[minindex].searchWeight + Weight(innerPoints[minindex], link);
                        if (alt < dist)
                        {
                            dist = alt;
                            previous[linkIndex] = minindex;
                            // Stored rounded to an int, so rounding adds up edge by edge along the
                            // route.
                            link.searchWeight = Mathf.RoundToInt(dist);
                        }
                    }
                }
            }
        }

        {
            // Follows predecessors from the target back to the start, so the list comes out
            // reversed; an unreachable target has no predecessor and yields just itself.
            var u = to;
            int index = end;
            while (index != -1)
            {
                u = innerPoints[index];
                if (path != null)
                {
                    path.Add(u);
                }
                index = previous[index];
            }
        }
    }

    /// <summary>
    /// Edge cost is the XY distance times 10, plus 10,000 for each object link on the target point.
    /// Example: 3 units to a free point costs 30, while stepping onto a point whose first object
    /// link is a Portal costs 1 × 10 + 10,000 = 10,010 whatever the distance. The surcharge
    /// outweighs up to 1,000 units of free path.
    /// </summary>
    private float Weight(PathPoint from, PathPoint to)
    {
        if (from == null || to == null)
            return 0;

        var fromPosition = from.transform.position;
        fromPosition.z = 0;
        var toPosition = to.transform.position;
        toPosition.z = 0; 
        float distance = to.objectLinks.Length > 0 && to.objectLinks[0].GetComponent<Portal>() != null ? 1f: Vector3.Distance(fromPosition, toPosition);
        return distance * 10f + to.objectLinks.Length*10000;
    }

    /// <summary>
    /// Unlike SearchPathOptimal it always drops the last point and uses FillRecursive's costs
    /// instead of Weight.
    /// </summary>
    public Path SearchPathRaw(PathPoint from, PathPoint to)
    {
        CleanupSearch();

        FillRecursive(from, 0);

        List<PathPoint> path = new List<PathPoint>();

        BuildPath(from, to, path);

        path.Reverse();
        path.RemoveAt(path.Count - 1);

        var result = new Path { points = path.ToArray() };
        result.InitWalkpoints();

        return result;
    }

    /// <summary>
    /// Starts at the target and steps to the neighbor with the strictly lowest weight, ending at a
    /// point with no lower neighbor, normally the start at weight 0. The list comes out
    /// target-first, and recursion depth equals its length.
    /// </summary>
    private void BuildPath(PathPoint from, PathPoint current, List<PathPoint> path)
    {
        path.Add(current);
        int minWeight = current.searchWeight;
        PathPoint candidate = null;
        for (int i = 0; i < current.links.Length; i++)
        {
            if (current.links[i].searchWeight < minWeight)
            {
                minWeight = current.links[i].searchWeight;
                candidate = current.links[i];
            }
        }

        if (candidate != null)
        {
            BuildPath(from, candidate, path);
        }


    }

    /// <summary>
    /// Depth-first relaxation: a neighbor is filled again whenever a cheaper cost reaches it, so
    /// one point may be visited many times.
    /// </summary>
    private void FillRecursive(PathPoint point, int weight)
    {
        point.searchWeight = weight;

        for (int i = 0; i < point.links.Length; i++)
        {
            int obstacleWeight = 0;
            StickyObstacle s = null;
            if (point.links[i].objectLinks != null)
            {
                s = point.links[i].objectLinks.Length > 0
                    ? point.links[i].objectLinks[0].GetComponent<StickyObstacle>()
                    : null;
            }
            // Only a StickyObstacle in the first object-link slot that is not Enabled adds 10,000
            // per object link.
            if (point.links[i].objectLinks.Length > 0 && s && !(s).Enabled)
            {
                obstacleWeight = point.links[i].objectLinks.Length * 10000;
            }

            // Example: at weight 4, a free neighbor 2.6 units away (full 3D distance here) gets 4
            // + 1 + 0 + 3 = 8.
            var recurseWeight = weight + 1 + obstacleWeight + Mathf.RoundToInt(Vector3.Distance(point.links[i].transform.position, point.transform.position));

            if (point.links[i].searchWeight == -1 || point.links[i].searchWeight > recurseWeight)
            {
                FillRecursive(point.links[i], recurseWeight);
            }
        }
    }

    /// <summary>
    /// 10,000,000 marks a point as unreached; DijkstraSearch's 100,000,000 bound still admits it.
    /// </summary>
    void CleanupSearch()
    {
        for (int i = 0; i < innerPoints.Length; i++)
        {
            innerPoints[i].searchWeight = 10000000;
        }
    }
}
