/*
 * Picks one planet setup at random from those that have globes and applies it, setting the skybox,
 * fog colour and fog range, one random globe and the track texture. The applied setup is kept in
 * PlanetSetup.Current, and the scene's Sky is found on first access and cached.
 */
using System;
using System.Linq;

using UnityEngine;

public class Sky : MonoBehaviour
{

    static Sky m_instance;
    public static Sky Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<Sky>();
            }
            return m_instance;
        }
    }

    public PlanetSetup[] planets;

    public void Create()
    {
        var nonEmptyPlanets = planets.Where(x => x.globes != null && x.globes.Length > 0);
        if (nonEmptyPlanets.Count() > 0)
        {
            // Ordering by a random key per element and taking the first gives a random pick.
            nonEmptyPlanets.OrderBy(_ => UnityEngine.Random.value).First().Apply();
        }
    }


    [Serializable]
    public class PlanetSetup
    {
        public static PlanetSetup Current { get; private set; }

        public Material skyboxMaterial;
        public Track.TextureSetup trackTexture;
        public Color fogColor;
        public SkyGlobe[] globes;

        public void Apply()
        {
            RenderSettings.skybox = skyboxMaterial;
            RenderSettings.fogColor = fogColor;
            var farClip = Camera.main.farClipPlane;
            // Fog starts at a third of the far clip plane, so a far clip of 1000 gives fog from
            // 330 to 1000.
            RenderSettings.fogStartDistance = farClip * 0.33f;
            RenderSettings.fogEndDistance = farClip;
            if (globes != null && globes.Length > 0)
            {
                globes[UnityEngine.Random.Range(0, globes.Length)].Activate();
            }
            trackTexture.RandomizeTexture();
            Current = this;
        }
    }
}
