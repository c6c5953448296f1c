/*
 * Shows a trade as sprites on one of two flags: the small flag for one required resource, and the
 * big flag for two. Any other count hides both flags. A sprite is chosen by the position of its
 * type in resourceTypes, so resourceSprites must hold exactly four sprites in that order. Only the
 * first produce entry is shown.
 */
using System;
using System.Collections.Generic;
using Game;
using UnityEngine;

public class TraderFlagComponent : MonoBehaviour
{
    public Sprite[] resourceSprites;

    public GameObject bigFlag;
    public GameObject smallFlag;
    /// <summary>
    /// Order matters: FOOD, STONE, WOOD and GOLD map to resourceSprites 0 to 3.
    /// </summary>
    List<Resource.eType> resourceTypes = new List<Resource.eType>() { Resource.eType.FOOD, Resource.eType.STONE, Resource.eType.WOOD, Resource.eType.GOLD };

    public void Awake()
    {
        // Both flags stay hidden until SetupFlag picks one.
        bigFlag.SetActive(false);
        smallFlag.SetActive(false);
    }
    public void SetupFlag(Resource[] require, Resource[] produce)
    {
        // On bad input, the method returns and leaves the flags as they were.
        if (bigFlag == null || smallFlag == null || resourceSprites == null || resourceSprites.Length != 4 || require == null || produce == null || require.Length == 0 || produce.Length == 0)
        {
            return;
        }
        switch (require.Length)
        {
            case 1:
                {
                    bigFlag.SetActive(false);
                    smallFlag.SetActive(true);
                    // The flag needs children named "requare_0" and "produce_0", plus "requare_1"
                    // on the big flag.
                    var requireSprite = smallFlag.transform.FindChild("requare_0").GetComponent<SpriteRenderer>();
                    var produceSprite = smallFlag.transform.FindChild("produce_0").GetComponent<SpriteRenderer>();
                    // For example, a WOOD requirement is at index 2 and gets resourceSprites[2].
                    requireSprite.sprite = resourceSprites[resourceTypes.IndexOf(require[0].Type)];
                    produceSprite.sprite = resourceSprites[resourceTypes.IndexOf(produce[0].Type)];

                }
                break;
            case 2:
                {
                    smallFlag.SetActive(false);
                    bigFlag.SetActive(true);
                    var requireSprite = bigFlag.transform.FindChild("requare_0").GetComponent<SpriteRenderer>();
                    var requireSprite_2 = bigFlag.transform.FindChild("requare_1").GetComponent<SpriteRenderer>();
                    var produceSprite = bigFlag.transform.FindChild("produce_0").GetComponent<SpriteRenderer>();
                    requireSprite.sprite = resourceSprites[resourceTypes.IndexOf(require[0].Type)];
                    requireSprite_2.sprite = resourceSprites[resourceTypes.IndexOf(require[1].Type)];
                    produceSprite.sprite = resourceSprites[resourceTypes.IndexOf(produce[0].Type)];

                }
                break;
            default:
                // Three or more requirements hide both flags.
                bigFlag.SetActive(false);
                smallFlag.SetActive(false);
                break;
        }

    }
}
