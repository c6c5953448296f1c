// Stand-in for PlayMaker's built-in SendMessage action and its FunctionCall (the plugin is not available here).
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class FunctionCall
    {
        public string FunctionName;
    }
}

namespace HutongGames.PlayMaker.Actions
{
    public class SendMessage : FsmStateAction
    {
        public FsmOwnerDefault gameObject;
        public FunctionCall functionCall;

        public override void OnEnter()
        {
            Fsm.GetOwnerDefaultTarget(gameObject).SendMessage(functionCall.FunctionName, SendMessageOptions.DontRequireReceiver);
            Finish();
        }
    }
}
