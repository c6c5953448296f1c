/*
 * A node in a PathData graph. links lists neighbor nodes, objectLinks the objects attached to this
 * node, and objectWeakLinks a second object list that Portal and PathData use to find the points
 * belonging to an object; each list has Create, Remove and Have methods. Create methods append
 * only when the entry is absent, growing the array by one, and Remove methods rebuild the array
 * without every matching entry.
 */
using System;
using System.Linq;
using Game;
using Game.Classes;
using Game.Classes.Path;
using UnityEngine;

public class PathPoint : MonoBehaviour
{
    /// <summary>
    /// Written and read by PathData searches; holds the cost from the last search's start.
    /// </summary>
    internal int searchWeight = 0;

    public PathPoint[] links = new PathPoint[0];

    public GameObject[] objectLinks = new GameObject[0];

    public GameObject[] objectWeakLinks = new GameObject[0];

    public int sortingLayerId = 3;

    public void Awake()
    {
    }

    /// <summary>
    /// Adds one direction only; PathData.Cleanup adds the reverse.
    /// </summary>
    public void CreateLink(PathPoint point)
    {
        if (Array.IndexOf(links, point) < 0)
        {
            Array.Resize(ref links, links.Length + 1);
            links[links.Length - 1] = point;
        }
    }

    public int GetObjectCount()
    {
        int result = 0;
        foreach (var link in objectLinks)
        {
            if (link != null)
                result++;
        }

        return result;
    }

    public GameObject GetObject()
    {
        foreach (var link in objectLinks)
        {
            if (link != null)
                return link;
        }

        return null;
    }

    /// <summary>
    /// With point null, drops every null or destroyed entry, since Unity objects compare equal to
    /// null once destroyed.
    /// </summary>
    public void RemoveLink(PathPoint point)
    {
        links = links.Where(p => p != point).ToArray();
    }

    public bool HaveLink(PathPoint point)
    {
        return Array.IndexOf(links, point) > -1;
    }

    public void CreateObjectLink(GameObject point)
    {
        if (Array.IndexOf(objectLinks, point) < 0)
        {
            Array.Resize(ref objectLinks, objectLinks.Length + 1);
            objectLinks[objectLinks.Length - 1] = point;
        }
    }

    public void RemoveObjectLink(GameObject point)
    {
        objectLinks = objectLinks.Where(p => p != point).ToArray();
    }


    public void CreateObjectWeakLink(GameObject point)
    {
        if (Array.IndexOf(objectWeakLinks, point) < 0)
        {
            Array.Resize(ref objectWeakLinks, objectWeakLinks.Length + 1);
            objectWeakLinks[objectWeakLinks.Length - 1] = point;
        }
    }

    public void RemoveObjectWeakLink(GameObject point)
    {
        objectWeakLinks = objectWeakLinks.Where(p => p != point).ToArray();
    }

    public bool HaveObjectWeakLink(GameObject point)
    {
        return Array.IndexOf(objectWeakLinks, point) > -1;
    }

    public bool HaveObjectLink(GameObject point)
    {
        return Array.IndexOf(objectLinks, point) > -1;
    }
}
