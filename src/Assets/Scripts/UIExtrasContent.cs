/*
 * Holds per-panel references read by UIExtrasWindow: content type, counter text, image, track
 * template and paging buttons.
 */
namespace Game.Components
{    
    using UnityEngine;
    using UnityEngine.UI;

    using uFrame.Kernel;
   
    public class UIExtrasContent : uFrameComponent
    {
        public UIExtrasType type;

        public Text  counterPanel;
        
        public Image imagePanel;

        public GameObject compositionPanel;

        public GameObject moveNext;

        public GameObject moveBack;
    }
}
