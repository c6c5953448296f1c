/*
 * Starts the sound manager's music with this object's tracks and volumes as soon as it awakens.
 */
using System;
using Game.Services;
using UnityEngine;

 namespace Game.Components
{
    public class MusicPlaylist : MonoBehaviour
    {
        public String[] tracks;
        public float[] volume;

        public void Awake()
        {
            SoundManager.GetInstance().PlayMusic(tracks, volume);
        }
    }
}
