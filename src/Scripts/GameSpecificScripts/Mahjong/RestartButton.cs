/*
 * Click handlers that play the assign sound and then, if a MahjongGame is found in the scene,
 * restart it or shuffle its layers. The info handler only plays the sound.
 */
using Game;
using UnityEngine;

public class RestartButton : MonoBehaviour
{
    public void OnClick()
    {
        Game.Services.SoundManager.GetInstance().PlaySound("assign", false, -1f, -1f);
        var game = FindObjectOfType<MahjongGame>();
		if(game)
		game.Restart();
    }
	
	public void OnShuffleClick()
	{
		Game.Services.SoundManager.GetInstance().PlaySound("assign", false, -1f, -1f);
		var game = FindObjectOfType<MahjongGame>();
		if(game)
		game.ShuffleLayers();
	}
	
	public void OnInfoClick()
	{
		Game.Services.SoundManager.GetInstance().PlaySound("assign", false, -1f, -1f);
	}
}
