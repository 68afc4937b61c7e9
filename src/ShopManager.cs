/*
 * Sets up the coin buttons: each ItemsData unit's button shows only while that unit is locked, and
 * is clickable only when MoneyManager's currency reaches price.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopManager : MonoBehaviour
{
    private static ShopManager m_instance = null;

    /// <summary>
    /// One per ItemsData unit, in the same order.
    /// </summary>
    public Button[] coinsButtons;
    public int price;

    public static ShopManager Instance {
        get {
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<ShopManager>();
            }

            return m_instance;
        }
    }

    public void DefineCoinsButtons()
    {
        var units = ItemsData.Instance.units;
        // coinsButtons needs at least as many entries as there are units.
        for (int i = 0; i < units.Count; i++)
        {
            coinsButtons[i].gameObject.SetActive(units[i].IsLocked);
            coinsButtons[i].interactable = MoneyManager.Instance.Currency >= price;
        }
    }
}
