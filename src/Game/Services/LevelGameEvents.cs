/*
 * Message classes with no behaviour, named for level stages: pre-start, start, final, win and
 * lose. Only LevelGameWin carries data, a settable lose flag.
 */
using UnityEngine;
using UniRx;
using uFrame.Kernel;
using Game.Components;
using uFrame.IOC;

namespace Game.Services
{
    public class LevelGameStart
    {
        public LevelGameStart()
        {
        }
    }

    public class LevelGamePreStart
    {
        public LevelGamePreStart()
        {
        }
    }

    public class FinalLevelGame
    {
        public FinalLevelGame()
        {
        }
    }

    public class LevelGameWin
    {
        public LevelGameWin()
        {
        }

        public bool lose { get; set; }
    }

    public class LevelGameLose
    {
        public LevelGameLose()
        {
            
        }
    }
}
