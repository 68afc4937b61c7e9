/*
 * Checks the coin economy on the scene that GameScene.Create builds: Wired builds it, keeps the
 * texts, offers and shop buttons that the tests read, sets the daily view cap and runs one frame.
 * Tests then call MoneyManager and ShopManager and check currency, shown text, played sounds and
 * PlayerPrefs, where reward view times are kept as fr-FR date strings in numbered Reward_Time_
 * slots.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DTools;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The game scene as GameScene.Create builds it, and the parts of it that the tests read.
public static class Wired
{
    public static Text coins, level;
    public static GameObject free, dbl;
    public static Button[] buttons;

    public static MoneyManager Build(int maxViews = 10)
    {
        coins = GameScene.Create().coinText;
        var mm = MoneyManager.Instance;
        (level, free, dbl, buttons) = (mm.levelCurrencyTexts[0], mm.freeMoneyOffers[0], mm.doubleCoinsOffers[0], ShopManager.Instance.coinsButtons);
        UnityEngine.Object.FindObjectOfType<TimeInfo>().maxFreeMoneyOffersPerDay = maxViews;
        Host.RunFrame(0.02f);
        return mm;
    }

    public static string Played => string.Join(",", AudioManager.Instance.soundSource.oneShots.Select(c => c.name));
}

public class MoneyTests : EngineTest
{
    static readonly CultureInfo Fr = new CultureInfo("fr-FR");
    /// <summary>
    /// Parsed with fr-FR because the slot strings are in that format, and the slot tests also write
    /// them with Fr; another culture could swap day and month.
    /// </summary>
    static DateTime Saved(int slot) => DateTime.Parse(PlayerPrefs.GetString("Reward_Time_" + slot), Fr);
    static int Shown => int.Parse(Wired.coins.text);

    [Fact]
    public void CoinsAreSavedShownAndCountedUp()
    {
        var mm = Wired.Build();
        var income = new List<bool>();
        var shown = new List<int>();
        mm.OnVisualIncome = income.Add;
        mm.RegisterChange(100);
        Assert.Equal((100, 100, "100", true), (mm.Currency, mm.LevelCurrency, Wired.level.text, Wired.dbl.activeSelf));
        for (int i = 0; i < 60; i++) { Host.RunFrame(0.02f); shown.Add(Shown); }
        // The shown value climbs 8 per frame while at least 49 is left and 1 per frame after that:
        // 56 leaves 44, so it goes 57, 58, reaching 100 on frame 7 + 44 = 51, the last frame that
        // reports income.
        Assert.Equal(new[] { 8, 16, 24, 32, 40, 48, 56, 57, 58 }, shown.Take(9));
        Assert.Equal((100, 100), (shown.Max(), shown.Last()));
        Assert.Equal(Enumerable.Range(0, 60).Select(i => i < 51), income);
        mm.ResetLevelCurrency();
        Assert.Equal((0, "0", false), (mm.LevelCurrency, Wired.level.text, Wired.dbl.activeSelf));
        UnityEngine.Object.DestroyImmediate(mm.gameObject);
        // A fresh manager reads 100 back, so the balance was saved when it changed.
        Assert.Equal(100, new GameObject("MoneyManager").AddComponent<MoneyManager>().Currency);
    }

    [Theory]
    [InlineData(48, 1)]
    [InlineData(49, 8)]
    [InlineData(-100, -8)]
    public void ShownBalanceStepsBySumsOfPowersOfSeven(int gap, int step)
    {
        PlayerPrefs.SetInt("coin", 1000);
        var mm = Wired.Build();
        Assert.Equal(1000, Shown);
        bool? income = null;
        mm.OnVisualIncome = b => income = b;
        mm.RegisterChange(gap);
        Host.RunFrame(0.02f);
        // Step 8 is 7 + 1 and applies from a gap of 49 = 7² upward; a negative gap steps down and
        // neither reports income nor shows the double offer.
        Assert.Equal((1000 + step, gap > 0, gap > 0), (Shown, income.Value, Wired.dbl.activeSelf));
    }

    [Fact]
    public void RewardAdsAddCoinsPlayRecordAndRefresh()
    {
        var mm = Wired.Build();
        Wired.free.SetActive(false);
        mm.OfferRewardedAds();
        Assert.Equal((50, "reward", true), (mm.Currency, Wired.Played, Wired.free.activeSelf));
        Assert.Equal(new[] { false, true, true }, Wired.buttons.Select(b => b.gameObject.activeSelf));
        // 50 coins cannot buy a unit; the next +50 reaches the 100 at which the button turns
        // interactable.
        Assert.False(Wired.buttons[1].interactable);
        mm.OfferNotEnoughCoinsAds();
        Assert.Equal((100, true), (mm.Currency, Wired.buttons[1].interactable));
        Assert.True(PlayerPrefs.HasKey("Reward_Time_1"));
        // Doubling adds the level's 100 coins again, lifting both totals to 200, and hides the
        // offer.
        mm.OfferDoubleCoins();
        Assert.Equal((200, 200, false), (mm.Currency, mm.LevelCurrency, Wired.dbl.activeSelf));
        // The no-ads reward adds 500, and each of the four rewards so far played one "reward"
        // clip.
        mm.RegisterRewardForNoAdsExtra();
        Assert.Equal((700, "reward,reward,reward,reward"), (mm.Currency, Wired.Played));
        var texts = new GameObject("Texts").AddComponent<DTextSource>();
        texts.resource = "Localization";
        // The placeholder is filled with the same 50-coin reward.
        Assert.Equal("Watch for 50 coins", texts.GetLocalText("Watch for %coins_for_reward% coins"));
    }

    [Fact]
    public void DailyLimitHidesFreeMoneyOffers()
    {
        var mm = Wired.Build(2);
        mm.OfferRewardedAds();
        Assert.True(Wired.free.activeSelf);
        mm.OfferRewardedAds();
        Assert.False(Wired.free.activeSelf);
        mm.OfferRewardedAds();
        // A view past the cap of two writes no third slot.
        Assert.False(PlayerPrefs.HasKey("Reward_Time_2"));
        Assert.All(new[] { 0, 1 }, i => Assert.InRange((DateTime.UtcNow - Saved(i)).TotalSeconds, 0, 5));
    }

    [Theory]
    [InlineData(23, false)]
    [InlineData(25, true)]
    public void StoredViewsHoldTheirSlotForADay(double hoursAgo, bool freed)
    {
        // Slot 0 is 23 or 25 hours old and slot 1 is one hour old; only at 25 hours has slot 0
        // expired, which frees the offer, and the next view then reuses slot 0.
        PlayerPrefs.SetString("Reward_Time_0", DateTime.UtcNow.AddHours(-hoursAgo).ToString(Fr));
        PlayerPrefs.SetString("Reward_Time_1", DateTime.UtcNow.AddHours(-1).ToString(Fr));
        var mm = Wired.Build(2);
        mm.UpdateFreeMoneyButtons();
        Assert.Equal(freed, Wired.free.activeSelf);
        mm.OfferRewardedAds();
        Assert.Equal(freed, (DateTime.UtcNow - Saved(0)).TotalHours < 1);
        Assert.False(Wired.free.activeSelf);
    }

    [Theory]
    [InlineData(99, false)]
    [InlineData(100, true)]
    public void ShopCoinButtonsShowForLockedUnitsWhileAffordable(int coins, bool interactable)
    {
        PlayerPrefs.SetInt("coin", coins);
        Wired.Build();
        ShopManager.Instance.DefineCoinsButtons();
        // With fresh prefs the first button stays hidden and the other two show; 99 coins leaves
        // them disabled, and 100 enables them.
        Assert.Equal(new[] { false, true, true }, Wired.buttons.Select(b => b.gameObject.activeSelf));
        Assert.All(Wired.buttons, b => Assert.Equal(interactable, b.interactable));
    }

    [Fact]
    public void UnitLocksLoadFromDataAndSave()
    {
        PlayerPrefsUtility.Set("Shop_Item_Jeep", true);
        PlayerPrefsUtility.Set("Shop_Item_Truck", false);
        var units = ItemsData.Instance.units;
        Assert.Equal("Jeep,Truck,Buggy", string.Join(",", units.Select(u => u.name)));
        // With these stored flags only Buggy stays locked; unlocking it calls OnSetLock with false
        // and saves 0 under its key.
        Assert.Equal(new[] { false, false, true }, units.Select(u => u.IsLocked));
        bool? told = null;
        units[2].OnSetLock = v => told = v;
        units[2].IsLocked = false;
        Assert.Equal((false, false, 0), (units[2].IsLocked, told.Value, PlayerPrefs.GetInt("Shop_Item_Buggy", 1)));
    }
}
