// Plain stand-in for the rewarded-ad service: every ad is watched to the end and rewarded.
using System;
using UnityEngine;

public class RewardedAds : MonoBehaviour
{
    private static RewardedAds m_instance;

    public enum AdsCase { MoreCoins, NotEnoughCoins, DoubleCoins }

    public static RewardedAds Instance
    {
        get
        {
            if (m_instance == null)
                m_instance = FindObjectOfType<RewardedAds>();
            if (m_instance == null)
                m_instance = new GameObject("RewardedAds").AddComponent<RewardedAds>();
            return m_instance;
        }
    }

    public void DirectCall(AdsCase adsCase, Action onFail, Action onReward)
    {
        ShowPopup(adsCase, onReward);
    }

    public void ShowPopup(AdsCase adsCase, Action onReward)
    {
        Debug.Log("RewardedAds: " + adsCase + " ad watched to the end");
        onReward?.Invoke();
    }
}
