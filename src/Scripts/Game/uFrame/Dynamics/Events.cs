/*
 * Plain event payloads, each carrying an on/off flag and a guid string: one for enabling, one for
 * arrows.
 */
using Game;
using Game.Services;
using UniRx;
using uFrame.IOC;
using uFrame.Kernel;
using UnityEngine;


namespace Game.Classes
{
    public class SetEnableEvent
    {
        public bool enabled;
        public string guid;
    }

    public class SetArrowEvent
    {
        public bool enabled;
        public string guid;
    }
}
