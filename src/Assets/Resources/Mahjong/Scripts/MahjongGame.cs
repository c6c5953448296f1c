/*
 * Runs a mahjong solitaire board built from child MahjongLayer objects. A tile click goes through
 * Select, which pairs two free tiles of the same Type. After a short tween it removes them, then
 * declares the win at zero tiles or reshuffles when no free pair remains. Restart and
 * ShuffleLayers animate the board. The shared animationInProgress flag blocks selection, restart
 * and further shuffles until the animation callbacks clear it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Game.Components;
using Game.Services;
using uFrame.Kernel;

[ExecuteInEditMode]
public class MahjongGame : MonoBehaviour{
	List<MahjongLayer> Layers = new List<MahjongLayer>();
	MahjongChip currentSelection;
	MahjongChip secondSelection;
	
	Queue<MahjongChip> chips = new Queue<MahjongChip>();
	int ChipsNumber = 0;
    int RemovedChips = 0;
	bool animationInProgress = false;
	int swapNumber = 0;
	// Use this for initialization
	void Start () {
		int index = 0;
        foreach (Transform child in transform)
        {
            var mahLayer = child.GetComponent<MahjongLayer>();
			if(mahLayer != null && mahLayer.gameObject.activeSelf) {
				Layers.Add(mahLayer);
			}
		}
		foreach (MahjongLayer lay in Layers) {
			if(lay) {
				// Each layer gets its position in Layers through InitLayer. Select and
				// ChipCanBeSelected look up the layer above as Layers[layerNumber + 1], so they
				// expect the two numbers to match.
				lay.InitLayer(index++);
				ChipsNumber += lay.GetChipsNumber();
			}
		}
		RecolorChips();
	}

    public Vector3 GetBasePosition()
    {
        if (Layers[0].BaseChip == null)
            return Vector3.zero;
        return Layers[0].BaseChip.transform.position;
    }

	public bool Select(MahjongChip chip){
		if(animationInProgress || Time.timeScale == 0) return false;
		bool canBeSelected = false;
		MahjongLayer layer = chip.layer;
		
		if(!layer.HasChip(chip.x, chip.y)){
			return false;
		}
		
		// A tile is blocked when it has tiles both above and below (y ± 2), or both left and right
		// (x ± 2), or when the next layer has a tile half a width to either side (x ± 1).
		// canBeSelected ends up true when the tile is blocked, and the method returns its
		// negation.
		canBeSelected = layer.HasChip(chip.x, chip.y - 2) && layer.HasChip(chip.x, chip.y + 2);
		canBeSelected = layer.HasChip(chip.x - 2, chip.y) && layer.HasChip(chip.x + 2, chip.y) ? true : canBeSelected;
		if(layer.layerNumber < (Layers.Count - 1) && !canBeSelected){
			layer = Layers[layer.layerNumber + 1];
			
			canBeSelected = layer.HasChip(chip.x - 1, chip.y) ? true : canBeSelected;
			canBeSelected = layer.HasChip(chip.x + 1, chip.y) ? true : canBeSelected;
		}
		
		// For a free tile with nothing selected, the tile becomes the current selection. If a
		// current selection has the same Type, the 0.25 s removal tween starts and the method
		// returns true. A different Type clears the current selection and returns false, so the
		// clicked tile is not highlighted either.
		if(!canBeSelected) {
			if(!currentSelection) {
				currentSelection = chip;
			    SoundManager.GetInstance().PlaySound(transform.position, "chip_click");
		    } else {
			        if(chip.Type == currentSelection.Type) {						
				    animationInProgress = true;
                    SoundManager.GetInstance().PlaySound(transform.position, "chip_click");
				    secondSelection = chip;
					// The tween only times the removal: RemoveChipsAfterWait runs on completion,
					// and fakeUpdate plays the take sound at the tween's first value.
					iTween.ValueTo(this.gameObject, iTween.Hash("time", 0.25f, "oncomplete", "RemoveChipsAfterWait", 
					"from", 0f, "to", 1f, "onupdate", "fakeUpdate"));
				    return true;
			    } else {
		            DeselectCurrent();
					return false;
				}
			}
		} else {
			DeselectCurrent();
		}
		return !canBeSelected;
	}
	void fakeUpdate(float value){
		if(value == 0){
            SoundManager.GetInstance().PlaySound(transform.position, "take_sheet");
		}
	}

	void RemoveChipsAfterWait(){		
		animationInProgress = false;
		currentSelection.layer.RemoveChip(currentSelection);
		secondSelection.layer.RemoveChip(secondSelection);
		// Colors are recalculated only when a layer has just emptied, since RecolorChips skips
		// empty layers.
		if(currentSelection.layer.GetChipsNumber() == 0 || secondSelection.layer.GetChipsNumber() == 0){
			RecolorChips();
		}
		DeselectCurrent();
		secondSelection = null;
		ChipsNumber -= 2;
        RemovedChips += 2;
		if(ChipsNumber == 0){
            SoundManager.GetInstance().PlaySound(transform.position, "mahjong_win");
		    uFrameKernel.Instance.Publish(new LevelGameWin());
		}
		// With tiles left but no free matching pair, the board is reshuffled; the win branch above
		// does not return, so this condition must exclude zero.
		if(ChipsNumber != 0 && !CheckResolvability()){
            SoundManager.GetInstance().PlaySound(transform.position, "chips_shuffle");
			ShuffleLayers();
		}
	}
	
	public void DeselectCurrent(){
	    if(!currentSelection) return;
		currentSelection.Select(false);
		currentSelection = null;
	}
	
	public void Restart(){
		if(animationInProgress || Time.timeScale == 0) return;
		animationInProgress = true;
		DeselectCurrent();
		StartCoroutine(ClearDeskAnimation());
	}
	
	IEnumerator ClearDeskAnimation(){
		
		foreach (MahjongLayer layer in Layers) {
			List<MahjongChip> layerChips = new List<MahjongChip>(layer.GetActiveChips());
			foreach (MahjongChip chip in layerChips) {
				layer.RemoveChip(chip);
			}
		}
		
		yield return new WaitForSeconds(0.6f);
		
		foreach (MahjongLayer layer in Layers) {
			foreach (MahjongChip chip in layer.GetDeactivatedChips()) {
				chips.Enqueue(chip);
			}
		}
        var levelTime = uFrameKernel.Container.Resolve<LevelTimeService>();
        // The fill time grows with the tile count: 144 tiles give 144 × 0.02 + 0.4 = 3.28.
        levelTime.FillProgressBarWithAnimation(chips.Count * 0.02f + 0.4f);
		StartCoroutine(RestartAnimation());
	}
	
	IEnumerator RestartAnimation(){
        SoundManager.GetInstance().PlaySound(transform.position, "mahjong_shuffle");
		while(chips.Count > 0){
			MahjongChip chip = chips.Dequeue();
			chip.gameObject.SetActive(true);
			chip.transform.SetParent(chip.originalParent.transform, true);
            chip.transform.localPosition = chip.originalPos;
			// Each tile is restored to its recorded parent and position, faded in and scaled down
			// from double size over 0.4 s, with one tile started every 0.0075 s. The fade's
			// oncomplete sends Activate to the tile.
			iTween.FadeTo(chip.gameObject, iTween.Hash("alpha", 1, "time", 0.4, "oncomplete", "Activate"));
			iTween.ScaleFrom(chip.gameObject, iTween.Hash("scale", new Vector3(2, 2, 1), "time", 0.4));
			yield return new WaitForSeconds(0.0075f);
		}
		foreach (MahjongLayer layer in Layers) {
			layer.UpdateAfterShuffle();
		}
		RecolorChips();
		yield return new WaitForSeconds(0.4f);
		
		// Only after the last tile and a 0.4 s wait is input unblocked. The tile and removal
		// counts are then reset from the layers, and the level timer runs again.
		animationInProgress = false;
		ChipsNumber = 0;
		foreach (MahjongLayer layer in Layers) {
			layer.RestartLayer();
			ChipsNumber += layer.GetChipsNumber();
		}
        var levelTime = uFrameKernel.Container.Resolve<LevelTimeService>();
        levelTime.Run();
        RemovedChips = 0;
	}
	
	public void ShuffleLayers(){
		if(animationInProgress) return;
		animationInProgress = true;
		DeselectCurrent();
		swapNumber = 0;

		List<MahjongChip> activeChips = new List<MahjongChip>();
		foreach (MahjongLayer lay in Layers) {
			activeChips.AddRange(lay.GetActiveChips());
		}
		
		List<MahjongChip> swappable = new List<MahjongChip>();
		List<MahjongChip> permanent = new List<MahjongChip>();
		foreach (MahjongChip chip in activeChips) {
			if(ChipCanBeSelected(chip)){
				swappable.Add(chip);
			} else {
				permanent.Add(chip);
			}
		}
		// With a single free tile, that tile is swapped at once with the second deactivated tile
		// of the bottom layer, and the split is redone. This needs at least two deactivated tiles
		// in Layers[0].
		if(swappable.Count == 1){
			SwapChips(swappable[0], Layers[0].GetDeactivatedChips()[1], true);
			swappable.Clear();
			permanent.Clear();
			
			foreach (MahjongLayer lay in Layers) {
				lay.UpdateAfterShuffle();
			}
			foreach (MahjongChip chip in activeChips) {
			if(ChipCanBeSelected(chip)){
					swappable.Add(chip);
				} else {
					permanent.Add(chip);
				}
			}
		}
		// Each pass takes swappable[0] and a random other free tile, with their order chosen by a
		// coin flip. If a blocked tile shares the Type of the rand2 tile, it instantly takes the
		// rand1 tile's place, so two free slots now hold a matching pair and the moved-out tile
		// joins the blocked list. Otherwise the two free tiles trade places with animation. Both
		// are then dropped from swappable.
		while(swappable.Count > 1){
			int rand1 = 0;
			int rand2 = Random.Range(1, swappable.Count);
			if(Random.Range(0, 2) == 0){
				rand1 = rand2;
				rand2 = 0;
			}
			bool found = false;
			for (int i = 0; i < permanent.Count; i++) {
				if(permanent[i].Type == swappable[rand2].Type) {
					SwapChips(permanent[i], swappable[rand1], true);
					permanent.Remove(permanent[i]);
					permanent.Add(swappable[rand1]);
					found = true;
					break;
				}
			}
			if(!found){
				SwapChips(swappable[rand1], swappable[rand2], false);
			}
			MahjongChip chip = swappable[rand2];
			swappable.Remove(swappable[rand1]);
			swappable.Remove(chip);
		}
		// Any leftover free tile joins the blocked ones. These are then paired off from the front
		// with random partners and swapped with animation, which needs an even count.
		permanent.AddRange(swappable);
		while(permanent.Count > 0){
			int rand1 = 0;
			int rand2 = Random.Range(1, permanent.Count);
			SwapChips(permanent[rand1], permanent[rand2], false);
			MahjongChip chip = permanent[rand2];
			permanent.Remove(permanent[rand1]);
			permanent.Remove(chip);
		}
	}
	
	void SwapChips(MahjongChip chip1, MahjongChip chip2, bool instant = false){
		Transform parent = chip1.transform.parent;
		// Parents are exchanged with world positions kept, so layer membership moves with the tile
		// before its position changes.
		chip1.transform.SetParent(chip2.transform.parent, true);
		chip2.transform.SetParent(parent, true);
		
		Vector3 pos1 = chip1.transform.position;
		Vector3 pos2 = chip2.transform.position;
		if(instant){
			chip1.transform.position = chip2.transform.position;
			chip2.transform.position = pos1;
			return;
		}
		iTween.MoveTo(chip1.gameObject, iTween.Hash("position", pos2, "time", 0.5f, "oncomplete", "FinishSwap", "oncompletetarget", this.gameObject));
		iTween.MoveTo(chip2.gameObject, iTween.Hash("position", pos1, "time", 0.5f, "oncomplete", "FinishSwap", "oncompletetarget", this.gameObject));
		
		// Only animated swaps are counted: each adds two pending MoveTo callbacks, and FinishSwap
		// unblocks input once all of them have arrived.
		swapNumber += 2;
	}
	
	void FinishSwap(){
		swapNumber--;
		if(swapNumber == 0){
			foreach (MahjongLayer layer in Layers) {
				layer.UpdateAfterShuffle();
			}
			RecolorChips();
			animationInProgress = false;
		}
	}
	
	void RecolorChips(){
		// Color indices are handed out from the top layer down, skipping empty layers: with three
		// layers and the middle one empty, the top gets 2 and the bottom gets 1.
		int color = Layers.Count - 1;
		for (int i = Layers.Count - 1; i >= 0; i--) {
			if(Layers[i].GetChipsNumber() != 0){
				Layers[i].ColorChips(color--);
			}
		}
	}
	
	/// <summary>
	/// Returns true when at least two free tiles share a Type.
	/// </summary>
	bool CheckResolvability(){
		List<MahjongChip> chips = new List<MahjongChip>();
		foreach (MahjongLayer layer in Layers) {
			foreach (MahjongChip chip in layer.GetActiveChips()) {
				if(ChipCanBeSelected(chip)){
					chips.Add(chip);
				}
			}
		}
		
		chips.Sort( delegate(MahjongChip a, MahjongChip b) {
			return a.Type - b.Type;
		});
		for (int i = 0; i < chips.Count; i++) {
			for (int j = i + 1; j < chips.Count; j++) {
				if(i != j && chips[i].Type == chips[j].Type){
					return true;
				}
			}
		}	
		return false;
	}	
	
	bool ChipCanBeSelected(MahjongChip chip) {
		bool canBeSelected = false;
		MahjongLayer layer = chip.layer;
		
		if(!layer.HasChip(chip.x, chip.y)){
			return false;
		}
		
		canBeSelected = layer.HasChip(chip.x, chip.y - 2) && layer.HasChip(chip.x, chip.y + 2);
		canBeSelected = layer.HasChip(chip.x - 2, chip.y) && layer.HasChip(chip.x + 2, chip.y) ? true : canBeSelected;
		if(layer.layerNumber < (Layers.Count - 1) && !canBeSelected){
			layer = Layers[layer.layerNumber + 1];
			
			canBeSelected = layer.HasChip(chip.x - 1, chip.y) ? true : canBeSelected;
			canBeSelected = layer.HasChip(chip.x + 1, chip.y) ? true : canBeSelected;
		}
		
		return !canBeSelected;
	}
    /// <summary>
    /// The score is the number of tiles removed since the last restart.
    /// </summary>
    public int GetScores()
    {
        return RemovedChips;
    }
    public int GetLevelsNumber()
    {
        return Layers.Count;
    }
}
