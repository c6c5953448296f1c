/*
 * Builds a scrolling list from a per-language text file, then scrolls it to the bottom and loads
 * another scene. Awake clones a template block for each non-empty line, Update scrolls, and Close
 * loads the next scene once.
 */
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;


namespace WBTitles {
	public class WBTitlePlayer : MonoBehaviour {
		public string dataPath = "/translations/{lang}/titles.txt";
		public float speed = 0.015f;
		public string nextScene = "mainmenu";
		public GameObject blockSource;
		public ScrollRect scrollRect;
		float runTimeout = 0;


		public void Awake() {
			var translatePath = "data" + dataPath;
			var gamePath = PathUtils.GetPath(translatePath.Replace("{lang}", 
				TranslationsDataBase.GetCurrentLang()));
			var data = File.ReadAllLines(gamePath, Encoding.UTF8);
			foreach (var itemRaw in data) {
				var item = itemRaw.Trim();
				if (string.IsNullOrEmpty(item)) continue;
				// Splits only at the first colon, so "Art: A, B" puts "Art" on the left and "A"
				// and "B" on separate right lines.
				var split = item.Split(new[] { ':' }, 2);
				if (split.Length == 1) split = new string[] { split[0], string.Empty };
				split[0] = split[0].Trim();
				split[1] = split[1].Trim();
				var newBlock = Instantiate<GameObject>(blockSource);
				newBlock.transform.GetComponent<RectTransform>().SetParent(
					blockSource.transform.parent.GetComponent<RectTransform>());
				newBlock.transform.FindChild("left").GetComponent<Text>().text = split[0];
				var newSplits = split[1].Split(',');
				for (int i = 0; i < newSplits.Length; i++) {
					newSplits[i] = newSplits[i].Trim();
				}
				newBlock.transform.FindChild("right").GetComponent<Text>().text = string.Join(
					"\n", newSplits);
			}
			blockSource.SetActive(false);
			scrollRect.verticalNormalizedPosition = 1;
		}

		public void Update() {
			runTimeout += Time.deltaTime;
			// A key press only counts after three seconds, and reaching the bottom only closes
			// after one second.
			if (Input.anyKeyDown && runTimeout > 3) Close();
			if (scrollRect.verticalNormalizedPosition > 0) {
				// speed is the fraction of the full scroll range per second, so 0.015 takes about
				// 67 seconds.
				scrollRect.verticalNormalizedPosition -= Time.deltaTime * speed;
			}
			if (scrollRect.verticalNormalizedPosition <= 0 && runTimeout > 1) Close();
		}

		public void Close() {
			// Disabling stops Update from calling Close again, so the scene loads once.
			if (enabled) {
				enabled = false;
				if (Game.Services.PreloaderService.instance != null) {
					Game.Services.PreloaderService.instance.LoadScene(nextScene, true);
				}
			}
		}
	}

}
