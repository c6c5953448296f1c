/*
 * Shows each PNG in data/splash in turn on the scene's "splash" Image. Each one fades in over 1
 * second, holds for up to 3 seconds or until Space or the left mouse button, and fades out over 1
 * second. After the last one, the "init" scene loads. Images are read from disk at run time, and
 * time is paused while the application is out of focus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Game.Classes;
using Game.Utils;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class SplashPlayer : MonoBehaviour {
	private string[] files;
	private float savedTimeScale = 1f;
	public void Awake()
	{
		TranslationsDataBase.InitTranslations();
		// Reads the top directory only and keeps the order Directory.GetFiles returns.
		files = Directory.GetFiles(PathUtils.GetPath("data/splash/"), "*.png", SearchOption.TopDirectoryOnly);
	}
	public void OnApplicationFocus(bool hasFocus)
	{
		if (!hasFocus)
		{
			savedTimeScale = Time.timeScale;
			// Pausing time also halts the wait countdown, since it uses Time.deltaTime.
			Time.timeScale = 0;
		}
		else
		{
			Time.timeScale = savedTimeScale;
		}
	}

	IEnumerator WaitClickOrSeconds(float time)
	{
	    // Space must be newly pressed, but a held mouse button ends each wait right away.
	    while (!Input.GetKeyDown(KeyCode.Space) && !Input.GetMouseButton(0) && time > 0f)
	    {
	        time -= Time.deltaTime;
	        yield return null;
	    }
	}

    IEnumerator Start ()
    {
		if (!OptionsManager.isLoaded)
		{
			OptionsManager.LoadOptions();
		}
		// Fullscreen defaults to true.
		OptionsManager.Fullscreen = UserProfileManager.GetStorageBool("Fullscreen", true);
		int i = 0;
		while (i < files.Length)
        {

			string fileName = "data/splash/" + Path.GetFileName(files[i]);
			Sprite splashSprite = GetSprite(PathUtils.GetPath(fileName));

			var image = GameObject.Find("splash").GetComponent<Image>();
			image.sprite = splashSprite;
            image.color = Color.white;
			// Alpha goes to 0 at once, and a frame passes before the fade-in so that it starts
			// from 0.
			image.CrossFadeAlpha(0, 0, true);
			yield return null;
			image.CrossFadeAlpha(1, 1, true);

	        yield return WaitClickOrSeconds(3f);

			image.CrossFadeAlpha(0, 1, true);
			// Matches the length of the 1-second fade-out.
			yield return new WaitForSeconds(1f);
			i++;
        }

        yield return null;
        Application.LoadLevel("init");
    }

	public Sprite GetSprite(string filename)
	{
		Texture2D splashTexture = LoadTexturePNG(filename);
		if (splashTexture == null)
		{
			return null;
		}
		// The pivot is Vector2.zero, the bottom-left corner.
		return Sprite.Create(splashTexture, new Rect(0, 0, splashTexture.width, splashTexture.height), Vector2.zero);

	}

	public static byte[] LoadBytes(string path)
	{
		FileInfo fileInfo = new FileInfo(path);
		FileStream fileStream = File.OpenRead(path);
		BinaryReader binaryReader = new BinaryReader(fileStream);
		// The whole file is read in a single call.
		byte[] samples = binaryReader.ReadBytes((int)fileInfo.Length);
		binaryReader.Close();
		return samples;
	}

	public static Texture2D LoadTexturePNG(string path, TextureFormat format = TextureFormat.ARGB32, bool isRepeat = true, bool isMipMap = false, bool compressed = false, int maxsize = -1)
	{
		var data = LoadBytes(path);
		// A 1x1 texture that LoadImage resizes to the PNG's size.
		Texture2D tex = new Texture2D(1, 1, format, isMipMap);
		tex.wrapMode = isRepeat ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;
		tex.LoadImage(data);
		return tex;
	}
}
