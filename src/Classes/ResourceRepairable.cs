/*
 * Shows a staged object whose child transforms act as levels, with exactly one child active to
 * match `level`. KernelLoaded collects the children before OnLevelInitialize shows the current
 * one. Each finished task runs LevelUp, which raises the level, swaps the visible child and
 * reloads the config under the new level key, and then publishes a LEVEL_UP goal event. Once no
 * next state is left, the base finish runs and highlighting is turned off. From then on, hover,
 * click, work availability and requirements all take their "nothing to do" path.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Services;
using UnityEngine;

namespace Game.Classes
{
	public class ResourceRepairable : ResourceMapEntity
	{
		/// <summary>
		/// Index of the active child in stateTransforms, and the number part of the config key.
		/// </summary>
		public int level;
		protected Transform[] stateTransforms;

		public override void Awake()
		{
			base.Awake();
			// Turns deactivateOnFinished off for this type; ResourceStepEntity turns it back on.
			deactivateOnFinished = false;
		}



		public override void KernelLoaded()
		{
			base.KernelLoaded();
			// States must be collected before OnLevelInitialize, because SetState indexes
			// stateTransforms.
			InitializeStates();
			OnLevelInitialize();
		}

		public override void OnPathLoaded()
		{
			base.OnPathLoaded();
			// disable for max level
			if (!IsHaveNextState())
			{
				// Calls the base finish directly, skipping this class's override, so a loaded
				// max-level object is closed without another LevelUp.
				base.OnTaskFinished();
				// disable highlight
				this.gameObject.SendMessage("DisableHighlighting", SendMessageOptions.DontRequireReceiver);
			}
		}

		protected virtual bool IsHaveNextState()
		{
			if (stateTransforms == null)
			{
				return false;
			}
			// The last child is the final level: with 4 children, levels 0 to 2 have a next state
			// and level 3 does not.
			return level < stateTransforms.Length - 1;
		}

		public override bool IsWorkAvailable()
		{
			return IsHaveNextState() && base.IsWorkAvailable();
		}

		public override void OnInputEnter()
		{
			if (IsWorkAvailable() || (!isEnabled && eventOnDisabled))
				base.OnInputEnter();

		}

		public override void OnInputExit()
		{
			
			if (IsHaveNextState()) { base.OnInputExit(); }
			
		}

		public virtual void OnLevelInitialize()
		{
			SetState(level);
		}

		public int GetStatesCount()
		{
			return stateTransforms.Length;
		}

		public virtual void SetState(int idx)
		{
			for (int i = 0; i < stateTransforms.Length; i++)
			{
				// Only the child at idx is shown; an idx outside the array hides every child.
				stateTransforms[i].gameObject.SetActive((i == idx));
			}
		}

		/// <summary>
		/// Jumps straight to a level and closes the object through the base finish, with no
		/// LevelUp, LEVEL_UP event or config reload.
		/// </summary>
		public void SendMessageSetState(int idx)
		{
			level = idx;
			SetState(idx);
			base.OnTaskFinished();
			// disable highlight
			this.gameObject.SendMessage("DisableHighlighting", SendMessageOptions.DontRequireReceiver);
		}

		public virtual void InitializeStates()
		{
			var listStates = new List<Transform>();
			var states = transform;
			// Uses a child named "states" as the container when one exists, and otherwise the
			// object's own children.
			if (states.FindChild("states"))
			{
				states = states.FindChild("states");
			}
			for (int i = 0; i < states.childCount; i++)
			{
				var child = states.GetChild(i);
				listStates.Add(child);
				listStates[i].gameObject.SetActive(false);
			}

			stateTransforms = listStates.ToArray();
		}

		public void ResetConfig()
		{
			_config = null;
		}

		public virtual void OnLevelIncrease()
		{
			SetState(level);
		}

		public virtual void LevelUp()
		{
			// The level goes up before UpdateConfig, so GetConfigKey already reads the new level.
			level++;
			OnLevelIncrease();
			UpdateConfig();
		}

		public void UpdateConfig()
		{
			ResetConfig();
			LoadConfig();
		}

		public override void OnTaskFinished()
		{
			// LevelUp comes first so that IsHaveNextState checks the raised level.
			LevelUp();

			if (!IsHaveNextState())
			{
				base.OnTaskFinished();
				// disable highlight
				this.gameObject.SendMessage("DisableHighlighting", SendMessageOptions.DontRequireReceiver);
			}

			// Send message to goal
			Publish(new GoalEventCmd() { ev = "LEVEL_UP", data = new object[] { guid } });

			if (fsm != null)
				fsm.SendEvent("ON_KEY_ADDED");
		}

		public override Resource[] GetRequire()
		{
			if (IsHaveNextState())
				return base.GetRequire();
			return new Resource[0];
		}

		public override void OnInputDown()
		{
			if (IsHaveNextState())
				base.OnInputDown();
		}

		public override string GetConfigKey(int overrideLevel = -1)
		{
			// For example, id "mill" at level 2 gives "mill__2"; an overrideLevel of 0 or more
			// replaces level.
			return id + "__" + (overrideLevel >= 0 ? overrideLevel : level).ToString();
		}
	}
}
