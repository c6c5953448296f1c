// Stand-in for PlayMaker's FSM variable types and attributes (the plugin is not available here).
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class FsmGameObject
    {
        public GameObject Value { get; set; }
    }

    public class FsmString
    {
        public string Value { get; set; }
    }

    public class FsmBool
    {
        public bool Value { get; set; }
    }

    public enum OwnerDefaultOption
    {
        UseOwner,
        SpecifyGameObject
    }

    public class FsmOwnerDefault
    {
        public OwnerDefaultOption OwnerOption;
        public FsmGameObject GameObject = new FsmGameObject();
    }

    public enum UIHint
    {
        Variable
    }

    public sealed class UIHintAttribute : Attribute
    {
        /// <summary>
        /// These stub attributes drop their argument, while PlayMaker's keep the hint and tooltip
        /// text for its editor.
        /// </summary>
        public UIHintAttribute(UIHint hint)
        {
        }
    }

    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text)
        {
        }
    }

    public sealed class RequiredFieldAttribute : Attribute
    {
    }
}
