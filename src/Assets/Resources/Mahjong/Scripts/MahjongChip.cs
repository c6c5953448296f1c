/*
 * Represents one mahjong tile. Init ties it to its parent layer and game, turns its world position
 * into grid coordinates, and records its first parent and local position so it can be restored
 * later. Clicks toggle selection through MahjongGame.Select, and Deactivate puts the tile back
 * under its original layer and hides it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Game;
using Game.Services;
using uFrame.Kernel;
using UnityEngine.UI;

[ExecuteInEditMode]
public class MahjongChip : MonoBehaviour {
	public int Type = -1;
	MahjongGame game;
	public MahjongLayer layer;
	public int x, y;
	
	GameObject selection;
	bool selected;
    public bool Deactivation;

    public MahjongLayer originalParent;
    public Vector3 originalPos;
	void Awake () {
		
	}

	public void Init(){
		layer = gameObject.GetComponentInParent<MahjongLayer>();
		game = layer.GetComponentInParent<MahjongGame>();
		CalculateCoordinates();
		selection = transform.FindChild("Selection").gameObject;
		selection.GetComponent<SpriteRenderer>().sortingOrder = 1;
        if (originalParent == null)
        {
            originalParent = layer;
            originalPos = transform.localPosition;
        }
	}

	void CalculateCoordinates(){
		Vector3 basePos = transform.position;
		Vector2 size = GetComponent<BoxCollider2D>().size;
		// Coordinates are in half-tile units: with a collider width of 1, x = 1.5 gives 3, so
		// horizontal neighbours lie 2 apart.
		x = Mathf.RoundToInt(basePos.x * 2 / size.x);
		y = Mathf.RoundToInt(basePos.y * 2 / size.y);
	}


	void OnMouseDown() {
        if(uFrameKernel.Container.Resolve<PauseService>().IsGamePaused())
            return;	

		if(!selected){
			Select(game.Select(this));	
		} else {
			Select(false);
			
			game.DeselectCurrent();
		}
	}	


	public void Select(bool state){
		selected = state;
		selection.SetActive(selected);
	}

    public void Activate()
    {
    }

	public void Deactivate() {
        Deactivation = false;
        transform.localPosition = originalPos;
        transform.SetParent(originalParent.transform,true);
        gameObject.SetActive(false);
	}
}
