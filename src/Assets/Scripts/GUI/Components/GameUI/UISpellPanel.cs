/*
 * Drives the in-game spell bar by reacting to events: a points gauge, a row of spell slots that
 * change state as spells start and stop, and their on-screen placement along the gauge. Awake
 * subscribes one handler per event type, and each handler maps the event to slot state, fill
 * amounts and effect commands. Clicks are turned into a StartSpellCmd, and started and stopped
 * spells come back as events that update the slots. Each frame, Update also overwrites a slot's
 * fill with the running spell's progress from SpellService. The small classes at the end are the
 * event payloads these handlers consume.
 */
using Game.Services;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using uFrame.Kernel;
using UniRx;

namespace Game.Components
{
public class UISpellPanel : uFrameComponent
{
    public Image fillImage;

    public UISpellSlot[] slots;

    public Sprite[] OnSprites;
    public Sprite[] OffSprites;

    /// <summary>
    /// Resolved on first use from the kernel container and cached, so it must not be read before
    /// the kernel has loaded.
    /// </summary>
    private SpellService _spellService;

    public SpellService spellService
    {
        get
        {
            if (_spellService == null)
            {
                _spellService = uFrameKernel.Container.Resolve<SpellService>();
            }
            return _spellService;
        }
    }

    public void Awake()
    {
        this.OnEvent<UISpellSlotClickedEvent>()
                .Subscribe(x =>
                {
                    // Clicks on slots that are running or unavailable are dropped here, so only an
                    // available slot can ask to start its spell.
                    if (slots[x.slotIdx].state == UISpellSlot.eState.AVAILABLE)
                    {
                        TryClick(x.slotIdx);
                    }
                });


        this.OnEvent<OnSpellStartedEvent>()
                .Subscribe(x =>
                {
                    for (int i = 0; i < slots.Length; ++i)
                    {
                        if (slots[i].spellType == x.spellType)
                        {
                            // Every slot bound to the started spell type is switched, not just the
                            // first match.
                            slots[i].SetState(UISpellSlot.eState.RUNNING);
                            // Both effects are owned by the slot, so the single StopFxCmd sent
                            // when the spell stops can remove the one-shot and the looping icon
                            // effect together.
                            Publish(new PlayFXCmd()
                            {
                                fxName = "fx-icon",
                                owner = slots[i],
                                position = slots[i].transform.GetChild(0).position,
                                timeout = 0f
                            });
                            Publish(new PlayFXCmd()
                            {
                                fxName = "fx-icon-loop",
                                owner = slots[i],
                                position = slots[i].transform.GetChild(0).position,
                                timeout = 0f
                            });
                        }
                    }
                });

        this.OnEvent<OnSpellStoppedEvent>()
                .Subscribe(x =>
                {
                    for (int i = 0; i < slots.Length; ++i)
                    {
                        // When a spell stops, the service decides whether the slot can be used
                        // again: a usable slot gets a full fill, and an exhausted one gets an
                        // empty fill and becomes unavailable.
                        if (slots[i].spellType == x.spellType && spellService.IsAvailable(x.spellType))
                        {
                            slots[i].SetState(UISpellSlot.eState.AVAILABLE);
                            slots[i].active.fillAmount = 1f;
                            Publish(new StopFxCmd()
                            {
                                owner = slots[i]
                            });
                        }
                        else if (slots[i].spellType == x.spellType && !spellService.IsAvailable(x.spellType))
                        {
                            slots[i].SetState(UISpellSlot.eState.UNAVAILABLE);
                            slots[i].active.fillAmount = 0f;
                            Publish(new StopFxCmd()
                            {
                                owner = slots[i]
                            });
                        }
                    }
                });

        this.OnEvent<SpellPointsChanged>()
                .Subscribe(changed =>
                {
                    // Points are treated as a 0-100 scale: 35 points gives a fill of 0.35.
                    fillImage.fillAmount = changed.points / 100f;
                });

        this.OnEvent<UISpellSlotSetActiveEvent>()
                .Subscribe(mEvent =>
                {
                    // An out-of-range index is ignored rather than indexing past the slot array.
                    if (slots.Length > mEvent.index)
                    {
                        // The flag is inverted against the fill: isActive true empties the slot
                        // and makes it unavailable, while false fills it and makes it available. A
                        // running slot gets the new fill but keeps its state.
                        slots[mEvent.index].active.fillAmount = mEvent.isActive ? 0 : 1;
                        if (slots[mEvent.index].state != UISpellSlot.eState.RUNNING)
                        {
                            slots[mEvent.index].SetState(mEvent.isActive ? UISpellSlot.eState.UNAVAILABLE : UISpellSlot.eState.AVAILABLE);
                            if (!mEvent.isActive)
                            {
                                Game.Services.SoundManager.GetInstance().PlaySound("bonus_ready");
                            }
                        }
                    }
                });

        this.OnEvent<UISpellSlotPositionChange>()
            .Subscribe(change =>
            {
                if (slots.Length > change.index)
                {
                    // The medal is placed along the gauge at the fraction points/100, and the slot
                    // then takes the new spell type with matching sprites.
                    float normalizedValue = change.points/100f;
                    AlignMedal(slots[change.index].GetComponent<RectTransform>(), fillImage.rectTransform.anchoredPosition, fillImage.rectTransform.sizeDelta, normalizedValue);
                    slots[change.index].spellType = change.type;

                    // OnSprites and OffSprites must each hold a sprite named after the lower-cased
                    // type with the suffix _on or _off. The first match is used.
                    slots[change.index].inactive.sprite = OffSprites.Where(x => x.name == change.type.ToString().ToLower() + "_off").ToArray()[0];
                    slots[change.index].active.sprite = OnSprites.Where(x => x.name == change.type.ToString().ToLower() + "_on").ToArray()[0];
                    slots[change.index].active.fillAmount = 0;
                    slots[change.index].UpdateHint();
                }
            });

        this.OnEvent<UISpellSlotDisableEvent>()
            .Subscribe(mEvent =>
                        {
                            slots[mEvent.index].gameObject.SetActive(mEvent.isActive);
                        });

        OnEvent<UISpellPanelHideEvent>()
            .Subscribe(x =>
                       {
                           // Hides or shows the shared parent of the slots, taken from the first
                           // slot, so slots must not be empty here.
                           slots[0].transform.parent.gameObject.SetActive(!x.hide);
                       });
        // The gauge starts empty until the first SpellPointsChanged event arrives.
        fillImage.fillAmount = 0f;
    }

    /// <summary>
    /// Only x moves, and y is kept. Example: with a gauge at x 200 and width 400, progress 0.5
    /// gives x = -(200 - 200) = 0, while progress 0.25 gives -(200 - 100) = -100.
    /// </summary>
    private void AlignMedal(RectTransform medal, Vector2 anchoredPosition, Vector2 sizeDelta, float progress)
    {
        var p = medal.anchoredPosition;
        p.x = -(anchoredPosition.x - sizeDelta.x * progress);
        medal.anchoredPosition = p;
    }

    public void TryClick(int slotIdx)
    {
        Publish(new StartSpellCmd()
        {
            spellType = slots[slotIdx].spellType
        ,
            index = slotIdx
        });
    }

    public void Update()
    {
        // Guards the lazy spellService lookup, which needs a loaded kernel container.
        if (uFrameKernel.IsKernelLoaded)
        {
            for (int i = 0; i < slots.Length; ++i)
            {
                float x = spellService.GetRunningSpellPercent(slots[i].spellType);
                // A negative percent is taken as no progress to show, so the fill set by the event
                // handlers is left alone. Values up to 0.05 snap to an empty fill, so 0.03 shows
                // as 0.
                if (x < 0f)
                {
                    continue;
                }
                else if (x > 0.05f)
                {
                    slots[i].active.fillAmount = x;
                }
                else
                {
                    slots[i].active.fillAmount = 0f;
                }
            }
        }
    }
}

public class UISpellSlotClickedEvent
{
    public int slotIdx;
}

public class UISpellPanelHideEvent
{
    public bool hide;
}

public class UISpellSlotPositionChange
{
    public int index;
    public float points;
    public eSpellType type;
}

/// <summary>
/// isActive true marks the slot unavailable, and false marks it available and plays the ready
/// sound.
/// </summary>
public class UISpellSlotSetActiveEvent
{
    public int index;
    public bool isActive;
}

public class UISpellSlotDisableEvent
{
    public int index;
    public bool isActive;
}
}
