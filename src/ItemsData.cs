/*
 * Defines the shop item list asset: each unit carries display, sound and balance settings plus a
 * lock state stored in player prefs under a key built from its name. Instance loads the asset from
 * Resources on first access and keeps it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Scriptables/ItemsData", fileName = "ItemsData.asset")]
public class ItemsData : ScriptableObject
{
    [Serializable]
    public class Unit
    {
        public string name;
        public Texture texture;
        public AudioClip engineSoundClip;
        [Range(0f, 1f)]
        public float engineSoundVolume = 1f;
        public Balance balance;

        [SerializeField]
        private bool initialLock;
        private bool? m_isLocked;

        /// <summary>
        /// Units with the same name share one pref key and so one lock state.
        /// </summary>
        private string PrefsKey => "Shop_Item_" + name;

        private bool PrefsLock {
            get => PlayerPrefsUtility.Get(PrefsKey, true);
            set => PlayerPrefsUtility.Set(PrefsKey, value);
        }

        public bool IsLocked {
            get {
                // Computed once and cached: a unit is locked only if initialLock is set and the
                // stored pref, read with true as its fallback argument, is true.
                if (m_isLocked == null)
                    m_isLocked = initialLock && PrefsLock;

                return m_isLocked.Value;
            }

            // Updates the cache and the pref together, so later reads skip the stored value.
            set {
                m_isLocked = value;
                PrefsLock = value;
                OnSetLock?.Invoke(value);
            }
        }

        public Action<bool> OnSetLock;

        [Serializable]
        public class Balance
        {
            public float maxFuel;
            public float angularDamping;
            public float gasForce;
        }
    }

    private static ItemsData m_instance;
    public static ItemsData Instance {
        get {
            if (m_instance == null)
                m_instance = Resources.Load<ItemsData>("Data/ItemsData");

            return m_instance;
        }
    }

    public List<Unit> units;
}
