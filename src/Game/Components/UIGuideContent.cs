/*
 * Builds guide lists by cloning a template button or header under the template's parent. Both
 * clone methods return null when their template is unassigned. Each clone is named after the
 * template plus the parent's child count, gets unit scale and keeps the template's z. Header text
 * passes through TR._, while button text is set as given.
 */
using UnityEngine;
using UnityEngine.UI;
using uFrame.Kernel;
using uFrame.IOC;
using Game.Services;

namespace Game.Components
{
    public class UIGuideContent : BaseWindow
    {
        public Text header;
        public UIGuideButton defaultLevel;

        public UIGuideButton CloneDefaultButton(string buttonText = "")
        {
            if (defaultLevel == null) return null;
            var node = GameObject.Instantiate<UIGuideButton>(defaultLevel);
            GameObject levelNode = node.gameObject;
            // The count is read before reparenting; a template "Level" whose parent has 4 children
            // yields "Level (4)".
            levelNode.name = string.Format("{0} ({1})", defaultLevel.name, defaultLevel.transform.parent.childCount);
            levelNode.transform.SetParent(defaultLevel.transform.parent);
            levelNode.transform.localScale = new Vector3(1, 1, 1);
            // Keeps the clone's x and y and copies only z from the template.
            levelNode.transform.localPosition = new Vector3(levelNode.transform.localPosition.x, levelNode.transform.localPosition.y, defaultLevel.transform.localPosition.z);
            var text = levelNode.GetComponentInChildren<Text>();
            if (text != null)
            {
                text.text = buttonText;
            }
            return node;
        }

        public Text CloneHeader(string headerText = "")
        {
            if (header == null) return null;
            var clone = GameObject.Instantiate<Text>(header);
            GameObject curGo = clone.gameObject;
            curGo.name = string.Format("{0} ({1})", header.name, header.transform.parent.childCount);
            curGo.transform.SetParent(header.transform.parent);
            curGo.transform.localScale = new Vector3(1, 1, 1);
            curGo.transform.localPosition = new Vector3(curGo.transform.localPosition.x, curGo.transform.localPosition.y, header.transform.localPosition.z);
            var text = curGo.GetComponentInChildren<Text>();
            if (clone != null)
            {
                // Header text is passed through TR._, unlike button text.
                clone.text = TR._(headerText);
            }
            return clone;
        }
    }
}
