/*
 * Saves the Text's initial string as a key in Awake and shows its translation in Start. Calling
 * Translate again re-translates from that saved key, not from the current text.
 */
using UnityEngine;
using UnityEngine.UI;
using uFrame.Kernel;

namespace Game.Components
{
    public class TextTranslated : uFrameComponent
    {

        private string _original;
        private Text text;

        public void Awake()
        {
            text = GetComponent<Text>();
            _original = text.text;
        }

        public void Start()
        {
            Translate();
        }

        public void Translate()
        {
            text.text = TR._(_original);
        }

    }
}
