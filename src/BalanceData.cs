/*
 * Holds two coin amounts in an asset loaded from Resources "Data/BalanceData" on the first
 * Instance read; a null result is retried on the next read.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Scriptables/BalanceData", fileName = "BalanceData.asset")]
public class BalanceData : ScriptableObject
{
    private static BalanceData m_instance;
    public static BalanceData Instance {
        get {
            if (m_instance == null)
                m_instance = Resources.Load<BalanceData>("Data/BalanceData");

            return m_instance;
        }
    }

    public int coinsForRewardedVideo;
    public int coinsForNoAdsExtra;
}
