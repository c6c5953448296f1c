// The first level scene, set up in code: a GameScene root, its kernel with the level's services, the level UI
// under Kernel/UICanvas and the map objects under World. Each area of the game adds its own part.
using System;
using Game;
using Game.Services;
using Assets.Game.Services;
using UnityEngine;

public static partial class Scenes
{
    public class Level
    {
        public GameObject root, kernel, canvas, world;
        public Camera camera;
    }

    // The level's services, children of its kernel, in the order they get the level's events (the pool before the
    // services that register with it, the goals before the rules, whose briefing lists them); each area's part sets up the objects and fields they use.
    public static readonly Type[] Services =
    {
        typeof(LevelSettingsService), typeof(LevelTimeService), typeof(ScoreService), typeof(PauseService),
        typeof(InputService), typeof(HintService), typeof(PoolService), typeof(HelperService),
        typeof(ResourceManager), typeof(TaskService), typeof(WorkerManager), typeof(TaskMarkerService), typeof(FXService),
        typeof(FloatResourceVisualizer), typeof(FloatTextVisualizer), typeof(SimplebarService), typeof(RoundbarService),
        typeof(ResourceUnderHeadService), typeof(ResourceCounterService), typeof(NpcMarkService), typeof(OutlineHintService),
        typeof(GoalService), typeof(LevelRuleController), typeof(BuildingSleepService), typeof(SpellService), typeof(StormService),
        typeof(DialogueService), typeof(TutorialService), typeof(CutsceneService), typeof(BackgroundPlayerService),
        typeof(DebugService), typeof(BotService)
    };

    public static T Service<T>(Level l) where T : Component
    {
        return l.kernel.GetComponentInChildren<T>();
    }

    static void RegisterLevels()
    {
        Player.AddScene("level_1", () => BuildLevel("level_1", 1));
        Player.AddScene("level_20", () => BuildLevel("level_20", 20));
    }

    static void BuildLevel(string name, int number)
    {
        var l = new Level();
        l.camera = Camera();
        EventSystemObject();
        l.root = Obj(name);
        Add<GameScene>(l.root, s =>
        {
            s.Name = name;
            s.Settings.levelNumber = number;
        });
        l.kernel = Kernel(Services);
        l.canvas = UI("UICanvas", l.kernel.transform);
        l.world = Obj("World");
        LevelFlow(l);
        LevelInput(l);
        LevelEconomy(l);
        LevelGoals(l);
        LevelBuildings(l);
        LevelObstacles(l);
        LevelCreatures(l);
        LevelSpells(l);
        LevelTutorial(l);
        LevelSound(l);
        LevelHelpers(l);
    }

    static partial void LevelFlow(Level l);
    static partial void LevelInput(Level l);
    static partial void LevelEconomy(Level l);
    static partial void LevelGoals(Level l);
    static partial void LevelBuildings(Level l);
    static partial void LevelObstacles(Level l);
    static partial void LevelCreatures(Level l);
    static partial void LevelSpells(Level l);
    static partial void LevelTutorial(Level l);
    static partial void LevelSound(Level l);
    static partial void LevelHelpers(Level l);
}
