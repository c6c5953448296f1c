using System;
using System.Collections.Generic;
using Game;
using UnityEngine;

public class TraderFlagComponent : MonoBehaviour
{
    public Sprite[] resourceSprites;

    public GameObject bigFlag;
    public GameObject smallFlag;
    List<Resource.eType> typesRequare = new List<Resource.eType>() { Resource.eType.FOOD, Resource.eType.STONE, Resource.eType.WOOD, Resource.eType.GOLD };

    public void Awake()
    {
        bigFlag.SetActive(false);
        smallFlag.SetActive(false);
    }
    public void SetupFlag(Resource[] requare, Resource[] produce)
    {
        if (bigFlag == null || smallFlag == null || resourceSprites == null || resourceSprites.Length != 4 || requare == null || produce == null || requare.Length == 0 || produce.Length == 0)
        {
            return;
        }
        switch (requare.Length)
        {
            case 1:
                {
                    bigFlag.SetActive(false);
                    smallFlag.SetActive(true);
                    var requareSprite = smallFlag.transform.FindChild("requare_0").GetComponent<SpriteRenderer>();
                    var producetSprite = smallFlag.transform.FindChild("produce_0").GetComponent<SpriteRenderer>();
                    requareSprite.sprite = resourceSprites[typesRequare.IndexOf(requare[0].Type)];
                    producetSprite.sprite = resourceSprites[typesRequare.IndexOf(produce[0].Type)];

                }
                break;
            case 2:
                {
                    smallFlag.SetActive(false);
                    bigFlag.SetActive(true);
                    var requareSprite = bigFlag.transform.FindChild("requare_0").GetComponent<SpriteRenderer>();
                    var requareSprite_2 = bigFlag.transform.FindChild("requare_1").GetComponent<SpriteRenderer>();
                    var producetSprite = bigFlag.transform.FindChild("produce_0").GetComponent<SpriteRenderer>();
                    requareSprite.sprite = resourceSprites[typesRequare.IndexOf(requare[0].Type)];
                    requareSprite_2.sprite = resourceSprites[typesRequare.IndexOf(requare[1].Type)];
                    producetSprite.sprite = resourceSprites[typesRequare.IndexOf(produce[0].Type)];

                }
                break;
            default:
                bigFlag.SetActive(false);
                smallFlag.SetActive(false);
                break;
        }

    }
}
