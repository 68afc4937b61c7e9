using UnityEngine;

/// <summary>
/// Typed PlayerPrefs access for int and bool (kept as 0/1).
/// </summary>
public static class PlayerPrefsUtility
{
    public static T Get<T>(string key, T defaultValue)
    {
        if (defaultValue is bool b)
        {
            return (T)(object)(PlayerPrefs.GetInt(key, b ? 1 : 0) != 0);
        }

        return (T)(object)PlayerPrefs.GetInt(key, (int)(object)defaultValue);
    }

    public static void Set<T>(string key, T value)
    {
        PlayerPrefs.SetInt(key, value is bool b ? (b ? 1 : 0) : (int)(object)value);
    }
}
