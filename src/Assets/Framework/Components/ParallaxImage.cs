/*
 * A UI Image that shifts its rect with the mouse. The cursor's screen fraction picks offsets of up
 * to scaleDistance, and each frame the rect eases toward them at speed × deltaTime.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Components
{
    public class ParallaxImage : Image
    {
        private float scaleDistance = 20; 
        private float speed = 2;

        public void Update()
        {
            var position = Input.mousePosition;
            float posX = Mathf.Clamp01(position.x / Screen.width);
            float posY = Mathf.Clamp01(Input.mousePosition.y / Screen.height);
            // At the left edge (posX 0), minX is 0 and maxX is -20, so offsetMax.x heads to 20; at
            // the right edge, minX is -20 and offsetMax.x heads to 0.
            float minX = Mathf.Lerp(-this.scaleDistance, 0, 1 - posX);
            float maxX = Mathf.Lerp(0, -this.scaleDistance, 1 - posX);
            float minY = Mathf.Lerp(-this.scaleDistance, 0, 1 - posY);
            float maxY = Mathf.Lerp(0, -this.scaleDistance, 1 - posY);
            this.rectTransform.offsetMin = Vector2.Lerp(this.rectTransform.offsetMin, new Vector2(minX, minY), Time.deltaTime * this.speed);
            this.rectTransform.offsetMax = Vector2.Lerp(this.rectTransform.offsetMax, new Vector2(-maxX, -maxY), Time.deltaTime * this.speed);
        }
    }

}
