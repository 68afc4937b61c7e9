/*
 * Holds two inspector-set references: a grid layout and a game object.
 */
using UnityEngine;
using UnityEngine.UI;

public class iOS : MonoBehaviour
{
    [SerializeField] private GridLayoutGroup optionsGridLayoutGroup;
    [SerializeField] private GameObject buttonNoAds;
}
