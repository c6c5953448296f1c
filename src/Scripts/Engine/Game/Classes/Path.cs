/*
 * A walkable route held as PathPoint objects, with a parallel array of their world positions that
 * InitWalkpoints rebuilds. The reshaping methods call it after changing the points. Points after
 * the first can link objects that count as barriers, and GetBlockerObject and GetPathToBlocker use
 * those links to find where walking stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Services;
using UnityEngine;

namespace Game.Classes.Path
{    
	public class Path
    {
        public PathPoint[] points = new PathPoint[0];
		public Vector3[] walkPoints = new Vector3[0];

		public void InitWalkpoints()
		{
			walkPoints = new Vector3[points.Length];
			for (int i = 0; i < points.Length; ++i)
			{
				walkPoints[i] = points[i].transform.position;
			}
		}

		/// <summary>
		/// Appends the first point again so the route ends where it started, for example A,B,C
		/// becomes A,B,C,A.
		/// </summary>
		public void MakeCycle()
		{
			Array.Resize(ref points, points.Length+1);
			points[points.Length-1] = points[0];
			InitWalkpoints();
		}
		/// <summary>
		/// Appends the points in reverse, so A,B,C becomes A,B,C,C,B,A with the turning point
		/// repeated.
		/// </summary>
		public void AddBackPath()
		{
		    PathPoint[] copy = new PathPoint[points.Length];
		    Array.Copy(points, copy, points.Length);
            Array.Reverse(copy);
            Array.Resize(ref points,  points.Length* 2);
		    Array.Copy(copy, 0 , points, copy.Length ,copy.Length);
		    InitWalkpoints();
		}
		
		public PathPoint GetPoint(Vector3 position)
		{
			for (int i = 0; i < points.Length; ++i)
			{
				if(Vector2.Distance(points[i].transform.position, position) < 0.001f)
				{
					return points[i];
				}
			}
			return null;
		}
		public bool HasBarrier(GameObject barrier)
		{
			for (int i = 1; i < points.Length; ++i)
			{
			    if (points[i].HaveObjectLink(barrier))
			    {
			        
			        return true;
			    }
			}
			return false;
		}


		public int GetBarriersCount()
		{
			int count = 0;
			for(int i=1;i<points.Length;++i)
			{
				if(points[i].GetObjectCount() > 0)
					count++;
			}
			return count;
		}

		public GameObject GetBlockerObject()
		{
		    if (DebugService.ignorepath)
		        return null;
            // Starting at 1 skips the first point. A point with links blocks unless its first
            // linked object has a StickyObstacle that is enabled.
            for (int i = 1; i < points.Length; ++i)
		    {
                var so = points[i].objectLinks.Length > 0 ? points[i].objectLinks[0].GetComponent<StickyObstacle>() : null;
                if (points[i].GetObjectCount() > 0)
                {
                    if(so != null && !so.Enabled || so == null)
		            return points[i].GetObject();
                }
		    }
			return null;
		}
		
		public bool IsBlocked()
		{
			return GetBlockerObject() != null;
		}
		
		public bool IsValid()
		{
			return points != null && points.Length > 0;
		}
		
		public Vector3[] GetPathToBlocker(float step)
		{
			if(walkPoints.Length < 1)
				return new Vector3[0];
			List<Vector3> path = new List<Vector3>();
			int i = 0;
			Vector3 prev = walkPoints[0];
			// Samples positions step units apart from the start and moves to the next segment once
			// within step of its end. It stops at the last point, or before entering any later
			// point that has linked objects. The stopping point itself is not added.
			while(i < walkPoints.Length-1 && (i < 1 || points[i].GetObjectCount() == 0))
			{
				path.Add(prev);
				prev = Vector3.MoveTowards(prev, walkPoints[i + 1], step);
				if(Vector2.Distance(prev, walkPoints[i+1]) < step)
					i++;
			}
			return path.ToArray();
		}
		
		public float GetLength()
		{
			float dist = 0f;
			for (int i = 0; i < walkPoints.Length-1; ++i)
			{
				dist+= Vector3.Distance(walkPoints[i], walkPoints[i+1]);
			}

			return dist;
		}
	}
}
