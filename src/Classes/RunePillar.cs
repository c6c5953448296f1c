/*
 * A ResourceRepairable paired with a RuneButton that cannot be advanced by clicks. It changes only
 * through calls such as RuneButton's SendMessageSetState(1).
 */
using UnityEngine;

namespace Game.Classes
{
	public class RunePillar : ResourceRepairable
	{
	    public RuneButton Button;

	    public override void OnInputEnter()
        {
            
            base.OnInputEnter();
        }

        public override void OnInputExit()
        {
            
            base.OnInputExit();
        }

        /// <summary>
        /// Left empty so that clicks never reach the base handler.
        /// </summary>
        public override void OnInputDown()
        {
            
        }

        public override void OnLevelIncrease()
        {
            base.OnLevelIncrease();
           
        }

        public override void OnTaskFinished()
        {
            base.OnTaskFinished();
            
        }
    }
}
