/*
 * Waits a random time between minInterval and maxInterval seconds, then plays the sibling
 * AudioComponent, and repeats this without end.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioComponent))]
public class AmbientSound : MonoBehaviour
{
	private AudioComponent thisAudio;

	public float minInterval;
	public float maxInterval;

	private void Awake()
	{
		thisAudio = GetComponent<AudioComponent>();
	}

	private IEnumerator Start()
	{
		while (true)
		{
			yield return new WaitForSeconds(Random.Range(minInterval, maxInterval));
			thisAudio.Execute();
		}
	}
}
