/*
 * Spawns enemy prefabs on a PathData. After LevelGameStart a repeating timer creates up to
 * MaxUnitsNumber units, and each DestroyUnit schedules one replacement SpawnTime seconds later.
 * Live enemies are kept in m_Enemies so that, when this spawner's task finishes, it can stop
 * spawning and finish them all.
 */
using System;
using System.Collections.Generic;
using Game.Classes.Path;
using Game.Services;
using UniRx;
using UnityEngine;

namespace Game.Classes
{
    public class EnemySpawner : ResourceRepairable
    {
        //текущее количество юнитов
        int currentUnitNumber = 0;
        //текущее количество живых юнитов
        int currentAliveUnitNumber = 0;

        public bool Active = true;

        public bool StartWithSpawn = false;

        public int MaxUnitsNumber = 2;
        //время спавна в секундах            
        public float SpawnTime = 30;


        public GameObject EnemyPrefab;

        public PathData path;

        private HashSet<DynamicEnemy> m_Enemies = new HashSet<DynamicEnemy>();

        public override void Awake()
        {
            base.Awake();

            float firstSpawn = SpawnTime;

            if (StartWithSpawn)
                firstSpawn = 0;

            // Example: SpawnTime 30, StartWithSpawn true and MaxUnitsNumber 2 give spawns at 0 s
            // and 30 s. Every later tick returns early.
            this.OnEvent<LevelGameStart>().Subscribe(x =>
            {
                InvokeRepeating("SpawnFirstTimeUnit", firstSpawn, SpawnTime);
            });
        }

        void SpawnFirstTimeUnit()
        {
            if (currentUnitNumber == MaxUnitsNumber)
                return;
            // The slot is counted before SpawnUnit runs, so a tick while Active is false or
            // EnemyPrefab is null still uses up one first-time slot.
            currentUnitNumber++;
            SpawnUnit();
        }

        void PlanSpawn()
        {
            Invoke("SpawnUnit", SpawnTime);
        }

        //UNITY interface:
        private void SpawnUnit()
        {
            if (EnemyPrefab != null && Active == true)
            {
                GameObject go = GameObject.Instantiate(EnemyPrefab);
                var enemy = go.GetComponent<DynamicEnemy>();
                if (enemy != null)
                {
                    enemy.path = path;
                    enemy.home = this;
                    go.transform.position = path.PointStart.transform.position;
                    // Runs the enemy's service lookup and config load by hand, right after placing
                    // it at the path start.
                    enemy.KernelLoaded();
                    enemy.OnSceneLoaded();
                    currentAliveUnitNumber++;
                    m_Enemies.Add(enemy);
                }
                else
                {
                    GameObject.Destroy(go);
                }
            }
        }

        public void DestroyUnit(DynamicEnemy enemy)
        {
            GameObject.Destroy(enemy.gameObject);
            currentAliveUnitNumber--;

            PlanSpawn();
            m_Enemies.Remove(enemy);
        }

        public override void OnTaskFinished()
        {
            base.OnTaskFinished();

            // Set first so that any pending SpawnUnit invoke creates nothing.
            Active = false;

            foreach (var enemy in m_Enemies)
            {
                // Detached before finishing, so DynamicEnemy.OnTaskFinished destroys itself
                // directly instead of calling DestroyUnit. DestroyUnit would change m_Enemies
                // during this loop and schedule a respawn.
                enemy.home = null;

                // CancelTask()
                enemy.OnInputDownAlternate();
                enemy.OnTaskStatus(Task.eTaskStatus.FINISHED);
            }
            m_Enemies.Clear();

            // кинуть сообщение об убийстве
            this.Publish(new AchievementCounterEvent()
            {
                ev = "TOWER_DESTROYED",
                count = 1                
            });
        }
    }
}
