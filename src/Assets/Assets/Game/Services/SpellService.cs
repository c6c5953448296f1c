/*
 * Runs a level's spell system on the uFrame event bus: it reads up to three spell slots from the
 * level config, accumulates spell points over time, marks slots ready once enough points are
 * gathered, and runs started spells for a configured duration. Points come in from Update's timer
 * and from PushPointsEvent, are clamped to 0–100 by the Points setter, and are spent by
 * ResetSpells when a spell starts. currentSpells holds the configured slots in order and
 * runningSpells the active timed spells; StartSpellCmd indexes into currentSpells. The UI and
 * other systems learn of changes through the event classes declared alongside.
 */
using Game;
using Game.Classes;
using uFrame.Kernel;
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Linq;
using Game.Classes.Pool;
using Game.Components;
using uFrame.IOC;
using UniRx;

namespace Game.Services
{
    /// <summary>
    /// Published by StartSpell when a spell begins running.
    /// </summary>
    public class OnSpellStartedEvent
    {
        public eSpellType spellType;
    }

    /// <summary>
    /// Published by Update when a running spell's timeout drops below zero.
    /// </summary>
    public class OnSpellStoppedEvent
    {
        public eSpellType spellType;
    }

    public class SpellPauseEvent
    {
        public float pauseTime = 1.0f;
        public eSpellType spellType;
        public bool bonusSound = false;
        public bool sendAchievement = false;
    }

    /// <summary>
    /// Request to start a spell; index is a position in currentSpells and must point at a ready
    /// slot, or the request is ignored.
    /// </summary>
    public class StartSpellCmd
    {
        public eSpellType spellType;
        public int index;
    }

    /// <summary>
    /// Published by the Points setter on every assignment, carrying the clamped value.
    /// </summary>
    public class SpellPointsChanged
    {
        public float points;
    }

    /// <summary>
    /// Its points are added through the Points setter, so the sum is clamped to 0–100.
    /// </summary>
    public class PushPointsEvent
    {
        public float points;
    }
    
    [WBClassAlias("ss")]
    public class SpellService : SystemServiceMonoBehavior
    {
        /// <summary>
        /// One spell entry, used both as a configured slot (spellType, points cost, isReady) and as
        /// a running spell (timeout counting down from startTimeout).
        /// </summary>
        public class sSpellData
        {
            public eSpellType spellType;
            public float timeout;
            public float startTimeout;
            public bool isReady;
            public float points;
        }

        [Inject] public InputService inputService;
        
        [Inject] public LevelSettingsService settingsService;

        /// <summary>
        /// Raised by frame time in Update's main branch and capped at 100.
        /// </summary>
        public float powerValue = 0;
        /// <summary>
        /// Set whenever a spell starts; InitLevelBuffs resets it to false only when the level shows
        /// the spell bar.
        /// </summary>
        public bool isSpellUsed = true;
        public List<sSpellData> runningSpells = new List<sSpellData>();

        private List<sSpellData> currentSpells = new List<sSpellData>();
        private float _points;
        /// <summary>
        /// Every assignment clamps to 0–100 and publishes SpellPointsChanged, even when the value
        /// is unchanged; e.g. 95 plus 10 stores and publishes 100.
        /// </summary>
        public float Points
        {
            get
            {
                return _points;
            }
            set
            {
                _points = Mathf.Clamp(value, 0, 100);
                var evnt = new SpellPointsChanged();
                evnt.points = _points;
                Publish(evnt);
            }
        }

        public void Full()
        {
            Points = 100;
        }
        
        public override void Setup()
        {
            base.Setup();
            
            // A start request is honoured only when the slot exists and is ready; the spellType
            // carried in the command, not the slot's, is what gets started.
            OnEvent<StartSpellCmd>().Subscribe(x =>
            {
                if (currentSpells.Count > x.index && currentSpells[x.index].isReady)
                {
                    StartSpell(x.spellType);
                }
            });
            
            OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Loaded && x.SceneRoot is GameScene).Subscribe(x =>
            {
                InitLevelBuffs();
            });
            
            OnEvent<PushPointsEvent>().Subscribe(mEvent =>
            {
                Points += mEvent.points;
            });
            
            // Assigns the backing field directly, so no SpellPointsChanged is published during
            // setup.
            _points = 0;
            
            timer = 0;
        }
        
        //Инициализация спеллов на уровне
        private void InitLevelBuffs ()
        {
            // Runs for each loaded game scene; clearing first drops the previous level's slots.
            currentSpells.Clear();
            //Ложит в переменную string строку level config(вводили в Unity)
            string buffs = settingsService.levelConfig.GetString("baffs", string.Empty);
            //Ложиться массив строк по разделителю ","
            string[] buffsOnLevel = buffs.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);

            if (string.IsNullOrEmpty(buffs)) //Если нету строк (Пустой уровень), 
            {
                //Проходка от 0 до 3
                for (var i = 0; i < 3; i++)
                {
                    //Создаётся эвент на отключение спеллов
                    var evnt = new UISpellSlotDisableEvent();
                    evnt.index = i;
                    evnt.isActive = false;
                    Publish(evnt);
                }
            }

            // Slot index i follows the position in the config string, while currentSpells only
            // gains entries for enabled slots, so the two indices differ once an earlier slot is
            // disabled; e.g. "none,run_fast:30" disables slot 0 and puts RUN_FAST at currentSpells
            // index 0.
            for (var i = 0; i < buffsOnLevel.Length; i++)
            {
                //Проверка на размер массива (не более 3)                
                if (i < 3)
                {
                    //в переменную ложиться данные профиля пользователя
                    var profile = UserProfileManager.GetInstance().GetCurrentProfile(true);

                    //если строка баффов пустая, то значит баффов нету   
                    //если баффы есть, то происходит сравнение с заблокированными бафами
                    if (buffsOnLevel[i].Equals("none") || (profile != null && (profile.GetGameMode() == eGameMode.RELAX &&
                                                                              buffsOnLevel[i].Contains("freeze_time"))))
                    {
                        //Создаётся эвент на отключение спеллов

                        var mEvent = new UISpellSlotDisableEvent();
                        mEvent.index = i;
                        mEvent.isActive = false;
                        Publish(mEvent);
                    }
                    else
                    {
                        //Ложим строки с пометкой сообщения "screentap:15"
                        var parts = buffsOnLevel[i].Split(new char[] {':'}, StringSplitOptions.RemoveEmptyEntries);
                        // Each enabled entry must have the form name:points: without a colon
                        // parts[1] throws, an unknown name makes Enum.Parse throw, and an
                        // unparsable number leaves the cost at 0. For example "run_fast:30"
                        // becomes RUN_FAST costing 30.
                        float value = 0;
                        //Если там число, то парсим его. (15)
                        float.TryParse(parts[1], out value);
                            
                        //Создаём новый баф-спелл
                        currentSpells.Add(new sSpellData()
                        {
                            //Переводим строку в спелл баф линтом со значением строки "screentap"
                            spellType = (eSpellType) Enum.Parse(typeof(eSpellType), parts[0].ToUpper()),
                            isReady = false,
                            points = value

                        });

                        //создание ивента выставляющий иконки спеллов
                        var mEvent = new UISpellSlotDisableEvent();
                        mEvent.index = i;
                        mEvent.isActive = true;
                        Publish(mEvent);
                    }

                }
            }
            
            //Проходка по количеству баффов enum Spell, и события для переноса слотов спеллов, что бы иконки были в порядке.
            for (var i = 0; i < currentSpells.Count; i++)
            {
                // Republishes slot icons by currentSpells index, so enabled spells take positions
                // 0, 1, 2 without gaps.
                var evnt = new UISpellSlotPositionChange();
                evnt.index = i;
                evnt.points = currentSpells[i].points;
                evnt.type = currentSpells[i].spellType;
                Publish(evnt);
            }

            //Ложит в переменную hidespellbar статус. Необходимо ли показывать поинты собирания спелл баффов
            bool hideSpellBar = settingsService.levelConfig.GetBool("hidespellbar", false);
            //Если переменная hideSpellBar - не правда, и спеллы колекционировать нету смысла, так что закрывается.
            if (!hideSpellBar)
            {
                isSpellUsed = false;
            }
            
            //Создаётся эвент, закрывающий поинты колекционирования спелл баффов
            var emEvent = new UISpellPanelHideEvent();
            emEvent.hide = hideSpellBar;
            Publish(emEvent);
        }

        /// <summary>
        /// Starts a spell only if none of the same type is running, so repeated calls neither stack
        /// nor extend it. The duration comes from the global config key "spell.&lt;type in lower
        /// case&gt;.time", e.g. RUN_FAST reads "spell.run_fast.time", and falls back to
        /// defaultSpellTime seconds.
        /// </summary>
        public void StartSpell(eSpellType spellType, float defaultSpellTime = 1.0f, bool bonusSound = true, bool sendAchievement = true)
        {

            if (!IsSpellRunning(spellType))
            {
                isSpellUsed = true;
                if (sendAchievement)
                {
                    if (spellType == eSpellType.RUN_FAST)
                    {
                        Publish(new AchievementCounterEvent()
                        {
                            ev = "SPELL_SPEED",
                            count = 1
                        });
                    }

                    Publish(new AchievementCounterEvent()
                    {
                        ev = "SPELL_STARTED",
                        count = 1
                    });
                }

                var timeout = ConfigDatabase.instance.GetSection("globalsettings", "global").GetFloat("spell." + spellType.ToString().ToLower() + ".time", defaultSpellTime);
                runningSpells.Add(new sSpellData()
                {
                    spellType = spellType,
                    timeout = timeout,
                    startTimeout = timeout,
                });
                
                OnSpellStartedEvent mEvent = new OnSpellStartedEvent();
                mEvent.spellType = spellType;
                Publish(mEvent);

                // Spends the cost of the matching slot and marks it not ready; a spell type with
                // no slot costs nothing.
                ResetSpells(spellType);

              
                if (bonusSound)
                {
                    SoundManager.GetInstance().PlaySound("bonus_activate");
                }
            }
        }


        /// <summary>
        /// Seconds accumulated toward the next timed point award.
        /// </summary>
        private float timer;
	    public void Update () 
        {
            // Nothing runs until the kernel is loaded, and everything below runs only while
            // inputService.GetCurrentFrame() returns null.
            if(!uFrameKernel.IsKernelLoaded) return;

	        if (inputService.GetCurrentFrame() == null)
	        {
	            //Подсчет поинтов спеллов от времени
                timer += Time.deltaTime;
                // With both defaults one point is added each second, so an empty bar reaches 100
                // in about 100 seconds; resetting to 0 discards any overshoot past the step.
                if (timer >= ConfigDatabase.instance.GetSection("globalsettings", "global").GetFloat("spell.ui.time_step", 1f))
                {
                    timer = 0;
                    Points += ConfigDatabase.instance.GetSection("globalsettings", "global").GetFloat("spell.ui.points", 1f);
                }

                //Подсчет баффов
	            for (int i = 0; i < runningSpells.Count; i++)
	            {
	                // Counts each running spell down; the loop breaks after removing the first
	                // expired one, so at most one spell stops per frame and the entries after it
	                // skip this frame's decrement.
	                runningSpells[i].timeout -= Time.deltaTime;
	                if (runningSpells[i].timeout < 0)
	                {
	                    var type = runningSpells[i].spellType;
	                    runningSpells.RemoveAt(i);
	                    var e = new OnSpellStoppedEvent();
	                    e.spellType = type;
	                    Publish(e);
	                    break;
	                }
	            }

	            powerValue += Time.deltaTime;
	            
                if (powerValue > 100)
                {
                    powerValue = 100;
                }

                //Подсчет баффов на экране
	            for (int i = 0; i < currentSpells.Count; i++)
	            {
	                // Events go out only when readiness changes. A slot turning ready publishes
	                // UISpellSlotSetActiveEvent with isActive false and sends the PlayMaker event
	                // "AVAILABLE_" plus the type name, e.g. "AVAILABLE_RUN_FAST"; dropping below
	                // the cost publishes isActive true.
	                if (Points >= currentSpells[i].points && !currentSpells[i].isReady)
	                {
	                    currentSpells[i].isReady = true;
                        var evnt = new UISpellSlotSetActiveEvent();
	                    evnt.isActive = false;
	                    evnt.index = i;
	                   

	                    Publish(evnt);
                        base.GetComponent<PlayMakerFSM>().SendEvent("AVAILABLE_" + currentSpells[i].spellType);

	                }
	                else if (Points < currentSpells[i].points && currentSpells[i].isReady)
	                {
	                    currentSpells[i].isReady = false;
	                    var evnt = new UISpellSlotSetActiveEvent();
	                    evnt.isActive = true;
	                    evnt.index = i;
	                    Publish(evnt);
	                }
	
	              
	            }

	            //На дебаге проверка работы спеллов
                if (Input.GetKeyDown(KeyCode.Alpha1))
	            {
	                // Keys 1 to 3 publish a StartSpellCmd for the matching currentSpells slot; a
	                // missing slot returns from Update, which also skips the remaining key checks
	                // for that frame.
	                if (currentSpells.Count == 0)
	                {
	                    return;
	                }

	                StartSpellCmd cmd = new StartSpellCmd();
	                cmd.spellType = currentSpells[0].spellType;
	                cmd.index = 0;
	                Publish(cmd);
	            }
	            if (Input.GetKeyDown(KeyCode.Alpha2))
	            {
	                if (currentSpells.Count < 2)
	                {
	                    return;
	                }

	                StartSpellCmd cmd = new StartSpellCmd();
	                cmd.spellType = currentSpells[1].spellType;
	                cmd.index = 1;
	                Publish(cmd);
	            }
	            if (Input.GetKeyDown(KeyCode.Alpha3))
	            {
	                if (currentSpells.Count < 3)
	                {
	                    return;
	                }

	                StartSpellCmd cmd = new StartSpellCmd();
	                cmd.spellType = currentSpells[2].spellType;
	                cmd.index = 2;
	                Publish(cmd);
	            }
	        }
	    }

        /// <summary>
        /// Handles only the first slot of the given type and deducts its cost through the clamped
        /// setter; e.g. 40 points minus a cost of 30 leaves 10, and the slot stays not ready until
        /// points climb back to 30.
        /// </summary>
        private void ResetSpells(eSpellType spellType)
        {
            for (int i = 0; i < currentSpells.Count; i++)
            {
                if (spellType == currentSpells[i].spellType)
                {
                    Points -= currentSpells[i].points;
                    currentSpells[i].isReady = false;

                    var evnt = new UISpellSlotSetActiveEvent();
                    evnt.isActive = true;
                    evnt.index = i;
                    Publish(evnt);
                    break;
                }
            }
        }

        public bool IsSpellRunning(eSpellType spellType)
	    {
	        for (int i = 0; i < runningSpells.Count; i++)
	        {
	            if (runningSpells[i].spellType == spellType)
	            {
	                return true;
	            }
	        }

	        return false;
	    }

        /// <summary>
        /// Returns the remaining share of a running spell's duration, or -1 when none of that type
        /// runs or its start timeout is near zero; e.g. startTimeout 10 with timeout 4 gives 1 -
        /// 6/10 = 0.4.
        /// </summary>
        public float GetRunningSpellPercent(eSpellType spellType)
        {
            if (runningSpells == null || runningSpells.Count == 0 || runningSpells.All(x => x.spellType != spellType))
            {
                return -1;
            }

            for (int i = 0; i < runningSpells.Count; i++)
            {
                if (runningSpells[i].spellType == spellType && Math.Abs(runningSpells[i].startTimeout) > 0.0001f)
                {
                    return 1 - ((runningSpells[i].startTimeout - runningSpells[i].timeout) / runningSpells[i].startTimeout);
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the ready flag of the first slot of the type, or false when the level has no
        /// such slot.
        /// </summary>
        public bool IsAvailable(eSpellType spellType)
        {
            if (currentSpells == null || currentSpells.Count == 0 || currentSpells.All(x => x.spellType != spellType))
            {
                return false;
            }

            for (int i = 0; i < currentSpells.Count; i++)
            {
                if (currentSpells[i].spellType == spellType)
                {
                    return currentSpells[i].isReady;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries each slot in order; because StartSpell spends points, a later slot starts only if
        /// enough points remain after the earlier ones. A type that is already running is skipped
        /// by StartSpell without spending anything.
        /// </summary>
        public void TryUseAnySpell()
        {
            if (currentSpells != null)
            {
                for (int i = 0; i < currentSpells.Count; i++)
                {
                    if (currentSpells[i].isReady && Points >= currentSpells[i].points)
                    {
                        StartSpell(currentSpells[i].spellType);
                    }
                }
            }
        }
    }
}
