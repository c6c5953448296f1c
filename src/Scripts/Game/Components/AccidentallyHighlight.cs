/*
 * Sends PunchHighlight to the object at random intervals of 7 to 15 seconds, drawing a fresh
 * interval after each send.
 */
using System;
using UnityEngine;

namespace Game.Components {
public class AccidentallyHighlight : MonoBehaviour
{
    private const float min_timeout_c = 7f;
    private const float max_timeout_c = 15f;

    [HideInInspector]
    public float timeout;

    public AccidentallyHighlight() { }

	public void Awake()
    {
		timeout = UnityEngine.Random.Range(min_timeout_c, max_timeout_c);
	}

	public void Update()
    {
        timeout -= Time.deltaTime;
        if (timeout < 0)
        {
            gameObject.SendMessage("PunchHighlight");
            timeout = UnityEngine.Random.Range(min_timeout_c, max_timeout_c);
        }
    }
}
}
