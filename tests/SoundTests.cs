/*
 * Checks AudioManager and AudioComponent. Sounds go to the manager's sound source as one-shots,
 * music plays on extra AudioSources on the manager, and AmbientSound repeats a clip at random
 * intervals. Each test gets a fresh manager, created after the base constructor has reset the
 * host.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static AudioComponent.AudioType;

public class SoundTests : EngineTest
{
    readonly AudioManager am;
    public SoundTests() => am = new GameObject("Audio").AddComponent<AudioManager>();
    static AudioClip Clip(string n) => AudioClip.Create(n, 10, 1, 10, false);
    /// <summary>
    /// Every source except the sound source counts as a music track.
    /// </summary>
    AudioSource[] Tracks => am.GetComponents<AudioSource>().Where(s => s != am.soundSource).ToArray();
    List<AudioClip> Shots => am.soundSource.oneShots;

    static AudioComponent Comp(AudioComponent.AudioType type, AudioClip clip, params AudioClip[] alt)
    {
        // Every component plays at volume 0.5, which the assertions expect.
        var c = new GameObject("c").AddComponent<AudioComponent>();
        (c.type, c.clip, c.altClips, c.volume) = (type, clip, alt, 0.5f);
        return c;
    }

    [Fact]
    public void SoundPlaysAtItsVolumeOnStartAndClick()
    {
        var a = Clip("a");
        var c = Comp(Sound, a);
        var button = new GameObject("b").AddComponent<Button>();
        (c.executeOnStart, c.onClickAttachment) = (true, new[] { button, null });
        // The null attachment adds no play, so only the start play and the click are recorded.
        Host.RunFrame(0.1f);
        button.onClick.Invoke();
        Assert.Equal(new[] { a, a }, Shots);
        Assert.Equal(new[] { 0.5f, 0.5f }, am.soundSource.oneShotVolumes);
        Assert.Empty(Tracks);
    }

    [Fact]
    public void ExecutePicksDistinctClipsAlike()
    {
        AudioClip a = Clip("a"), b = Clip("b");
        // Null and duplicate alternatives are ignored: under a fixed seed, a and b are each picked
        // about half of 400 times.
        var c = Comp(Sound, a, null, a, a, b);
        Random.InitState(1);
        for (int i = 0; i < 400; i++) c.Execute();
        Assert.InRange(Shots.Count(x => x == a), 170, 230);
        // With no usable clip at all, Execute throws.
        Assert.Throws<System.InvalidOperationException>(() => Comp(Sound, null, new AudioClip[1]).Execute());
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, true)]
    public void MusicPlaysWithItsSettingsAndStopsOthers(bool stopOther, bool muteWithSounds)
    {
        AudioClip a = Clip("a"), b = Clip("b");
        Comp(Music, a).Execute();
        var c = Comp(Music, b);
        bool APlays() => Tracks.Any(s => s.isPlaying && s.clip == a);
        (c.loop, c.pitch, c.stopOtherMusic, c.muteWithSounds) = (true, 1.5f, stopOther, muteWithSounds);
        // The sound source is muted first, so muteWithSounds decides whether the new tracks start
        // muted.
        am.soundSource.mute = true;
        c.Execute();
        // Each Execute starts a new source, so two copies of b play.
        c.Execute();
        var bs = Tracks.Where(s => s.isPlaying && s.clip == b).ToArray();
        Assert.Equal(2, bs.Length);
        Assert.All(bs, s => Assert.Equal((true, 1.5f, 0.5f, muteWithSounds), (s.loop, s.pitch, s.volume, s.mute)));
        Assert.Equal(!stopOther, APlays());
        am.soundSource.mute = false;
        // One frame after sounds are unmuted, no b track stays muted.
        Host.RunFrame(0.1f);
        Assert.DoesNotContain(bs, s => s.mute);
        // Stop halts every b track and leaves a as it was.
        c.Stop();
        Assert.DoesNotContain(Tracks, s => s.isPlaying && s.clip == b);
        Assert.Equal(!stopOther, APlays());
    }

    [Fact]
    public void AmbientSoundRepeatsBetweenMinAndMaxWhileAlive()
    {
        Random.InitState(1);
        var amb = new GameObject("amb").AddComponent<AmbientSound>();
        (amb.minInterval, amb.maxInterval) = (1, 2);
        amb.GetComponent<AudioComponent>().clip = Clip("a");
        // The first frame's time starts the gap list, and a time is recorded whenever the shot
        // count grows.
        var times = new List<float> { 0.1f };
        for (int i = 0; i < 300; i++)
        {
            int n = Shots.Count;
            Host.RunFrame(0.1f);
            if (Shots.Count > n) times.Add(Time.time);
        }
        var gaps = times.Zip(times.Skip(1), (p, q) => q - p).ToArray();
        Assert.InRange(gaps.Length, 14, 30);
        // Each gap stays between 1 and 2 seconds, allowing for the 0.1 s frame step, and the gaps
        // vary by more than 0.5.
        Assert.All(gaps, g => Assert.InRange(g, 0.99f, 2.11f));
        Assert.True(gaps.Max() - gaps.Min() > 0.5f);
        Object.Destroy(amb.gameObject);
        Host.RunFrames(30, 0.1f);
        // After the object is destroyed, no shot is added: the count still equals the number of
        // gaps.
        Assert.Equal(gaps.Length, Shots.Count);
    }
}
