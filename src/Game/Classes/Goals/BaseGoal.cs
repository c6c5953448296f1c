/*
 * Defines quest goals, each built from one ini section. The base class reads id, header and
 * showAfter, and subclasses decide completion from resource counts or from events passed to
 * OnEvent. Update reports completion, GetDescription renders the header text, and the highlight
 * methods act on the map objects returned by GetTargets. A highlight run is OnHighlightStart, then
 * any number of OnHighlightTick calls, then OnHighlightStop. The targets are captured at start and
 * reused by the later calls. Every call goes through SendMessage with DontRequireReceiver, so
 * objects without those handlers are ignored.
 */
using Game.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Classes.Goals
{
    public class BaseGoal
    {
        public IniSectionAccessor accessor;
        public string showAfter;
        public string id;
        public string header;
        /// <summary>
        /// Targets captured by OnHighlightStart; null when no highlight is running.
        /// </summary>
        private GameObject[] highlighted;

        public BaseGoal(IniSectionAccessor accessor)
        {
            this.accessor = accessor;
            showAfter = accessor.GetString("showAfter", null);
            id = accessor.GetString("id", string.Empty);
            header = accessor.GetString("header", string.Empty).@_();
        }

        public virtual void OnEvent(string ev, params object[] data)
        {
        }

        /// <summary>
        /// The base version only reports IsComplete, which is false here, so a plain BaseGoal never
        /// completes.
        /// </summary>
        public virtual bool Update()
        {
            return IsComplete();
        }

        public virtual string GetDescription()
        {
            return header;
        }

        public virtual bool IsComplete()
        {
            return false;
        }

        public virtual void Stop()
        {
        }

        public virtual void OnHighlightTick()
        {
            if (highlighted != null)
            {
                foreach (var item in highlighted)
                {
                    // Captured objects may have been destroyed since the start; Unity's null
                    // comparison skips them.
                    if (item != null)
                        item.SendMessage("PunchHighlight", SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        public virtual GameObject[] GetTargets()
        {
            return new GameObject[0];
        }

        public virtual void OnHighlightStart()
        {
            highlighted = GetTargets();
            foreach (var obj in highlighted)
            {
                // Raised to 0.2 while highlighted; OnHighlightStop sets it back to 0.
                obj.SendMessage("SetHighlightAdditionalValue", 0.2f, SendMessageOptions.DontRequireReceiver);
                obj.SendMessage("PunchHighlight", SendMessageOptions.DontRequireReceiver);
            }
        }

        public virtual void OnHighlightStop()
        {
            if(highlighted != null)
            {
                foreach (var item in highlighted)
                { 
                    if (item != null)
                        item.SendMessage("SetHighlightAdditionalValue", 0f, SendMessageOptions.DontRequireReceiver);
                }
                highlighted = null;
            }
        }
    }
    public class ResourceGoal : BaseGoal
    {
        protected Resource resource;

        public ResourceGoal(IniSectionAccessor accessor) : base(accessor)
        {
            // Only the first resource listed under param_0 is used.
            resource = accessor.GetResources("param_0")[0];
        }

        public override bool IsComplete()
        {
            // Complete once the stored count reaches the target, for example 10 of 10.
            return uFrame.Kernel.uFrameKernel.Container.Resolve<ResourceManager>().GetCount(resource.Type) >= resource.Count;
        }

        public override string GetDescription()
        {
            var current = uFrame.Kernel.uFrameKernel.Container.Resolve<ResourceManager>().GetCount(resource.Type);
            // Clamped so that an overshoot, such as 12 against a target of 10, shows as 10 of 10.
            if(current > resource.Count)
            {
                current = resource.Count;
            }
            return header.@_(new Dictionary<string, string>() { { "current", current.ToString() }, { "target", resource.Count.ToString() } });
        }

        public override GameObject[] GetTargets()
        {
            var result = new List<GameObject>();

            var objs = GameObject.FindObjectsOfType<ResourceMapEntity>();
         
            // Every ResourceMapEntity in the scene that can produce the goal's resource becomes a
            // target.
            for (int i = 0; i < objs.Length; i++)
            {
                if (objs[i].CanProduce(new Resource[] { resource }))
                {
                    result.Add(objs[i].gameObject);
                }
            }

            return result.ToArray();
        }
    } 

    public class TaskEventGoal : BaseGoal
    {
        private string ev;
        private string guid;
        private bool isComplete;
        private string[] attention;

        public TaskEventGoal(IniSectionAccessor accessor)
            : base(accessor)
        {
            ev = accessor.GetString("event", string.Empty);
            guid = accessor.GetString("guid", string.Empty);
            attention = accessor.GetStringArray("attention");
            Debug.Log("Length:" +attention.Length);
        }

        public override bool IsComplete()
        {
            return isComplete;
        }

        public override string GetDescription()
        {
            return header;
        }

        public override void OnEvent(string ev, params object[] data)
        {
            base.OnEvent(ev, data);
            // The incoming name is lowercased before the comparison, so the configured event only
            // matches when it is written in lowercase. Once set, isComplete is never cleared.
            if (this.ev == ev.ToLower())
            {
                isComplete = true;
            }
        }

        public override GameObject[] GetTargets()
        {
            var obj = GameObject.FindObjectsOfType<ResourceMapEntity>();
            var result = new List<GameObject>();
            for (int i = 0; i < obj.Length; i++)
            {
                // && binds tighter than ||. An object matches by its own guid only when the
                // configured guid is not empty; it also matches by being listed under attention.
                if (obj[i].guid == guid && !string.IsNullOrEmpty(guid) || Array.IndexOf(attention, obj[i].guid) > -1)
                {
                    result.Add(obj[i].gameObject);
                }
            } 

            return result.ToArray();
        }
    } 

    public class TaskFinishedGoal : BaseGoal
    {
        string[] guids;
        List<string> remainingGuids;
        int count;
        string ev;
        string[] attention;

        public TaskFinishedGoal(IniSectionAccessor accessor)
            : base(accessor)
        {
            guids = accessor.GetStringArray("param");
            // count is the number of listed guids still to finish; with no guids, the goal is
            // complete from the start.
            count = guids.Length;
            ev = accessor.GetString("event", string.Empty);
            remainingGuids = new List<string>(guids);
            attention = accessor.GetStringArray("attention");
            if(guids.Length > 1)
            {
                // Adds progress placeholders whose names match the keys that GetDescription
                // passes.
                header += " {{current}}/{{target}}";
            }
        }

        public override bool IsComplete()
        {
            return count == 0;
        }

        public override string GetDescription()
        {
            // Finished is total minus remaining: with 3 guids and one reported, count is 2, so
            // this passes current 1 and target 3.
            return header.@_(new Dictionary<string, string>() { { "current", (guids.Length - count).ToString() }, { "target", guids.Length.ToString() } });
        }

        public override void OnEvent(string ev, params object[] data)
        {
            base.OnEvent(ev, data);
            if (this.ev == ev.ToLower())
            {
                // Only the first data item counts, and only if it is a guid still remaining.
                // Removing it means a repeated report of the same guid does nothing.
                if (data.Length > 0 && data[0] is string && remainingGuids.Contains(data[0] as string))
                {
                    count--;
                    remainingGuids.Remove(data[0] as string);
                }
            }
        }

        public override GameObject[] GetTargets()
        {
            var obj = GameObject.FindObjectsOfType<ResourceMapEntity>();
            var result = new List<GameObject>();
            for (int i = 0; i < obj.Length; i++)
            {
                // Targets objects whose guids are still unfinished, plus any attention objects, so
                // finished objects stop being highlighted.
                if (remainingGuids.Contains(obj[i].guid) || Array.IndexOf(attention, obj[i].guid) > -1)
                {
                    result.Add(obj[i].gameObject);
                }

            }

            return result.ToArray();
        }
    } 
}
