/*
 * Shows one resource entry: an icon, a count and a particle effect. It looks up its parts by child
 * name in Awake and starts with the particles stopped. PunchColor briefly enlarges the slot and
 * tints the text, then returns the text to the colour it had at Awake.
 */
using Game.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class UIResourceSlot: UIEntity
    {
        Image image;
        Text text;
        Color defaultColor;
        
        public override void Awake()
        {
            image = transform.FindChild("Image").GetComponent<Image>();
            text = transform.FindChild("Text").GetComponent<Text>();
            pSystems = transform.FindChild("fx-stars-bonus").GetComponentsInChildren<ParticleSystem>();
            StopEmission();

            // Saved after Awake so PunchColor always fades back to the original text colour.
            defaultColor = text.color;
        }

        public void SetIcon(string path)
        {
            image.sprite = SpriteDatabase.GetSprite(path);
        }
        
        public void SetText(string txt)
        {
            text.text = txt;
        }
        
        
        public ParticleSystem[] pSystems;

        public virtual void StartEmission()
        {
            for (int i = 0; i < pSystems.Length; i++)
            {
                pSystems[i].Clear(true);
                // Clearing and then simulating a tiny step restarts each system from empty before
                // Play.
                pSystems[i].Simulate(1e-04f, true, true);
                pSystems[i].Play(true);
            }
        }
        
        public virtual void StopEmission()
        {
            for (int i = 0; i < pSystems.Length; i++)
            {
                pSystems[i].Stop(true);
            }
        }

        public void PunchColor(Color c)
        {
            iTween.PunchScale(gameObject, iTween.Hash("amount", Vector3.one * 1f));
            // Fades the text to c over 0.3 s. The second tween waits those 0.3 s, then fades back
            // to defaultColor.
            iTween.ValueTo(gameObject, iTween.Hash("onupdate", "OnColorTween", "time", 0.3f, "from", defaultColor, "to", c));
            iTween.ValueTo(gameObject, iTween.Hash("delay", 0.3f, "onupdate", "OnColorTween", "time", 0.3f, "from", c, "to", defaultColor));
        }

        /// <summary>
        /// iTween calls this by name through its onupdate key, so renaming it would silently stop
        /// the tint.
        /// </summary>
        public void OnColorTween(Color value)
        {
            text.color = value;
        }       
    }
    
    
}
