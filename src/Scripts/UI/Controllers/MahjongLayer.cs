/*
 * One stacked layer of a mahjong board whose children are MahjongChip objects. InitLayer places
 * the layer in depth by its number, collects its visible chips and records their grid cells as x *
 * 40 + y in a set that HasChip checks. RemoveChip fades a chip out and moves it from the active
 * list to the deactivated list. The parent MahjongGame supplies the base position and the level
 * count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class MahjongLayer : MonoBehaviour
{
    /// <summary>
    /// Multiplier for cell keys. y must stay below 40 to keep keys unique, since (1,0) and (0,40)
    /// would both give 40.
    /// </summary>
    private const int MaxColumns = 40;
    public MahjongChip BaseChip;
    private MahjongGame game;
    private Vector2 chipSize = new Vector2();
    private HashSet<int> positions = new HashSet<int>();
    private List<MahjongChip> activeChips = new List<MahjongChip>();
    public int layerNumber = -1;
    private List<MahjongChip> deactivatedChips = new List<MahjongChip>();

    void InitChips()
    {
        if (this.transform.childCount > 0)
        {
            chipSize = this.transform.GetChild(0).GetComponent<BoxCollider2D>().size;
        }
        activeChips.Clear();
        positions.Clear();
        foreach (Transform child in this.transform)
        {
            var script = child.GetComponent<MahjongChip>();
            // Hidden chips and chips already fading out are skipped, so a rebuild after a shuffle
            // leaves removed chips out of the cells.
            if (!script.gameObject.activeSelf || script.Deactivation)
            {
                continue;
            }
            script.Init();
            positions.Add(script.x * MaxColumns + script.y);
            activeChips.Add(script);
        }
    }

    public void InitLayer(int number)
    {
        game = this.gameObject.GetComponentInParent<MahjongGame>();
        layerNumber = number;
        // Chips are initialised with the layer at y 0 and depth -layerNumber. After that, the
        // layer is raised 0.075 per layer, so layer 2 ends at y 0.15, z -2.
        transform.position = new Vector3(0, 0, -layerNumber);
        InitChips();
        transform.position = new Vector3(0, layerNumber * 0.075f, -layerNumber);
    }

    public void ColorChips(int number)
    {
        foreach (Transform child in this.transform)
        {
            MahjongChip script = child.GetComponent<MahjongChip>();

            SpriteRenderer sprite = script.transform.GetChild(0).GetComponent<SpriteRenderer>();
            // Uses the passed number, not layerNumber, and darkens by 0.25 per level below the
            // top. With 4 levels, number 3 gives 1, number 1 gives 0.5 and number 0 gives 0.25.
            float col = 1f - (game.GetLevelsNumber() - 1 - number) * 0.25f;

            sprite.color = new Color(col, col, col, 1f);
        }
    }

    /// <summary>
    /// Snaps the base chip to the game's grid of collider-sized cells, shifted half a cell right on
    /// odd layers, then snaps every child to whole cells from it at the layer's depth. Example:
    /// size 1, base x 0, layer 1, base chip at 2.3 becomes 2.5, and a child at 4.2 becomes 4.5.
    /// Needs game set by InitLayer.
    /// </summary>
    public void AlignChips()
    {
        if (BaseChip == null)
        {
            return;
        }
        Vector3 basePosition = BaseChip.transform.position;
        Vector2 size = BaseChip.GetComponent<BoxCollider2D>().size;
        Vector3 deltaPosition = basePosition - game.GetBasePosition();
        basePosition.x = (game.GetBasePosition().x +
                        Mathf.RoundToInt(deltaPosition.x / size.x) * size.x) 
                        + size.x / 2 * (layerNumber % 2);
        basePosition.y = game.GetBasePosition().y +
                        Mathf.RoundToInt(deltaPosition.y / size.y) * size.y;
        foreach (Transform child in this.transform)
        {
            Vector3 childDeltaPos = child.position - basePosition;
            int countShiftX = Mathf.RoundToInt(childDeltaPos.x / size.x);
            int countShiftY = Mathf.RoundToInt(childDeltaPos.y / size.y);
            child.position = new Vector3(basePosition.x + (countShiftX * size.x),
                                                basePosition.y + (countShiftY * size.y),
                                                this.transform.position.z);
        }
    }

    /// <summary>
    /// The cell is freed at once while the chip is still fading, so HasChip and GetChipsNumber
    /// already ignore it.
    /// </summary>
    public void RemoveChip(MahjongChip chip)
    {
        chip.Select(false);
        RemoveWithAnimation(chip);
        positions.Remove(chip.x * MaxColumns + chip.y);
        deactivatedChips.Add(chip);
        activeChips.Remove(chip);
    }

    private void RemoveWithAnimation(MahjongChip remObject)
    {
        // Setting Deactivation first lets InitChips skip this chip while it is still visible. When
        // the half-second fade ends, the tween calls the chip's Deactivate.
        remObject.Deactivation = true;
        iTween.FadeTo(remObject.gameObject, iTween.Hash(
                                                        "alpha", 0,
                                                        "time", 0.5,
                                                        "oncomplete", "Deactivate"
                                                        ));
    }

    public bool HasChip(int x, int y)
    {
        return positions.Contains(x * MaxColumns + y);
    }

    /// <summary>
    /// Counts occupied cells, which matches the active chips only while no two chips share a cell.
    /// </summary>
    public int GetChipsNumber()
    {
        return positions.Count;
    }

    public List<MahjongChip> GetDeactivatedChips()
    {
        return deactivatedChips;
    }

    public List<MahjongChip> GetActiveChips()
    {
        return activeChips;
    }

    /// <summary>
    /// Re-adds every child, including hidden or fading ones, without calling Init or checking
    /// Deactivation, and empties the deactivated list.
    /// </summary>
    public void RestartLayer()
    {
        activeChips.Clear();
        deactivatedChips.Clear();
        positions.Clear();
        foreach (Transform child in this.transform)
        {
            var script = child.GetComponent<MahjongChip>();
            positions.Add(script.x * MaxColumns + script.y);
            activeChips.Add(script);
        }
    }

    /// <summary>
    /// Rebuilds the cell set and the active list from the chips' current state and re-positions the
    /// layer.
    /// </summary>
    public void UpdateAfterShuffle()
    {
        InitLayer(layerNumber);
    }
}
