/*
 * Holds the name of a cutscene scene and has no behavior of its own.
 */
using System;
 using UnityEngine;
 
 namespace Game.Components
 {
     public class CutsceneAfterWin : MonoBehaviour
     {
         public String CutsceneScene = string.Empty;
     }
 }
