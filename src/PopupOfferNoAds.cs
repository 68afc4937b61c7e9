using System.Linq;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Пример оффера, выдающего вместе с отключением рекламы рандомного заблокированного юнита (или монеты, если все юниты открыты).
/// </summary>
public class PopupOfferNoAds : PopupView
{
    private static PopupOfferNoAds m_instance;
    [Header("Offer")]
    public RawImage offerImage;
    public Texture coinsTexture;
    public static PopupOfferNoAds Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<PopupOfferNoAds>();
            }
            return m_instance;
        }
    }
    protected override void StartShow()
    {
        base.StartShow();
        IsActive = true;
        // Берём рандомного заблокированного юнита и при покупке выдаём его игроку открытым.

        ItemsData.Unit lockedItem = ItemsData.Instance.units.Where(x => x.IsLocked).OrderBy(_ => UnityEngine.Random.value).FirstOrDefault();
        // Null when no unit is locked, so the bonus falls back to coins.
        if (lockedItem != null)
        {
            // Captures the unit picked on this show; each new show picks again.
            InAppSceneAgent.Instance.ExtraPurchaseNoAdsAction = () => lockedItem.IsLocked = false;
            offerImage.texture = lockedItem.texture;
        }
        else
        {
            InAppSceneAgent.Instance.ExtraPurchaseNoAdsAction = MoneyManager.Instance.RegisterRewardForNoAdsExtra;
            offerImage.texture = coinsTexture;
        }


        // Must follow the assignment above, which replaces handlers left from an earlier show.
        // Adding it after keeps the coin buttons refresh running once the bonus is granted.
        InAppSceneAgent.Instance.ExtraPurchaseNoAdsAction += ShopManager.Instance.DefineCoinsButtons;
    }
}
