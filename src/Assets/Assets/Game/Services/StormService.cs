using System.Collections;
using System.Collections.Generic;
using Game;
using Game.Services;
using UnityEngine;
using uFrame.Kernel;
using uFrame.IOC;
using UniRx;

namespace Assets.Game.Services
{
    public class StartSnowStormEvent
    {
        public int tapCount;
        public string type;
    }

    public class StopSnowStormEvent
    {
    }

    /// <summary>
    /// Сервис управления метелью
    /// </summary>
    public class StormService : SystemServiceMonoBehavior
    {
        [Inject]
        public InputService inputService;

        [Inject]
        public LevelSettingsService settingsService;

        /// <summary>
        /// Время до запуска метели на уровне
        /// </summary>
        private float firstStartTime;

        /// <summary>
        /// Минимальное время до повторного запуска метели
        /// </summary>
        private float minTimeRestart;

        /// <summary>
        /// Максимальное время до повторного запуска метели
        /// </summary>
        private float maxTimeRestart;

        /// <summary>
        /// Продолжительность метели на уровне
        /// </summary>
        private float duration;

        /// <summary>
        /// Время, прошедшее с последнего запуска или остановки метели
        /// </summary>
        private float timeout;
        
        /// <summary>
        /// Текущее время до перезапуска метели
        /// </summary>
        private float currentTimeRestart;

        /// <summary>
        /// Количество тапов необходимых для остановки метели
        /// </summary>
        private int tapCount;

        /// <summary>
        /// Включена ли метель на уровне
        /// </summary>
        private bool enabled;
            
        /// <summary>
        /// Был ли уже первый запуск метели
        /// </summary>
        private bool isFirstStartHasBeen;

        /// <summary>
        /// Идет метель или нет
        /// </summary>
        private bool snowStormRunning;

        /// <summary>
        /// Тип снегопада (обычный или буран)
        /// </summary>
        private string stormType;

        /// <summary>
        /// Эффект метели
        /// </summary>
        private string stormFx;

        public void Awake()
        {
            // Config values are read on each game scene load. enabled stays false until the first
            // such load, so Update does nothing before it.
            OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Loaded && x.SceneRoot is GameScene).Subscribe(x =>
            {
                InitConfigValues();
            });
        }

        public override void Setup()
        {
            base.Setup();

            isFirstStartHasBeen = false;
            snowStormRunning = false;
            timeout = 0f;
            currentTimeRestart = 0f;
        }

        /// <summary>
        /// Задает настойки метели для уровня из настроек уровня
        /// </summary>
        private void InitConfigValues()
        {
            // Storms are off unless the level config turns them on. All timings default to 0,
            // which starts the first storm on the first enabled frame.
            enabled = settingsService.levelConfig.GetBool("storm_service_enabled", false);
            tapCount = settingsService.levelConfig.GetInt("storm_service_tapcount", 0);
            firstStartTime = settingsService.levelConfig.GetFloat("storm_service_firststarttime", 0);
            minTimeRestart = settingsService.levelConfig.GetFloat("storm_service_mintimerestart", 0);
            maxTimeRestart = settingsService.levelConfig.GetFloat("storm_service_maxtimerestart", 0);
            duration = settingsService.levelConfig.GetFloat("storm_service_duration", 0);
            stormType = settingsService.levelConfig.GetString("storm_service_type", "snow");
            stormFx = settingsService.levelConfig.GetString("storm_service_fx", "fx-blizzard-storm");
        }
        
        public void Update()
        {
            if (!enabled || !uFrameKernel.IsKernelLoaded)
            {
                return;
            }
            
            // One counter serves both states. It measures time until the next start while idle,
            // and the storm's length while running.
            timeout += Time.deltaTime;

            if (!snowStormRunning)
            {
                if (!isFirstStartHasBeen)
                {
                    if (timeout >= firstStartTime)
                    {
                        StartSnowStorm();
                    }
                }
                else
                {
                    if (timeout >= currentTimeRestart)
                    {
                        StartSnowStorm();
                    }
                }
            }
            else
            {
                if (timeout >= duration)
                {
                    StopSnowStorm();
                }
            }
        }

        /// <summary>
        /// Запускает метель на уровне
        /// </summary>
        private void StartSnowStorm()
        {
            timeout = 0f;
            snowStormRunning = true;
            // Set on every start so that later restarts use currentTimeRestart instead of
            // firstStartTime.
            isFirstStartHasBeen = true;

            //Накладывает на экран эффект снегопада
            PlayFXCmd evt = new PlayFXCmd
            {
                fxName = stormFx,
                position = new Vector3(0, 0, 0),
                timeout = duration
            };

            Publish(evt);
            StartCoroutine(SendEvent());
        }

        /// <summary>
        /// Остановка снегопада, задает время до его следующего запуска.
        /// </summary>
        private void StopSnowStorm()
        {
            timeout = 0f;
            snowStormRunning = false;
            // A random delay between the two limits. With both left at 0, the next storm starts on
            // the following frame.
            currentTimeRestart = Random.Range(minTimeRestart, maxTimeRestart);

            // Needs a PlayMakerFSM on this object.
            GetComponent<PlayMakerFSM>().SendEvent("STORM_STOPPED");

            Publish(new StopSnowStormEvent());
        }

        /// <summary>
        /// Передает готовность метели, с задержкой 2 секунды.
        /// </summary>
        /// <returns></returns>
        private IEnumerator SendEvent()
        {
            yield return new WaitForSeconds(2);
            // If the storm ended within the 2-second delay, the start events are never sent, but
            // STORM_STOPPED still is.
            if (!snowStormRunning) yield break;

            GetComponent<PlayMakerFSM>().SendEvent("STORM_STARTED");

            Publish(
                new StartSnowStormEvent()
                {
                    tapCount = tapCount,
                    type = stormType,
                }
            );
        }
    }
}
