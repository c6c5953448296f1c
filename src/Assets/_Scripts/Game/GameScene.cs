/*
 * A uFrame scene that carries serializable settings, which hold only a level number that is 0
 * unless set.
 */
using System;
using uFrame.Kernel;

namespace Game
{
    public class GameScene : Scene
    {
        public GameSceneSettings Settings = new GameSceneSettings();
    }

    [Serializable]
    public class GameSceneSettings
    {
        public int levelNumber;
    }
}
