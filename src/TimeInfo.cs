/*
 * Limits rewarded videos to maxFreeMoneyOffersPerDay in any 24 hours and keeps each show time in a
 * numbered PlayerPrefs slot. On first access, the instance loads the slots that are under 24 hours
 * old. Each query drops entries over 24 hours old before comparing the count with the limit, and
 * each show is recorded in the lowest free slot.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class TimeInfo : MonoBehaviour
{
    public int maxFreeMoneyOffersPerDay = 10;
    string rewardedVideoPrefsKeyPrefix = "Reward_Time_";
    /// <summary>
    /// Times are written and parsed with this culture, so stored strings read back the same way.
    /// </summary>
    System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");

    static TimeInfo m_instance;
    static TimeInfo Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<TimeInfo>();
                m_instance.Init();
            }
            return m_instance;
        }
    }

    System.DateTime startupTime;
    Dictionary<int, System.DateTime> rewardedVideoTimes;
    public static void RewardedVideoShown()
    {
        Instance.NoticeRewardedVideoShow();
    }
    public static bool CanShowAnotherRewardedVideo
    {
        get
        {
            Instance.UpdateRewardedVideoTimes();
            // With the default limit of 10, ten live entries make this false.
            return Instance.rewardedVideoTimes.Count < Instance.maxFreeMoneyOffersPerDay;
        }
    }

    void Init()
    {
        startupTime = DateTime.UtcNow;
        rewardedVideoTimes = new Dictionary<int, System.DateTime>(maxFreeMoneyOffersPerDay);
        for (int i = 0; i < maxFreeMoneyOffersPerDay; i++)
        {
            var prefsKey = rewardedVideoPrefsKeyPrefix + i;
            if (PlayerPrefs.HasKey(prefsKey))
            {
                var date = System.DateTime.Parse(PlayerPrefs.GetString(prefsKey), provider);
                // Slots 24 hours old or more are not loaded, but their stored strings remain.
                if ((startupTime - date).TotalHours < 24)
                {
                    rewardedVideoTimes.Add(i, date);
                }
            }
        }
    }

    void UpdateRewardedVideoTimes(DateTime? refNow = null)
    {
        var now = refNow ?? DateTime.UtcNow;
        foreach (var key in new List<int>(rewardedVideoTimes.Keys))
        {
            if ((now - rewardedVideoTimes[key]).TotalHours > 24)
            {
                rewardedVideoTimes.Remove(key);
            }
        }
        Debug.Log("TimeInfo: " + rewardedVideoTimes.Count + " free-money-videos shown in 24h");
    }

    void NoticeRewardedVideoShow()
    {
        DateTime now = DateTime.UtcNow;
        UpdateRewardedVideoTimes(now);
        // If every slot is taken, the show is not recorded.
        for (int i = 0; i < maxFreeMoneyOffersPerDay; i++)
        {
            if (!rewardedVideoTimes.ContainsKey(i))
            {
                rewardedVideoTimes.Add(i, now);
                // This overwrites any older time stored under the same slot key.
                PlayerPrefs.SetString(rewardedVideoPrefsKeyPrefix + i, now.ToString(provider));
                return;
            }
        }
    }
}
