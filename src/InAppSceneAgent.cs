/*
 * The scene side of the no-ads purchase: it shows or hides the no-ads objects from
 * InAppController's state on Start and on each UpdateElements call, and passes on buy and popup
 * requests.
 */
using UnityEngine;

public class InAppSceneAgent : MonoBehaviour
{
    private static InAppSceneAgent m_instance = null;
    
    public static InAppSceneAgent Instance
    {
        get
        {
            // Found by a scene search on first use and cached; it stays null, and is searched
            // again, while no agent exists.
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<InAppSceneAgent>();
            }

            return m_instance;
        }
    }
    
    public GameObject[] noAdsObjects;
    public PopupView noAdsPopup;

    public System.Action ExtraPurchaseNoAdsAction = null;
    public System.Action<GameObject> ShowNoAdsButtonAction = null;
    
    public void UpdateElements()
    {
        // Hiding covers both a finished purchase and a controller not yet initialized, so
        // ExtraPurchaseNoAdsAction runs in both cases.
        if (InAppController.Instance.IsInitialized && !InAppController.Instance.IsPurchasedNoAds)
        {
            ShowNoAdsButtons();
        }
        else
        {
            HideNoAds();
        }
    }

    void Start()
    {
        UpdateElements();
    }

    public void BuyNoAds()
    {
        InAppController.Instance.BuyNoAds();
    }

    public void HideNoAds()
    {
        foreach (var noAdsObj in noAdsObjects)
        {
            noAdsObj.SetActive(false);
        }

        ExtraPurchaseNoAdsAction?.Invoke();
    }

    private void ShowNoAdsButtons()
    {
        foreach (var noAdsObj in noAdsObjects)
        {
            noAdsObj.SetActive(true);
            // Runs once per object, after that object is activated.
            ShowNoAdsButtonAction?.Invoke(noAdsObj);
        }
    }

    public void ShowNoAdsPopup()
    {
        noAdsPopup.Show();
    }
}
