/*
 * Lists the user's profiles in a fixed set of slot objects under listTransform and lets the user
 * pick, create or remove one. RefreshState matches the slots to UserProfileManager's profiles and
 * the current selection. UpdateSelection moves the highlight, which is each slot's first child,
 * between slots. Clicks are mapped to slots by a UI raycast in Update. Removal goes through
 * UIPromptWindow and is finished in its confirm callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Game.Classes;
using Game.Services;
namespace Game.Components
{
    public class UIProfileSelectWindow : BaseWindow
    {
        public static UIProfileSelectWindow instance;
        public int selectedIndex = 0;

        /// <summary>
        /// Buttons
        /// </summary>
        public Button createProfileButton;
        public Button removeProfileButton;
        public Button selectProfileButton;

        public Transform listTransform;

        public Transform[] slots;

        Scrollbar scrollbar;
        ScrollRect scrollRect;

        private void UpdateScroll(UserProfileManager profileManager)
        {
            // A null manager or profile array counts as zero profiles.
            int profileCount = profileManager == null || profileManager.profiles == null ? 0 : profileManager.profiles.Length;
            if (scrollbar != null)
            {              
                // The scrollbar is shown only once more than six profiles exist.
                scrollbar.gameObject.SetActive(profileCount > 6);
            }
            if (scrollRect != null)
            {
                RectTransform rt = (RectTransform)scrollRect.transform.GetChild(0);
                if (rt != null)
                {
                    int heightOffset = 0;
                    switch (profileCount)
                    {
                        case 10:
                            {
                                heightOffset = 6;
                                break;
                            }

                        case 9:
                            {
                                heightOffset = 4;
                                break;
                            }

                        default:
                            {
                                heightOffset = 2;
                                break;
                            }
                    }
                    // Sizes the scroll content to 100 units per profile plus a small pad: 10
                    // profiles gives 1006, 9 gives 904, and 5 gives 502.
                    rt.sizeDelta = new Vector2(0, profileCount * 100 + heightOffset);
                }
            }
        }
        public override void Awake()
        {
            base.Awake();
            instance = this;

            // Rebuilds slots from listTransform's children, replacing any array set in the
            // inspector, and hides each slot until RefreshState runs.
            slots = new Transform[listTransform.childCount];

            for (int i = 0; i < listTransform.childCount; i++)
            {
                slots[i] = listTransform.GetChild(i);
                slots[i].gameObject.SetActive(false);
            }

            scrollbar = this.GetComponentInChildren<Scrollbar>();
            scrollRect = this.GetComponentInChildren<ScrollRect>();

            UpdateScroll(UserProfileManager.GetInstance());
            this.gameObject.SetActive(false);
            selectedIndex = UserProfileManager.GetInstance().GetCurrentProfileIndex();
            

        }

        public void RefreshState()
        {
            var m = UserProfileManager.GetInstance();
            for (int i = 0; i < slots.Length; i++)
            {
                if (i < m.profiles.Length)
                {
                    slots[i].gameObject.SetActive(true);
                    slots[i].GetComponentInChildren<Text>().text = m.profiles[i].name;
                    // Clears every highlight, so UpdateSelection can turn on only the selected
                    // one.
                    slots[i].transform.GetChild(0).gameObject.SetActive(false);
                }
                else
                {
                    slots[i].gameObject.SetActive(false);
                }
            }

            selectedIndex = m.GetCurrentProfileIndex();
            UpdateSelection(selectedIndex);

            // Creation is allowed only while a free slot remains, and removal only while at least
            // one profile exists.
            createProfileButton.interactable = m.profiles.Length < slots.Length;
            removeProfileButton.interactable = m.profiles.Length > 0;
            UpdateScroll(UserProfileManager.GetInstance());
        }

        /// <summary>
        /// Turns off the old slot's highlight before turning on the new one. Both indices must be
        /// within slots.
        /// </summary>
        public void UpdateSelection(int newSelection)
        {
            slots[selectedIndex].transform.GetChild(0).gameObject.SetActive(false);
            selectedIndex = newSelection;
            slots[selectedIndex].transform.GetChild(0).gameObject.SetActive(true);
        }

        public void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                int selection = GetSlotIndexUnderCursor();
                if (selection > -1)
                {
                    UpdateSelection(selection);
                }
            }
        }

        public int GetSlotIndexUnderCursor()
        {
            var pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = Input.mousePosition;

            var raycastResults = new List<RaycastResult>();

            EventSystem.current.RaycastAll(pointerData, raycastResults);

            if (raycastResults.Count > 0)
            {
                // Only the topmost hit counts, and only when it is a slot's own transform. A hit
                // on a slot's child or on any other object returns -1.
                return System.Array.IndexOf(slots, raycastResults[0].gameObject.transform);
            }

            return -1;
        }

        public void OnCreate()
        {
            SoundManager.GetInstance().PlaySound("assign", false, -1, -1);
            // A hard limit of ten profiles, checked separately from the number of slots.
            if (UserProfileManager.GetInstance().profiles.Length >= 10)
            {
                UIMessageWindow.instance.ShowDialog(TR._("ui.message.maxprofilecount"));
				return;
            }
            UIProfileCreateWindow.instance.Show();
        }

        public void OnRemove()
        {
            SoundManager.GetInstance().PlaySound("assign", false, -1, -1);
            // Only a visible slot, meaning one that holds a profile, can be removed.
            if (slots[selectedIndex].gameObject.activeSelf)
            {
                UIPromptWindow.instance.ShowPrompt(TR._("ui.message.suredeleteprofile"), () =>
                {
                    // Records whether the profile being removed is the current one before the
                    // removal shifts the indices.
                    bool wasSelected = false;
                    if (UserProfileManager.instance.profiles.Length > 0
                        && UserProfileManager.instance.profiles[selectedIndex].selected)
                    {
                        wasSelected = true;
                    }
                    UserProfileManager.instance.RemoveProfile(selectedIndex);
                    if (UserProfileManager.instance.profiles.Length > 0 && wasSelected)
                    {
                        // If the current profile was removed and others remain, the first profile
                        // becomes current.
                        UserProfileManager.instance.SelectProfile(UserProfileManager.instance.profiles[0]);
                        RefreshState();
                        UIProfileDisplay.instance.Refresh();
                    }
                    else
                    {
                        RefreshState();
                        if (UserProfileManager.instance.profiles.Length == 0)
                        {
                            // Removing the last profile opens the creation dialog at once.
                            OnCreate();
                        }
                    }
                }, () =>
                {

                });
            }
            // Runs as soon as the prompt opens, before the user confirms. The confirm path calls
            // RefreshState, which updates the scroll again.
            UpdateScroll(UserProfileManager.GetInstance());
        }

        public void OnSelect()
        {
            Debug.Log("On Select!");
            SoundManager.GetInstance().PlaySound("assign", false, -1, -1);
            UserProfileManager.instance.SelectProfile(UserProfileManager.instance.profiles[selectedIndex]);
            UIProfileDisplay.instance.Refresh();
            UserProfileManager.GetInstance().Save();
            // base.Hide skips a second click sound after the one played above.
            base.Hide();
        }
        public override void Hide()
        {
            SoundManager.GetInstance().PlaySound("assign", false, -1, -1);
            base.Hide();
        }
    }
}
