/*
 * On a finished path leg, jumps the mover in the event data straight to its next point's position
 * and skips that point, with no pause or animation.
 */
using System.Collections;
using UnityEngine;
using Game;
using Game.Classes;
using Game.Classes.Path;

namespace Game.Classes
{
    public class PathPointTeleporter : MapEntity
    {
        public void OnPathCompleted(Hashtable data)
        {
            Mover mover = data["mover"] as Mover;
            PathPoint point = data["point"] as PathPoint;
            if (mover.GetNextPoint() != null)
            {
                mover.transform.position = mover.GetNextPoint().GetPosition();
                mover.SkipPoint();
            }
        }
    }
}
