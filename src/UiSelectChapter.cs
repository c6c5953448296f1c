/*
 * Chapter selection window, reachable through a static instance. Awake hides it and takes
 * MainMenuController.LoadBonusLevel as the bonus button's action. Each Show rechecks in the
 * profile whether the bonus chapter is unlocked, and wires the bonus button either to that action
 * or to a locked-hint message. A freshly created default profile also opens the mode selection
 * window.
 */
using Game.Classes;
using Game.Services;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Components
{
	public class UiSelectChapter : BaseWindow
	{

		public static UiSelectChapter instance
		{
			get
			{
				return _instance;
			}
		}
		private static UiSelectChapter _instance;

		public string mapName = "map";

		public LockedPanel lockedPanel;

		InputField inputField;
		bool bonusState;

		public Button bonusChapter;
		public override void Awake()
		{
			base.Awake();
			_instance = this;

			inputField = GetComponentInChildren<InputField>();
			gameObject.SetActive(false);

			bonusState = BonusIsLocked();

			MainMenuController menu = FindObjectOfType<MainMenuController>();
			if (menu != null)
			{
				defaultAction = new UnityEngine.Events.UnityAction(menu.LoadBonusLevel);
			}
		}

		UnityEngine.Events.UnityAction defaultAction;

		public override void Show()
		{
			base.Show();
			this.bonusState = this.BonusIsLocked();

			LockedPanel[] panels = GetComponentsInChildren<LockedPanel>();

			if (bonusChapter != null)
			{
				if (this.BonusIsLocked())
				{
					// Both listeners are removed before one is added, so repeated Show calls never
					// stack handlers or leave the wrong one attached.
					bonusChapter.onClick.RemoveListener(defaultAction);
					bonusChapter.onClick.RemoveListener(ShowLockedWindow);
					bonusChapter.onClick.AddListener(ShowLockedWindow);
				}
				else
				{
					bonusChapter.onClick.RemoveListener(ShowLockedWindow);
					bonusChapter.onClick.RemoveListener(defaultAction);
					bonusChapter.onClick.AddListener(defaultAction);
				}
			}

			if (UserProfileManager.GetInstance().CreatedDefaultProfile)
			{
				if (UIModeSelectWindow.instance != null)
				{
					UIModeSelectWindow.instance.Show();
				}
			}
		}

		private void ShowLockedWindow()
		{
			// The hint is already translated, so it is shown whole instead of being used as a
			// format argument.
			if (UiSavePanelWindow.instance != null)
				UiSavePanelWindow.instance.Show(TR._("ui.mainmenu.hint0-unlockbonuschapter"), true);
		}

		public override void Hide()
		{
			SoundManager.GetInstance().PlaySound("assign");

			base.Hide();
		}

		/// <summary>
		/// The bonus chapter counts as locked when there is no profile manager or profile, or when
		/// the mode-prefixed bonuslevelactive flag is false.
		/// </summary>
		private bool BonusIsLocked()
		{
			var profileManager = UserProfileManager.GetInstance();
			var profile = profileManager == null ? null : profileManager.GetCurrentProfile(true);

			return profile == null || !(profile.GetStorageObject<bool>(profile.MODE_PREFIX("bonuslevelactive")));
		}
	}
}
