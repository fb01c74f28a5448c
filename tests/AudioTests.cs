using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class AudioTests : EngineTest {
    public AudioTests() {
        Bundle("click", "audio click");
        Bundle("hit", "audio hit");
        // The bgm bundle's asset is named music, yet sources are looked up as bgm, so the cache
        // key is the requested name.
        Bundle("bgm", "audio music");
    }

    // The manager after its Start, with AssetManager's manifest loaded as ClientProxy waits for it.
    private static AudioManager Audio() {
        AssetManager manager = AssetManager.instance;
        AudioManager audio = AudioManager.instance;
        Frames(1);
        return audio;
    }

    // The cached source of a sound, or null.
    private static AudioSource Source(string name) {
        FieldInfo field = typeof(AudioManager).GetField("mAudioList", BindingFlags.Instance | BindingFlags.NonPublic);
        AudioSource source;
        ((Dictionary<string, AudioSource>)field.GetValue(AudioManager.instance)).TryGetValue(name, out source);
        return source;
    }

    [Fact]
    public void PlayAudioLoadsASoundOnceAndPlaysIt() {
        AudioManager audio = Audio();
        // The bundle file is click but the request is Click, and the cached source is keyed and
        // named Click and parented to the manager.
        audio.PlayAudio("Click");
        Frames(3);
        AudioSource source = Source("Click");
        Assert.True(source.isPlaying);
        Assert.Equal("Click", source.name);
        Assert.Same(audio.transform, source.transform.parent);
        source.Stop();
        // A cached source plays again at once, with no frame run.
        audio.PlayAudio("Click");
        Assert.True(source.isPlaying);
    }

    [Fact]
    public void PlaySingleAudioPlaysOneEffectAtATime() {
        AudioManager audio = Audio();
        audio.PlaySingleAudio("click");
        Frames(3);
        // Playing a second single effect stops the first.
        audio.PlaySingleAudio("hit");
        Frames(3);
        Assert.False(Source("click").isPlaying);
        Assert.True(Source("hit").isPlaying);
    }

    [Fact]
    public void PlayBackAudioPlaysTheMusicAtFullVolume() {
        AudioManager audio = Audio();
        audio.PlayBackAudio("bgm");
        Frames(3);
        AudioSource music = Source("bgm");
        music.volume = 0.5f;
        music.Stop();
        audio.PlayBackAudio("bgm");
        // Replaying the music sets its volume back to 1.
        Assert.Equal(1f, music.volume);
        Assert.True(music.isPlaying);
    }

    [Fact]
    public void SoundOffStopsTheChannelsAndSoundOnResumesTheRememberedMusic() {
        // Setting voice to 1 starts the manager with sound off; PlayerPrefs is static, so the
        // finally block resets it for later tests.
        PlayerPrefs.SetInt("voice", 1);
        try {
            AudioManager audio = Audio();
            Assert.False(audio.enableAudio);
            audio.PlayBackAudio("bgm");
            audio.PlayAudio("click");
            Frames(3);
            // While sound is off no sound is loaded, but the music request is remembered and plays
            // once sound is turned on.
            Assert.Null(Source("bgm"));
            Assert.Null(Source("click"));
            audio.enableAudio = true;
            audio.PlaySingleAudio("hit");
            Frames(3);
            Assert.True(Source("bgm").isPlaying);
            Assert.True(Source("hit").isPlaying);
            audio.enableAudio = false;
            Assert.False(Source("bgm").isPlaying);
            Assert.False(Source("hit").isPlaying);
        } finally {
            PlayerPrefs.SetInt("voice", 0);
        }
    }

    [Fact]
    public void ClearDestroysTheCachedSoundsAndAPlayLoadsAgain() {
        AudioManager audio = Audio();
        audio.PlaySingleAudio("click");
        Frames(3);
        AudioSource first = Source("click");
        audio.Clear();
        // The destroyed source compares equal to null, while the reference still shows that it was
        // stopped.
        Assert.True(first == null);
        Assert.False(first.isPlaying);
        audio.PlaySingleAudio("click");
        Frames(3);
        // The next play loads a new source.
        Assert.NotSame(first, Source("click"));
        Assert.True(Source("click").isPlaying);
    }
}
