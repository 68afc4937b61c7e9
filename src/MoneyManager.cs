/*
 * Holds the coin balance, saved through PlayerPrefsUtility under one key and loaded in Awake, plus
 * a tally of coins gained in the current level. Every change passes through RegisterChange, which
 * saves, raises OnRegisteredChange and refreshes the level texts and double-coins offers. Update
 * moves the shown balance toward the real one each frame. Ad requests give RewardedAds the reward
 * methods as callbacks.
 */
using System;
using DTools.DLocalizeMe;
using UnityEngine;
using UnityEngine.UI;

public class MoneyManager : MonoBehaviour
{
    private static MoneyManager m_instance = null;

    private const string PREFS_CODE = "coin";
    private const int DEFAULT_CURRENCY = 0;

    private const int VISUAL_LATENCY = 7;

    [Header("UI")]
    public Text[] currencyTexts;
    private int visualCurrency;
    public GameObject[] freeMoneyOffers;
    public Text[] levelCurrencyTexts;
    public GameObject[] doubleCoinsOffers;
    public int Currency { get; private set; }
    public int LevelCurrency { get; private set; }

    [Header("Reward")]
    public AudioComponent rewardAudio;

    public Action<int> OnRegisteredChange;
    public Action<bool> OnVisualIncome;
    
    public static MoneyManager Instance {
        get {
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<MoneyManager>();
            }

            return m_instance;
        }
    }
    public void RegisterChange(int amount)
    {
        // Saved before listeners run; negative amounts lower LevelCurrency too.
        Currency += amount;
        Save();
        OnRegisteredChange?.Invoke(amount);

        LevelCurrency += amount;
        foreach (var text in levelCurrencyTexts)
        {
            text.text = LevelCurrency.ToString();
        }

        foreach (var doubleCoinsOffer in doubleCoinsOffers)
        {
            // Offers show only while the level tally is positive.
            doubleCoinsOffer.SetActive(LevelCurrency > 0);
        }
    }
    
    void Awake()
    {
        Load();
    }

    void Update()
    {
        UpdateVisual();
    }

    private void UpdateVisual()
    {
        int diff = Currency - visualCurrency;
        // Raised every frame, and true only while the shown balance is below the real one.
        OnVisualIncome?.Invoke(diff > 0);
        
        int adding = 1;
        
        // Adds rising powers of 7 while the remaining diff, divided by 7 each pass, stays at least
        // 7. For diff 100 it adds 1, diff becomes 14, it adds 7, diff becomes 2 and it stops: 8
        // this frame. A gap below 7 moves by 1 a frame, and diff 0 adds nothing.
        do
        {
            visualCurrency += adding * Math.Sign(diff);

            diff /= VISUAL_LATENCY;
            adding *= VISUAL_LATENCY;
        } while (Mathf.Abs(diff) >= VISUAL_LATENCY);
        
        foreach (var text in currencyTexts)
        {
            text.text = visualCurrency.ToString();
        }
    }

    private void Save()
    {
        PlayerPrefsUtility.Set(PREFS_CODE, Currency);
    }

    private void Load()
    {
        Currency = PlayerPrefsUtility.Get(PREFS_CODE, DEFAULT_CURRENCY);
        
        // Starting the shown value at the loaded balance avoids a count-up on launch; UpdateVisual
        // then only writes the texts.
        visualCurrency = Currency;
        UpdateVisual();
        
        // The value is read from BalanceData each time the token is substituted.
        Substitute.RegisterSpecial("%coins_for_reward%", () => BalanceData.Instance.coinsForRewardedVideo.ToString());
    }

    public void OfferRewardedAds()
    {
        RewardedAds.Instance.DirectCall(RewardedAds.AdsCase.MoreCoins, null, RegisterRewardForAds);
    }

    public void OfferNotEnoughCoinsAds()
    {
        RewardedAds.Instance.ShowPopup(RewardedAds.AdsCase.NotEnoughCoins, RegisterRewardForAds);
    }
    
    public void RegisterRewardForAds()
    {
        int rewardValue = BalanceData.Instance.coinsForRewardedVideo;
        RegisterChange(rewardValue);

        rewardAudio?.Execute();
        
        // The view is recorded before UpdateFreeMoneyButtons reads
        // TimeInfo.CanShowAnotherRewardedVideo.
        TimeInfo.RewardedVideoShown();
        UpdateFreeMoneyButtons();
        ShopManager.Instance.DefineCoinsButtons();
    }

    public void RegisterRewardForNoAdsExtra()
    {
        int rewardValue = BalanceData.Instance.coinsForNoAdsExtra;
        RegisterChange(rewardValue);
        
        rewardAudio?.Execute();
    }

    public void UpdateFreeMoneyButtons()
    {
        bool canShowRewardedVideo = TimeInfo.CanShowAnotherRewardedVideo;
        foreach (var offer in freeMoneyOffers)
        {
            offer.SetActive(canShowRewardedVideo);
        }
    }

    public void ResetLevelCurrency()
    {
        LevelCurrency = 0;
        foreach (var text in levelCurrencyTexts)
        {
            text.text = LevelCurrency.ToString();
        }

        foreach (var doubleCoinsOffer in doubleCoinsOffers)
        {
            doubleCoinsOffer.SetActive(false);
        }
    }

    public void OfferDoubleCoins()
    {
        RewardedAds.Instance.DirectCall(RewardedAds.AdsCase.DoubleCoins, null, RegisterDoubleCoinsReward);
    }

    private void RegisterDoubleCoinsReward()
    {
        // Adding LevelCurrency again doubles the level's earnings. RegisterChange has just shown
        // the offers because the tally is positive, so they are hidden again below.
        RegisterChange(LevelCurrency);
        
        rewardAudio?.Execute();
        
        foreach (var doubleCoinsOffer in doubleCoinsOffers)
        {
            doubleCoinsOffer.SetActive(false);
        }
        
        ShopManager.Instance.DefineCoinsButtons();
    }
}
