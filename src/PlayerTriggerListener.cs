/*
 * On trigger entry, destroys a Fuel- or Coin-tagged object, then refills the player's fuel or adds
 * 1 to 5 money, since the integer Range excludes 6.
 */
using UnityEngine;
using System;

[Serializable]
public class PlayerTriggerListener : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Fuel")) {
            Destroy(other.gameObject);
            PlayerController.Instance.MaxOutFuel();
            PlayerController.Instance.fuelPicked.Execute();
        }

        else if (other.CompareTag("Coin")) {
            Destroy(other.gameObject);
            MoneyManager.Instance.RegisterChange(UnityEngine.Random.Range(1, 6));
            PlayerController.Instance.coinPicked.Execute();
        }
    }
}
