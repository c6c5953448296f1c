// Stand-in for the iTween plugin (not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// Only some of iTween's ease types; names like easeInQuart, spring or punch fail to parse in
    /// Launch and become easeOutExpo.
    /// </summary>
    public enum EaseType
    {
        linear, easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
        easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo, easeInBounce, easeOutBounce, easeInOutBounce
    }

    string type;
    Hashtable args;
    float time, elapsed;
    EaseType ease;
    int loop;
    bool realTime, started, stopped, reverse, punchKept;
    object from, to;
    Vector3 start, end;
    Vector3[] path;
    SpriteRenderer[] sprites;
    Graphic[] graphics;
    float[] alphas;

    public static Hashtable Hash(params object[] args)
    {
        var h = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            h[args[i]] = args[i + 1];
        }
        return h;
    }

    /// <summary>
    /// Only the keys read in Launch, Begin and Apply take effect; iTween's speed, islocal,
    /// orienttopath and onstart options are ignored here.
    /// </summary>
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "value"); }
    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move"); }
    public static void MoveAdd(GameObject target, Hashtable args) { Launch(target, args, "moveadd"); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale"); }
    public static void PunchScale(GameObject target, Hashtable args) { Launch(target, args, "punchscale"); }
    public static void FadeTo(GameObject target, Hashtable args) { Launch(target, args, "fade"); }
    public static void FadeTo(GameObject target, float alpha, float time) { FadeTo(target, Hash("alpha", alpha, "time", time)); }

    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        var a = new Hashtable(args, StringComparer.OrdinalIgnoreCase);
        a["scale"] = target.transform.localScale;
        target.transform.localScale = (Vector3)args["scale"];
        Launch(target, a, "scale");
    }

    public static void Stop(GameObject target)
    {
        foreach (var t in target.transform.GetComponentsInChildren<iTween>(true))
        {
            if (t.gameObject == target)
            {
                t.Dispose();
            }
        }
    }

    static void Launch(GameObject target, Hashtable args, string type)
    {
        var t = target.AddComponent<iTween>();
        t.type = type;
        t.args = new Hashtable(args, StringComparer.OrdinalIgnoreCase);
        t.time = t.Float("time", 1f);
        t.elapsed = -t.Float("delay", 0f);
        t.realTime = t.args["ignoretimescale"] is bool && (bool)t.args["ignoretimescale"];
        object e = t.args["easetype"];
        if (e == null || !Enum.TryParse(e.ToString(), true, out t.ease))
        {
            t.ease = EaseType.easeOutExpo;
        }
        string lt = ("" + t.args["looptype"]).ToLowerInvariant();
        t.loop = lt == "loop" ? 1 : lt == "pingpong" ? 2 : 0;
        if (t.elapsed >= 0f && t.time <= 0f)
        {
            t.Begin();
            t.Apply(1f);
        }
    }

    float Float(string key, float def)
    {
        return args[key] == null ? def : Convert.ToSingle(args[key]);
    }

    static object Num(object o)
    {
        return o is IConvertible && !(o is string) ? Convert.ToSingle(o) : o;
    }

    void Dispose()
    {
        stopped = true;
        Destroy(this);
    }

    void Update()
    {
        if (stopped)
        {
            return;
        }
        elapsed += realTime ? Time.unscaledDeltaTime : Time.deltaTime;
        if (elapsed < 0f)
        {
            return;
        }
        if (!started)
        {
            Begin();
            Apply(reverse ? 1f : 0f); // iTween's first update reports the start value
        }
        if (elapsed < time)
        {
            Apply(reverse ? 1f - elapsed / time : elapsed / time);
            return;
        }
        Apply(reverse ? 0f : 1f);
        if (loop == 0)
        {
            Dispose();
        }
        else
        {
            elapsed = 0f;
            reverse = loop == 2 && !reverse;
        }
        Callback("oncomplete", args["oncompleteparams"]);
    }

    void Begin()
    {
        started = true;
        Transform tr = transform;
        foreach (var o in tr.GetComponentsInChildren<iTween>(true))
        {
            if (o != this && o.gameObject == gameObject && o.type == type && type != "value" && o.started && !o.stopped)
            {
                if (type == "punchscale")
                {
                    start = o.start;
                    punchKept = true;
                }
                o.Dispose();
            }
        }
        switch (type)
        {
            case "value":
                from = Num(args["from"]);
                to = Num(args["to"]);
                break;
            case "move":
                start = tr.position;
                if (args["path"] is Vector3[])
                {
                    var l = new List<Vector3>((Vector3[])args["path"]);
                    if (l.Count == 0 || l[0] != start)
                    {
                        l.Insert(0, start);
                    }
                    if (l.Count == 1)
                    {
                        l.Add(start);
                    }
                    int n = l.Count;
                    l.Insert(0, l[0] + (l[0] - l[1]));
                    l.Add(l[n] + (l[n] - l[n - 1]));
                    path = l.ToArray();
                }
                else
                {
                    end = (Vector3)args["position"];
                }
                break;
            case "moveadd":
                start = tr.position;
                end = start + new Vector3(Float("x", 0f), Float("y", 0f), Float("z", 0f));
                break;
            case "scale":
                start = tr.localScale;
                end = (Vector3)args["scale"];
                break;
            case "punchscale":
                if (!punchKept)
                {
                    start = tr.localScale;
                }
                end = (Vector3)args["amount"];
                break;
            case "fade":
                sprites = tr.GetComponentsInChildren<SpriteRenderer>(true);
                graphics = tr.GetComponentsInChildren<Graphic>(true);
                alphas = new float[sprites.Length + graphics.Length];
                for (int i = 0; i < sprites.Length; i++)
                {
                    alphas[i] = sprites[i].color.a;
                }
                for (int i = 0; i < graphics.Length; i++)
                {
                    alphas[sprites.Length + i] = graphics[i].color.a;
                }
                break;
        }
    }

    void Apply(float p)
    {
        float e = Ease(ease, p);
        object v = args["onupdateparams"];
        switch (type)
        {
            case "value":
                if (from is Color)
                {
                    v = e >= 1f ? (Color)to : (Color)from + ((Color)to - (Color)from) * e;
                }
                else if (from is Vector3)
                {
                    v = Lerp((Vector3)from, (Vector3)to, e);
                }
                else
                {
                    v = e >= 1f ? (float)to : (float)from + ((float)to - (float)from) * e;
                }
                break;
            case "move":
            case "moveadd":
                transform.position = path != null ? PathAt(e) : Lerp(start, end, e);
                break;
            case "scale":
                transform.localScale = Lerp(start, end, e);
                break;
            case "punchscale":
                transform.localScale = start + end * (Mathf.Sin(p * Mathf.PI * 4f) * (1f - p));
                break;
            case "fade":
                // Reads only alpha, default 0, and always includes children; iTween also accepts
                // amount for the target alpha and an includechildren flag, both ignored here.
                float alpha = Float("alpha", 0f);
                for (int i = 0; i < sprites.Length; i++)
                {
                    Color c = sprites[i].color;
                    c.a = e >= 1f ? alpha : alphas[i] + (alpha - alphas[i]) * e;
                    sprites[i].color = c;
                }
                for (int i = 0; i < graphics.Length; i++)
                {
                    Color c = graphics[i].color;
                    float a0 = alphas[sprites.Length + i];
                    c.a = e >= 1f ? alpha : a0 + (alpha - a0) * e;
                    graphics[i].color = c;
                }
                break;
        }
        Callback("onupdate", v);
    }

    void Callback(string key, object param)
    {
        var method = args[key] as string;
        if (string.IsNullOrEmpty(method))
        {
            return;
        }
        var target = args[key + "target"] as GameObject;
        if (target == null)
        {
            target = gameObject;
        }
        target.SendMessage(method, param, SendMessageOptions.DontRequireReceiver);
    }

    static Vector3 Lerp(Vector3 a, Vector3 b, float t)
    {
        return t >= 1f ? b : a + (b - a) * t;
    }

    Vector3 PathAt(float t)
    {
        int n = path.Length - 3;
        if (t >= 1f)
        {
            return path[n + 1];
        }
        int i = Mathf.Min((int)(t * n), n - 1);
        float u = t * n - i;
        Vector3 a = path[i], b = path[i + 1], c = path[i + 2], d = path[i + 3];
        return b + (c - a) * (0.5f * u) + (a * 2f - b * 5f + c * 4f - d) * (0.5f * u * u) + (b * 3f - a - c * 3f + d) * (0.5f * u * u * u);
    }

    static float Ease(EaseType type, float t)
    {
        if (type == EaseType.linear || t <= 0f || t >= 1f)
        {
            return t;
        }
        string n = type.ToString();
        if (n.StartsWith("easeInOut"))
        {
            n = n.Substring(9);
            return t < 0.5f ? EaseIn(n, 2f * t) / 2f : 1f - EaseIn(n, 2f - 2f * t) / 2f;
        }
        if (n.StartsWith("easeOut"))
        {
            return 1f - EaseIn(n.Substring(7), 1f - t);
        }
        return EaseIn(n.Substring(6), t);
    }

    static float EaseIn(string curve, float t)
    {
        switch (curve)
        {
            case "Quad": return t * t;
            case "Cubic": return t * t * t;
            case "Sine": return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case "Expo": return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
        }
        // Bounce in: the mirrored out-bounce, four parabolas of half-width h centred at o / 2.75.
        t = 1f - t;
        float o = t < 1f / 2.75f ? 0f : t < 2f / 2.75f ? 1.5f : t < 2.5f / 2.75f ? 2.25f : 2.625f;
        float h = (3f - o) / 8.25f;
        t -= o / 2.75f;
        return 7.5625f * (h * h - t * t);
    }
}
