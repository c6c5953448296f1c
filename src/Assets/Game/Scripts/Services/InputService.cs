/*
 * Polls the mouse each frame and sends clicks and hover to the 2D object under the pointer. A
 * stack of frame names models popups. With no popup open, a click is reported to callers that pass
 * no frame; with one open, it goes only to the caller naming the top frame. Update publishes hit
 * events and SendMessage calls for both buttons and tracks hover enter and exit. It also publishes
 * a SLEEP achievement counter after 30 seconds without a click.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using uFrame.Kernel;
using Game.Components;
using Game.Services;

namespace Game
{
    public class InputHitObjectEvent
    {
        public GameObject gameObject;
        public eInputType inputType;
    }

    public class InputService : SystemServiceMonoBehavior
    {
        /// <summary>
        /// Seconds since the last click of either button; Update resets it to zero on any click.
        /// </summary>
        private float noInputTimeout;
        /// <summary>
        /// The top entry is the popup that currently receives input.
        /// </summary>
        private Stack<string> frameStack = new Stack<string>(); // for pop ups 
        private GameObject currentObject; // for input

        public override void Setup()
        {
            base.Setup();
            frameStack.Clear();
        }

        public string GetCurrentFrame()
        {
            if (frameStack.Count > 0)
            {
                return frameStack.Peek();
            }
            return null;
        }

        public void Push(string frame)
        {
            frameStack.Push(frame);
        }

        public void Pop()
        {
            // Popping an empty Stack throws, so each Pop must follow a matching Push.
            frameStack.Pop();
        }

        public bool GetInputDown(string frame = null, eInputType inputType = eInputType.NORMAL)
        {
            // The enum value is used as the mouse button index. Example: with "shop" on top,
            // GetInputDown() is false, while GetInputDown("shop") is true on a click.
            return (frameStack.Count == 0 && frame == null ||
                frameStack.Count != 0 && frame == frameStack.Peek()) && Input.GetMouseButtonDown((int)inputType);
        }

        public Vector3 GetPointerPosition()
        {
            var pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // z is zeroed so the point lies on the 2D plane.
            pos.z = 0f;
            return pos;
        }

        public void Update()
        {
            if (uFrameKernel.IsKernelLoaded)
            {
                // No frame is passed, so clicks here are handled only while no popup is open.
                if (GetInputDown())
                {
                    var obj = GetObjectUnderMouse();
                    if (obj != null)
                    {
                        var hitEvent = new InputHitObjectEvent();
                        hitEvent.gameObject = obj;
                        hitEvent.inputType = eInputType.NORMAL;
                        Publish(hitEvent);
                        obj.SendMessage("OnInputDown", SendMessageOptions.DontRequireReceiver);
                    }
                    noInputTimeout = 0f;
                }

                if (GetInputDown(null, eInputType.ALTERNATE))
                {
                    var obj = GetObjectUnderMouse();
                    if (obj != null)
                    {
                        var hitEvent = new InputHitObjectEvent();
                        hitEvent.gameObject = obj;
                        hitEvent.inputType = eInputType.ALTERNATE;
                        Publish(hitEvent);
                        obj.SendMessage("OnInputDownAlternate", SendMessageOptions.DontRequireReceiver);
                    }
                    noInputTimeout = 0f;
                }

                GameObject newObj = null;
                // While a popup is open newObj stays null, so the hovered object gets OnInputExit.
                if (frameStack.Count == 0)
                {
                    newObj = GetObjectUnderMouse(); // for input
                }

                if (newObj != currentObject)
                {
                    if (currentObject != null)
                    {
                        currentObject.SendMessage("OnInputExit", SendMessageOptions.DontRequireReceiver);
                    }
                    currentObject = newObj;
                    if (currentObject != null)
                    {
                        currentObject.SendMessage("OnInputEnter", SendMessageOptions.DontRequireReceiver);
                    }
                }

                // Fires only on the frame the timer crosses 30, and only with no popup open.
                // Example: 29.99 + 0.02 fires, while the next frame starts at 30.01 and does not.
                // It fires once per idle stretch, since only a click resets the timer.
                if (noInputTimeout < 30f && noInputTimeout + Time.deltaTime >= 30f && GetCurrentFrame() == null)
                {
                    var evnt = new AchievementCounterEvent();
                    evnt.ev = "SLEEP";
                    Publish(evnt);
                }
                
                noInputTimeout += Time.deltaTime;
            }
        }

        /// <summary>
        /// A raycast with zero direction hits a collider that overlaps the point. A ProxyCollider
        /// redirects the result to its parent object. Returns null when there is no main camera or
        /// nothing is hit.
        /// </summary>
        public GameObject GetObjectUnder(Vector3 position)
        {
            if (Camera.main != null)
            {
                var hit = Physics2D.Raycast(position, Vector2.zero);
                if (hit.transform != null)
                {
                    ProxyCollider result = hit.transform.gameObject.GetComponent<ProxyCollider>();
                    if (result != null)
                    {
                        return result.parent;
                    }
                    else
                    {
                        return hit.transform.gameObject;
                    }
                }
            }
            return null;
        }

        public GameObject GetObjectUnderMouse()
        {
            if (Camera.main != null)
            {
                var mousePos = Input.mousePosition;

                var hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
                if (hit.transform != null)
                {
                    ProxyCollider result = hit.transform.gameObject.GetComponent<ProxyCollider>();
                    if (result != null)
                    {
                        return result.parent;
                    }
                    else
                    {
                        return hit.transform.gameObject;
                    }
                }
            }
            return null;
        }
    }
}
