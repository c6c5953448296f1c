// Stand-in for Unity's Animator (the engine is not available here): parameters are kept, states are entered by name, nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AvatarTarget
    {
        Root,
        Body,
        LeftFoot,
        RightFoot,
        LeftHand,
        RightHand
    }

    public struct AnimatorStateInfo
    {
        internal string name;

        public int fullPathHash { get; internal set; }
        /// <summary>
        /// In this stub this is the same as fullPathHash. In Unity the short name hash leaves out
        /// the layer path, so the two differ.
        /// </summary>
        public int shortNameHash { get { return fullPathHash; } }
        public int nameHash { get { return fullPathHash; } }
        public float length { get; internal set; }
        public float normalizedTime { get; internal set; }

        public bool IsName(string name)
        {
            return this.name != null && (name == this.name || name.EndsWith("." + this.name));
        }
    }

    public class Animator : Behaviour
    {
        private class Layer
        {
            public int state;
            public float time;
            public float weight;
            public readonly HashSet<int> states = new HashSet<int>();
        }

        private static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private readonly List<Layer> layers = new List<Layer> { new Layer { weight = 1f } };
        private readonly Dictionary<int, float> lengths = new Dictionary<int, float>();
        private readonly Dictionary<string, KeyValuePair<float, string>> events = new Dictionary<string, KeyValuePair<float, string>>();
        private readonly Dictionary<string, object> eventArguments = new Dictionary<string, object>();
        private bool live;
        private float total;
        private float clock = -1f;

        public float speed = 1f;

        public int layerCount { get { return layers.Count; } }

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name)
            {
                h = (h ^ c) * 16777619;
            }
            names[(int)h] = name;
            return (int)h;
        }

        // Stand-in only: declares a state of the controller (the first one of a layer is its default state).
        public void AddState(string name, int layer = 0, float length = 1f)
        {
            Layer l = GetLayer(layer);
            int hash = StringToHash(name);
            lengths[hash] = length;
            if (l.states.Count == 0)
            {
                l.state = hash;
            }
            l.states.Add(hash);
        }

        private Layer GetLayer(int layer)
        {
            layer = Mathf.Max(layer, 0);
            while (layers.Count <= layer)
            {
                layers.Add(new Layer());
            }
            return layers[layer];
        }

        // Animation runs on scaled game time, times speed.
        private void Advance()
        {
            float now = Time.time;
            if (clock >= 0f)
            {
                float dt = (now - clock) * speed;
                total += dt;
                foreach (Layer l in layers)
                {
                    l.time += dt;
                }
            }
            clock = now;
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            Advance();
            // Layer -1 falls back to layer 0 here, whereas Unity plays the first state with that
            // hash on any layer.
            Layer l = GetLayer(layer);
            l.state = stateNameHash;
            l.time = normalizedTime;
            // Records the hash as a state of the layer even if it was never declared, so HasState
            // then reports it. Unity does not enter a state that the controller lacks.
            l.states.Add(stateNameHash);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void CrossFade(string stateName, float transitionDuration, int layer = -1)
        {
            // Both cross-fades switch at once here and ignore transitionDuration, while Unity
            // blends over that time.
            Play(stateName, layer);
        }

        public void CrossFadeInFixedTime(string stateName, float transitionDuration, int layer = -1)
        {
            Play(stateName, layer);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Advance();
            Layer l = GetLayer(layerIndex);
            string name;
            names.TryGetValue(l.state, out name);
            // normalizedTime here is the layer's elapsed scaled seconds and is not divided by
            // length as in Unity. A 2 s state reports 1 after 1 s, not 0.5.
            return new AnimatorStateInfo { name = name, fullPathHash = l.state, length = lengths.ContainsKey(l.state) ? lengths[l.state] : 1f, normalizedTime = l.time };
        }

        public bool HasState(int layerIndex, int stateID)
        {
            return GetLayer(layerIndex).states.Contains(stateID);
        }

        public bool IsInTransition(int layerIndex)
        {
            // Always false, because this stub has no transitions. Unity reports true while a
            // cross-fade is running.
            return false;
        }

        public float GetTime()
        {
            Advance();
            return total;
        }

        public float GetLayerWeight(int layerIndex)
        {
            return layerIndex >= 0 && layerIndex < layers.Count ? layers[layerIndex].weight : 0f;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            GetLayer(layerIndex).weight = weight;
        }

        private T Get<T>(string name)
        {
            object v;
            return parameters.TryGetValue(name, out v) && v is T ? (T)v : default(T);
        }

        public bool GetBool(string name)
        {
            return Get<bool>(name);
        }

        public float GetFloat(string name)
        {
            return Get<float>(name);
        }

        public void SetBool(string name, bool value)
        {
            parameters[name] = value;
            if (value)
            {
                Fire(name);
            }
        }

        // Stand-in only: an animation event of the clip that the bool or trigger `parameter` starts, or of the state named
        // `parameter` (its clip starts as the object becomes active): `function` is called on the object's scripts, with
        // `argument` if given, `time` s after it is set; an object made inactive meanwhile drops it.
        public void AddEvent(string parameter, float time, string function, object argument = null)
        {
            events[parameter] = new KeyValuePair<float, string>(time, function);
            eventArguments[parameter] = argument;
        }

        internal void Refresh()
        {
            bool now = enabled && gameObject.activeInHierarchy;
            string state;
            if (now && !live && names.TryGetValue(layers[0].state, out state))
            {
                Fire(state);
            }
            else if (!now)
            {
                Player.invokes.RemoveAll(i => i.source == this);
            }
            live = now;
        }

        private void Fire(string parameter)
        {
            KeyValuePair<float, string> e;
            if (events.TryGetValue(parameter, out e))
            {
                foreach (var b in gameObject.GetComponents<MonoBehaviour>())
                {
                    if (b.GetType().GetMethod(e.Value, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null)
                    {
                        Player.invokes.Add(new Player.Invocation { owner = b, method = e.Value, due = Time.now + e.Key, rate = -1f, argument = eventArguments[parameter], source = this });
                    }
                }
            }
        }

        public void SetFloat(string name, float value)
        {
            parameters[name] = value;
        }

        public void SetTrigger(string name)
        {
            parameters[name] = true;
            Fire(name);
        }
    }
}
