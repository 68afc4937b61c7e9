/*
 * Holds the player's fuel, balance and pickup sounds, plus input queries as delegates that stay
 * null until assigned; MaxOutFuel fills Fuel to balance.maxFuel, and Instance finds and caches the
 * component on first read.
 */
using System;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    private static PlayerController m_instance = null;

    public AudioComponent fuelPicked, coinPicked;
    public ItemsData.Unit.Balance balance;

    public Func<bool> IsTouched;
    public Func<float> GetTouchDX, GetTouchDDX;

    public float Fuel { get; private set; }

    public static PlayerController Instance {
        get {
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<PlayerController>();
            }

            return m_instance;
        }
    }

    public void MaxOutFuel()
    {
        Fuel = balance.maxFuel;
    }
}
