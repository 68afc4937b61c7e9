// Plain stand-in for the billing (in-app purchase) service: the store is ready and refuses purchases.
using UnityEngine;

public class InAppController : MonoBehaviour
{
    private static InAppController m_instance;

    public static InAppController Instance
    {
        get
        {
            if (m_instance == null)
                m_instance = FindObjectOfType<InAppController>();
            if (m_instance == null)
                m_instance = new GameObject("InAppController").AddComponent<InAppController>();
            return m_instance;
        }
    }

    public bool IsInitialized => true;
    public bool IsPurchasedNoAds { get; private set; }

    public void BuyNoAds()
    {
        Debug.Log("InAppController: no-ads purchase refused, nothing changed");
    }

    // For tests only: does what a completed purchase does. No start, setting or example calls it.
    public void MarkNoAdsPurchasedForTest()
    {
        IsPurchasedNoAds = true;
        InAppSceneAgent.Instance?.UpdateElements();
    }
}
