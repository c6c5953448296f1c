/*
 * Deactivates its GameObject in Awake when ForEdition is EditionSE, the enum default; objects
 * marked EditionCE stay active.
 */
using UnityEngine;

public class EditionSwitcher : MonoBehaviour
{
    #region Globals Public
    public Edition ForEdition;
    #endregion

    #region Unity Events*
    private void Awake()
    {
        if (ForEdition == Edition.EditionSE)
        {
            this.gameObject.SetActive(false);
        }
    }
    #endregion

    #region Nested
    public enum Edition
    {
        EditionSE = 0,
        EditionCE = 1
    }
    #endregion
}
