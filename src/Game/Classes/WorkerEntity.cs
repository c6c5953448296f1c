/*
 * Drives a worker character by queuing chains of small tasks on its brain: finding its home,
 * walking to a job, working, carrying produce back, fleeing when scared, and reacting to a level
 * win. Each chain switches workerStatus between BUSY and FREE through function steps, and that
 * flag picks run or walk speed, the animator's free_mode and which movement effects show.
 * currentTask is the job these paths share: StartTask sets it, while completion, cancellation,
 * scaring and release clear it. StartTask does nothing until canWorkerWork is set, either by
 * OnHeroesTeleported or by ReleaseWorker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Classes;
using Game.Classes.CharacterActions;
using Game.Services;
using uFrame.Kernel;
using UnityEngine;
using UniRx;
using Random = System.Random;

namespace Game.Classes {
public class WorkerEntity : CharacterEntity
{
	public enum eWorkerStatus
	{
		FREE,
		BUSY
	}

	public enum eWorkerType
	{
		WORKER,
		SMALLBROTHER,
		BIGBROTHER,
		HEIMDALL
	}

	//Human configs
	public int ResourceMaxCarryCount = 5;
	/// <summary>
	/// Speed used by FREE workers; LoadConfig overwrites this and runSpeed from the global settings
	/// section, and busy workers use runSpeed.
	/// </summary>
	public float walkSpeed = 1f;
	public float runSpeed = 2f;
	/// <summary>
	/// Scales both walk and run speed, and becomes the animator speed, while the RUN_FAST spell
	/// runs.
	/// </summary>
	private float spellRunFastMultiplier = 1.5f;
	/// <summary>
	/// Returned as the interaction speed while WORK_FAST runs, replacing the base value rather than
	/// multiplying it.
	/// </summary>
	private float spellWorkFastMultiplier = 2f;

	public SpellService spellService;

	public SpriteRenderer miscShadow;

	/// <summary>
	/// Building the worker enters and returns to; when it is unset at load, FindHome fills it with
	/// the scene's MainBuilding at slot 0.
	/// </summary>
	public LivingBuilding home;
	public int homeSlot;

	/// <summary>
	/// While true, a scare is deferred through DelayedScare, and RUN_FAST speeds up the animator
	/// even when the mover is not moving.
	/// </summary>
	public bool isOnLadder = false;

	public string ScareSound;
	
	private Animator animator;

	/// <summary>
	/// StartTask ignores new jobs while this is false.
	/// </summary>
	public bool canWorkerWork;
	
	public bool InHome;
	public eWorkerType workerType = eWorkerType.WORKER;
	/// <summary>
	/// Starts BUSY, so a freshly spawned worker moves at run speed until its home chain ends with
	/// FREE.
	/// </summary>
	public eWorkerStatus workerStatus = eWorkerStatus.BUSY;
	private Task currentTask;
	
	/// <summary>
	/// Null or the resources currently carried; IsCarryingAnything treats null and an empty array
	/// alike.
	/// </summary>
	private Resource[] resourceBag;
	
	public SpriteRenderer spriteRenderer;
	public FXEntity fx_Walk;
	public FXEntity fx_Run;
	public FXEntity fx_Aura;
	public GameObject AfraidEffect;
	/// <summary>
	/// Set when a scare arrives while on a ladder; each ScareWorker call clears it first.
	/// </summary>
	[HideInInspector]
	public bool DelayedScare;

	public WorkerEntity() {
	}

	public override void Awake()
	{
		base.Awake();

		// The shadow child is optional, and miscShadow stays unset when no Misc_Shadow child
		// exists.
		var shadowTransform = transform.FindChild("Misc_Shadow");
		if (shadowTransform != null)
		{
			miscShadow = shadowTransform.GetComponent<SpriteRenderer>();
		}

		this.spriteRenderer = GetComponent<SpriteRenderer>();
		// Hidden at start; ScareWorker shows it and EnterHome hides it again.
		if (this.AfraidEffect != null) {
			this.AfraidEffect.SetActive(false);
		}
	}

	
	protected override void OnDestroy() 
	{
		base.OnDestroy();
	}

	public override void KernelLoaded()
	{
		base.KernelLoaded();
		animator = GetComponent<Animator>();
		spellService = uFrameKernel.Container.Resolve<SpellService>();

		// RUN_FAST changes what GetWalkSpeed and GetRunSpeed return, so the mover is told to
		// recompute its speed; other spell types are ignored here.
		this.OnEvent<OnSpellStartedEvent>().Subscribe(x => {
			if (x.spellType == eSpellType.RUN_FAST) {
				mover.UpdateSpeed();
			}
		});

		this.OnEvent<OnSpellStoppedEvent>().Subscribe(x => {
			if (x.spellType == eSpellType.RUN_FAST) {
				mover.UpdateSpeed();
			}
		});

		this.OnEvent<LevelGameWin>().Subscribe(x => {
			// Unity cannot start a coroutine on an inactive object, so deactivated workers skip
			// the win sequence.
			if (gameObject.activeSelf) {
				StartCoroutine(OnLevelWin());
			}
		});

		// A worker placed without a home goes to find one as soon as the kernel is loaded.
		if (home == null)
			FindHome();

		this.OnEvent<OnHeroesTeleported>().Subscribe(x => canWorkerWork = true);
	}

	/// <summary>
	/// Needs a MainBuilding in the scene, because its gameObject is used straight away. Status
	/// stays BUSY through the whole chain: wait for a path, dance for 2.5 seconds, walk to slot 0,
	/// register through RegisterWorkerCmd, enter, and only then become FREE.
	/// </summary>
	public virtual void FindHome()
	{
		workerStatus = eWorkerStatus.BUSY;
		MainBuilding home = FindObjectOfType(typeof(MainBuilding)) as MainBuilding;
		this.home = home;
		homeSlot = 0;

		brain.PushTask(new CharacterTaskWaitForPath(home.gameObject));
		
		brain.PushTask(new CharacterFunctionTask(character =>
		{
			Animator anim = character.GetComponent<Animator>();
			anim.SetBool("dancing", true);
		}));

		brain.PushTask(new CharacterTaskTimeout(2.5f));

		brain.PushTask(new CharacterFunctionTask(character =>
		{
			Animator anim = character.GetComponent<Animator>();
			anim.SetBool("dancing", false);
		}));

		

		brain.PushTask(new CharacterTaskMoveTo(home.GetGameObject(), homeSlot));
		brain.PushTask(new CharacterFunctionTask((CharacterEntity character) =>
		{
			var cmd = new RegisterWorkerCmd();
			cmd.worker = character.GetComponent<WorkerEntity>();
			Publish(cmd);
		}));

		brain.PushTask(new CharacterTaskEnterHome());
		brain.PushTask(new CharacterFunctionTask((CharacterEntity character) =>
		{
			var realCharacter = character as WorkerEntity;
			realCharacter.workerStatus = eWorkerStatus.FREE;
		}));
	}
	
	/// <summary>
	/// Hides the worker, clears its brain and mover, and hands any current job back as pending with
	/// its marker hidden. With no current job, workerStatus is left as it was.
	/// </summary>
	public void ReleaseWorker()
	{
		gameObject.SetActive(false);
		canWorkerWork = true;
		ResetBrain();
		if (currentTask != null)
		{
			{
				HideTaskMarkerCmd hideTaskMarkerCmd = new HideTaskMarkerCmd();
				hideTaskMarkerCmd.target = currentTask.target;
				Publish(hideTaskMarkerCmd);
			}
			currentTask.Pending();
			workerStatus = eWorkerStatus.FREE;
			currentTask = null;
		}
	}

	/// <summary>
	/// Ignored while the afraid effect is already showing, and deferred while on a ladder.
	/// Otherwise it publishes a cancel for the current job with no achievement and drops the brain
	/// and the carried bag without delivering it. The worker then runs home BUSY, ends FREE, and
	/// one ENEMY_SCARE_WORKER is counted.
	/// </summary>
	public void ScareWorker()
	{
		this.DelayedScare = false;

		if (AfraidEffect != null && AfraidEffect.activeSelf) {
			return;
		}

		if (isOnLadder) {
			this.DelayedScare = true;
			return;
		}

		SoundManager service = SoundManager.GetInstance();
		if (!string.IsNullOrEmpty(ScareSound) && service != null)
		{
			service.PlaySound(transform.position, ScareSound, false);
		}

		if (currentTask != null)
		{
			CancelTaskCmd cancelCommand = new CancelTaskCmd();
			cancelCommand.taskTarget = currentTask.target;
			cancelCommand.sendAchievement = false;
			Publish(cancelCommand);
		}

		currentTask = null;
		brain.Reset();
		resourceBag = null;
		// Refreshes free_mode and have_bag right away, since the bag has just been emptied.
		ProcessAnimatorParameters();
		
		// BUSY makes GetCurrentSpeed use run speed for the trip home.
		brain.PushTask(new CharacterFunctionTask(character =>
		{
			var realCharacter = character as WorkerEntity;
			realCharacter.workerStatus = eWorkerStatus.BUSY;
		}));

		brain.PushTask(new CharacterTaskReturnHome());
		
		brain.PushTask(new CharacterFunctionTask((CharacterEntity character) =>
		{
			var realCharacter = character as WorkerEntity;
			realCharacter.workerStatus = eWorkerStatus.FREE;
		}));

		if (AfraidEffect != null) {
			AfraidEffect.SetActive(true);
			AfraidEffect.GetComponent<Animator>().SetBool("afraid", true);
		}

		AchievementCounterEvent achEv = new AchievementCounterEvent();
		achEv.ev = "ENEMY_SCARE_WORKER";
		achEv.count = 1;
		Publish(achEv);
	}

	/// <summary>
	/// Waits one frame, clears the brain and lets non-WORKER types leave home first. With no
	/// SpecialResourceEntity whose guid is exitmarker, every worker just dances FREE. Otherwise
	/// ordinary workers cancel their job and walk home, while the other types may run to the exit.
	/// </summary>
	public virtual IEnumerator OnLevelWin()
	{
		FinalEntity finalObject = FindObjectOfType(typeof(FinalEntity)) as FinalEntity;
		yield return null;
		ResetBrain();
		if (workerType != eWorkerType.WORKER)
		{
			brain.PushTask(new CharacterTaskExitHome());
		}

		var exitObject = FindObjectsOfType(typeof(SpecialResourceEntity)).Cast<SpecialResourceEntity>().Where(x => x.guid == "exitmarker").FirstOrDefault();
		if (exitObject == null)
		{
			brain.PushTask(new CharacterFunctionTask(character =>
			{
				var realCharacter = character as WorkerEntity;
				realCharacter.workerStatus = eWorkerStatus.FREE;
				var anim = character.GetComponent<Animator>();
				anim.SetBool("action", false);
				anim.SetBool("dancing", true);
			}));
		}
		else
		{
			MainBuilding home = FindObjectOfType(typeof(MainBuilding)) as MainBuilding;
			if (workerType != eWorkerType.WORKER)
			{
				// A positive finalDurationBeforeWin delays only the non-WORKER types.
				if (finalObject != null && finalObject.finalDurationBeforeWin > 0f)
				{
					yield return new WaitForSeconds(finalObject.finalDurationBeforeWin);
				}

				var cmd = new PathRequestEvent()
				{
					from = home.gameObject,
					to = exitObject.gameObject,
				};
				// cmd.result is read right after Publish; if it is null, invalid or blocked, this
				// worker stays where it is.
				Publish(cmd);

				// Raises the base run speed to 3; with RUN_FAST active and a 1.5 multiplier, that
				// gives 4.5 before speedCoef.
				runSpeed = 3f;
				spellService = uFrameKernel.Container.Resolve<SpellService>();
				if (spellService != null)
				{
					spellService.StartSpell(eSpellType.RUN_FAST, 1f, false);
				}

				bool exitReachable = false;
				if (cmd.result != null && cmd.result.IsValid() && !cmd.result.IsBlocked())
				{
					exitReachable = true;
				}

				if (exitReachable)
				{
					workerStatus = eWorkerStatus.BUSY;
					currentTask = new Task(exitObject, 1);
					brain.PushTask(new CharacterTaskMoveTo(exitObject.gameObject));
					// Queued after the move, so the job is cancelled and this component disabled
					// only when the worker reaches the exit.
					KillWorkersTasks(true);
				}
			} else {
				KillWorkersTasks(false);
				workerStatus = eWorkerStatus.BUSY;
				currentTask = new Task(home, 1);
				brain.PushTask(new CharacterTaskMoveTo(home.gameObject));
				brain.PushTask(new CharacterTaskEnterHome());

				brain.PushTask(new CharacterFunctionTask((CharacterEntity character) =>
				{
					workerStatus = eWorkerStatus.FREE;
					this.enabled = false;
				}));
			}
		}
	}

	/// <summary>
	/// Queues a step that cancels whatever currentTask holds when the step runs, not when it is
	/// queued. The step also clears the action animation flag, and it disables this component if
	/// deactivated is true.
	/// </summary>
	private void KillWorkersTasks(bool deactivated = false) {
		brain.PushTask(new CharacterFunctionTask((CharacterEntity character) =>
		{
			if (this.currentTask != null) {
				this.currentTask.Cancelled();
			}

			var anim = character.GetComponent<Animator>();
			anim.SetBool("action", false);

			if (deactivated) {
				this.enabled = false;
			}
		}));
	}

	/// <summary>
	/// The second argument of each getter matches the field's initial value.
	/// </summary>
	public override void LoadConfig()
	{
		base.LoadConfig();
		walkSpeed = ConfigDatabase.instance.GetSection("globalsettings", "global").GetFloat("worker.walkspeed", 1f);
		runSpeed = ConfigDatabase.instance.GetSection("globalsettings", "global").GetFloat("worker.runspeed", 2f);
		spellRunFastMultiplier = ConfigDatabase.instance.GetSection("globalsettings", "global").GetFloat("spell.run_fast.multiplier", 1.5f);
		spellWorkFastMultiplier = ConfigDatabase.instance.GetSection("globalsettings", "global").GetFloat("spell.work_fast.multiplier", 2f);
		ResourceMaxCarryCount = ConfigDatabase.instance.GetSection("globalsettings", "global").GetInt("worker.maxbagpiles", 5);
	}
	
	/// <summary>
	/// Does nothing unless canWorkerWork is set. Otherwise it replaces whatever the brain held and
	/// queues the whole job: a staggered start, leaving home, walking to the slot, waiting for
	/// co-workers, working and completing, then either carrying produce back or going home.
	/// </summary>
	public void StartTask(Task task)
	{
		if (canWorkerWork)
		{
			ResetBrain();
			workerStatus = eWorkerStatus.BUSY;
			currentTask = task;
			task.Preparing();
			
			// Staggers departures by half a second per slot: slot 0 leaves at once and slot 3
			// after 1.5 seconds.
			brain.PushTask(new CharacterTaskTimeout(task.slotIndex * 0.5f));
			brain.PushTask(new CharacterTaskExitHome());
			// A target that has a single worker is approached with slot -1 rather than the
			// worker's slot index.
			brain.PushTask(new CharacterTaskMoveTo(task.target.GetGameObject(), task.target.GetWorkerCount() == 1 ? -1 : task.slotIndex));

			brain.PushTask(new CharacterFunctionTask((CharacterEntity character) =>
			{
				WorkerEntity realCharacter = character as WorkerEntity;
				if (realCharacter != null)
				{
					// The job is read again when the step runs, and the step is skipped if the job
					// has been cleared in the meantime.
					Task realTask = realCharacter.GetCurrentTask();
					if (realTask != null)
					{
						realTask.WaitingOthers();
					}
				}
			}));
			brain.PushTask(new CharacterWaitOthersTask());

			brain.PushTask(new CharacterFunctionTask((CharacterEntity character) =>
			{
				WorkerEntity realCharacter = character as WorkerEntity;
				if (realCharacter != null)
				{
					Task realTask = realCharacter.GetCurrentTask();
					if (realTask != null)
					{
						realTask.Running();
					}
				}
			}));

			brain.PushTask(new CharacterInteractionTask());

			brain.PushTask(new CharacterFunctionTask((CharacterEntity character) =>
			{
				WorkerEntity realCharacter = character as WorkerEntity;
				if (realCharacter != null)
				{
					realCharacter.CompleteTask();
				}
			}));

			// Only slot 0 brings produce back. For a non-building target whose GetProduce is
			// non-empty, worker 0 returns the resources and goes home FREE; other slots and
			// building jobs go through FreeWorker.
			if (!(task.target is BaseBuilding) && task.target.GetProduce() != null && task.target.GetProduce().Length > 0 && task.slotIndex == 0)
			{
				brain.PushTask(new CharacterReturnResourcesTask());
				brain.PushTask(new CharacterFunctionTask((CharacterEntity character) =>
				{
					WorkerEntity realCharacter = character as WorkerEntity;
					if (realCharacter != null)
					{
						realCharacter.workerStatus = eWorkerStatus.FREE;
					}
				}));
				brain.PushTask(new CharacterTaskReturnHome());
			}
			else
			{
				FreeWorker();
			}
		}
	}

	/// <summary>
	/// Turns FREE at once, so the worker walks, then pauses two seconds before heading home.
	/// </summary>
	public void FreeWorker()
	{
		brain.PushTask(new CharacterFunctionTask((CharacterEntity character) =>
		{
			WorkerEntity realCharacter = character as WorkerEntity;
			realCharacter.workerStatus = eWorkerStatus.FREE;
		}));
		brain.PushTask(new CharacterTaskTimeout(2f));
		brain.PushTask(new CharacterTaskReturnHome());
	}
	
	public void ReturnHome()
	{
		brain.PushTask(new CharacterTaskReturnHome());
	}
	
	/// <summary>
	/// Clears the mover as well, so no path left from the old chain keeps moving the worker.
	/// </summary>
	public void ResetBrain()
	{
		brain.Reset();
		mover.Clear();
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		// Drops the job as soon as a restoreable resource has no work left: it publishes a cancel,
		// wipes the chain and walks home through FreeWorker.
		if (currentTask != null && currentTask.target is ResourceRestoreable && !(currentTask.target as ResourceRestoreable).IsWorkAvailable())
		{
			CancelTaskCmd cancelCommand = new CancelTaskCmd();
			cancelCommand.taskTarget = currentTask.target;
			Publish(cancelCommand);

			this.ResetBrain();
			FreeWorker();
			currentTask = null;
		}

		ProcessAnimatorParameters();
		ProcessMovingFX();
	}

	/// <summary>
	/// Under RUN_FAST and while moving, FREE workers show the walk trail and BUSY ones the run
	/// trail. The aura shows while BAG_BONUS runs for a worker that is not free and carries
	/// something. Each effect starts only if it is not emitting and stops only if it is, so calling
	/// this every frame does not restart it.
	/// </summary>
	public void ProcessMovingFX()
	{
		var walkFxState = false;
		var runFxState = false;
		var brotherWalkFXState = false;
		var auraFxState = false;

		if (fx_Walk != null && fx_Run != null && spellService.IsSpellRunning(eSpellType.RUN_FAST) && mover.IsMoving())
		{
			if (workerStatus == eWorkerStatus.FREE)
			{
				walkFxState = true;
			}
			else
			{
				runFxState = true;
			}
		}

		if (fx_Aura != null && spellService.IsSpellRunning(eSpellType.BAG_BONUS) && !IsFree() && resourceBag != null && resourceBag.Length > 0) {
			auraFxState = true;
		}

		if (auraFxState) {
			if (!fx_Aura.IsEmissionEnabled()) {
				fx_Aura.StartEmission();
			}
		} else if (fx_Aura != null && fx_Aura.IsEmissionEnabled()) {
			fx_Aura.StopEmission();
		}

		if (walkFxState)
		{
			if (!fx_Walk.IsEmissionEnabled())
			{
				fx_Walk.StartEmission();
			}
		} else if (fx_Walk != null && fx_Walk.IsEmissionEnabled())
		{
			fx_Walk.StopEmission();
		}

		if (runFxState)
		{
			if (!fx_Run.IsEmissionEnabled())
			{
				fx_Run.StartEmission();
			}
		} else if (fx_Run != null && fx_Run.IsEmissionEnabled())
		{
			fx_Run.StopEmission();
		}
	}

	protected virtual void ProcessAnimatorParameters()
	{
		// have_bag is passed as a float, 1 when carrying and 0 otherwise.
		animator.SetBool("free_mode", workerStatus == eWorkerStatus.FREE);
		animator.SetFloat("have_bag", IsCarryingAnything() ? 1 : 0);
	}
	
	public Task GetCurrentTask()
	{
		return currentTask;
	}

	public virtual void CancelTask()
	{
		StartCoroutine(_WaitForCancel());
	}

	/// <summary>
	/// A paused mover counts as not free even when the status is FREE.
	/// </summary>
	public bool IsFree()
	{
		return workerStatus == eWorkerStatus.FREE && mover != null && !mover.IsPaused();
	}

	/// <summary>
	/// Waits frame by frame while the mover is paused, then drops the chain and the job and sends
	/// the worker home FREE; unlike ScareWorker, it publishes no cancel.
	/// </summary>
	public IEnumerator _WaitForCancel()
	{
		while(mover.IsPaused())
			yield return null;

		ResetBrain();
		currentTask = null;
		workerStatus = eWorkerStatus.FREE;
		brain.PushTask(new CharacterTaskReturnHome());
	}

	/// <summary>
	/// Expects a current job; the StartTask chain calls this after its interaction step.
	/// </summary>
	public virtual void CompleteTask()
	{
		currentTask.Complete();
		currentTask = null;
	}

	public Resource[] GetResourceBag()
	{
		return resourceBag;
	}
	
	public void SetCarrying(Resource[] resources)
	{
		// Stores the array reference itself, not a copy.
		resourceBag = resources;
		if (IsCarryingAnything())
		{
		}
	}

	public bool IsCarryingAnything()
	{
		return resourceBag != null && resourceBag.Length > 0;
	}

	/// <summary>
	/// Only WORKER types show floating resource icons at home's hint position, so home must be set
	/// for them. Every non-empty bag is published through PushResourcesCmd as a player achievement
	/// and plays put_resource, and the bag ends up null either way.
	/// </summary>
	public void DropBag()
	{
		if (IsCarryingAnything())
		{
			if (workerType == eWorkerType.WORKER)
			{
				ShowFloatResources showCmd = new ShowFloatResources();
				showCmd.resources = resourceBag;
				showCmd.position = home.GetHintPosition();
				showCmd.visibleIcon = true;
				Publish(showCmd);
			}


			PushResourcesCmd cmd = new PushResourcesCmd();
			cmd.resources = resourceBag;
			cmd.isPlayerAchievement = true;
			Publish(cmd);

			SoundManager service = SoundManager.GetInstance();
			service.PlaySound(transform.position, "put_resource", false);
		}
		resourceBag = null;
	}

	public bool HaveTask()
	{
		return this.currentTask != null;
	}

	/// <summary>
	/// FREE workers walk and busy ones run.
	/// </summary>
	public override float GetCurrentSpeed()
	{
		return workerStatus == eWorkerStatus.FREE ? GetWalkSpeed() : GetRunSpeed();
	}
	
	/// <summary>
	/// Example: walkSpeed 1 with a 1.5 multiplier gives 1.5 under RUN_FAST, times speedCoef.
	/// </summary>
	public virtual float GetWalkSpeed()
	{
		if (spellService != null && spellService.IsSpellRunning(eSpellType.RUN_FAST)) {
			return walkSpeed * spellRunFastMultiplier * speedCoef;
		}

		return walkSpeed * speedCoef;
	}

	public virtual float GetRunSpeed()
	{
		if (spellService != null && spellService.IsSpellRunning(eSpellType.RUN_FAST)) {
			return runSpeed * spellRunFastMultiplier * speedCoef;
		}

		return runSpeed * speedCoef;
	}
	
	/// <summary>
	/// Checks in order. RUN_FAST while moving or on a ladder returns the spell multiplier, a BUSY
	/// worker inside a CharacterInteractionTask gets the interaction speed, and anything else gets
	/// the base value.
	/// </summary>
	public override float GetAnimatorSpeed() {

		if (mover.IsMoving() || isOnLadder) {
			if (spellService != null && spellService.IsSpellRunning(eSpellType.RUN_FAST))
			{
				return spellRunFastMultiplier;
			}
		}
		
		if (workerStatus != eWorkerStatus.FREE) {
			if (brain.GetCurrentTask() is CharacterInteractionTask) {
				return GetInteractionSpeed();
			}
		}
		

		return base.GetAnimatorSpeed();
	}

	public override float GetInteractionSpeed()
	{
		if (spellService != null && spellService.IsSpellRunning(eSpellType.WORK_FAST))
		{
			return spellWorkFastMultiplier;
		}

		return base.GetInteractionSpeed();
	}

	/// <summary>
	/// InHome becomes true even when home is null, but only with a home set is the worker handed
	/// over, the afraid effect cleared and its SpriteRenderers toggled off.
	/// </summary>
	public void EnterHome()
	{
		if (home != null) {
			home.EnterWorker(this);
			if (AfraidEffect != null) {
				AfraidEffect.GetComponent<Animator>().SetBool("afraid", false);
				AfraidEffect.SetActive(false);
			}

			gameObject.ToggleComponents<SpriteRenderer>(false);
		}
		InHome = true;
	}

	public void ExitHome()
	{
		if (home != null) {
			home.ExitWorker(this);
			gameObject.ToggleComponents<SpriteRenderer>(true);
		}
		InHome = false;
	}

	/// <summary>
	/// Skins are animator layers: the currently heaviest layer is set to weight 0 and idx to 1. The
	/// animator is fetched here too, because this can run before KernelLoaded.
	/// </summary>
	public virtual void SetSkinIndex(int idx)
	{
		if (animator == null)
			animator = this.GetComponent<Animator>();
		animator.SetLayerWeight(GetSkinIndex(), 0);
		animator.SetLayerWeight(idx, 1);
	}

	/// <summary>
	/// Returns the heaviest layer; because of &lt;=, ties go to the later layer, so weights 1, 0, 1
	/// give 2 and all zeros give the last layer.
	/// </summary>
	public virtual int GetSkinIndex()
	{
		float maxWeight = float.MinValue;
		int result = 0;
		for (int i = 0; i < animator.layerCount; i++)
		{
			if (maxWeight <= animator.GetLayerWeight(i))
			{
				result = i;
				maxWeight = animator.GetLayerWeight(i);
			}
		}
		return result;
	}
}
}
