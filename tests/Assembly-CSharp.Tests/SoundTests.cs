/*
 * Covers three slider-driven audio controllers: a linear volume mapping onto an AudioSource, mixer
 * decibel control persisted in PlayerPrefs, and a clip swap when a slider crosses a threshold.
 * Values are checked right after each slider change, and a second controller built later reads the
 * stored settings back.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    public class SoundTests : SceneTest
    {
        [Fact]
        public void VolumeSliderMapsBetweenMinAndMaxAndAppliesAtStart()
        {
            var source = Add<AudioSource>();
            var slider = Slider(0f, 1f, 0.5f);
            // Volume is min + value × (max − min): 0.2 + 0.5 × 0.4 = 0.4 at start, and 0.6 at
            // value 1.
            Add<VolumeController>().Set("volumeSliderPairs", new[] { new VolumeSliderPair { volumeSlider = slider, audioSource = source, minVolume = 0.2f, maxVolume = 0.6f } });
            Play();
            Assert.Equal(0.4f, source.volume, 4);

            slider.value = 1f;
            Assert.Equal(0.6f, source.volume, 4);
        }

        [Fact]
        public void MixerSlidersSetDecibelsSaveAndAreReadBackLater()
        {
            var mixer = new AudioMixer().Expose("MasterVolume").Expose("BGMVolume").Expose("SEVolume").Expose("CVVolume");
            // Adds a controller on the shared mixer and points its four settings at new sliders,
            // in master, BGM, SE, CV order. It is called twice to simulate a later start.
            AudioMixerVolumeController Controller(out Slider[] sliders)
            {
                var c = Add<AudioMixerVolumeController>().Set("audioMixer", mixer);
                sliders = new[] { Slider(), Slider(), Slider(), Slider() };
                string[] fields = { "masterVolume", "bgmVolume", "seVolume", "cvVolume" };
                for (int i = 0; i < 4; i++) ((VolumeSliderSetting)c.Get(fields[i])).volumeSlider = sliders[i];
                return c;
            }

            Controller(out var first);
            Play();
            mixer.GetFloat("BGMVolume", out float db);
            Assert.Equal(0f, db);

            // 0.1 gives −20 dB, matching 20·log10(0.1), and 0 gives −80 dB. The BGM value is
            // stored under Volume_BGM.
            first[1].value = 0.1f;
            first[3].value = 0f;
            mixer.GetFloat("BGMVolume", out db);
            Assert.Equal(-20f, db, 3);
            mixer.GetFloat("CVVolume", out db);
            Assert.Equal(-80f, db);
            Assert.Equal(0.1f, PlayerPrefs.GetFloat("Volume_BGM"));

            // The mixer is reset to 0 dB, so only the saved value can bring −20 back once the
            // second controller starts.
            mixer.SetFloat("BGMVolume", 0f);
            Controller(out var later);
            Host.Step();
            Assert.Equal(0.1f, later[1].value);
            Assert.Equal(0f, later[3].value);
            mixer.GetFloat("BGMVolume", out db);
            Assert.Equal(-20f, db, 3);
        }

        [Fact]
        public void SliderCrossingThresholdSwapsClipAndBack()
        {
            var source = Add<AudioSource>();
            var music = new AudioClip();
            source.clip = music;
            var sigh = new AudioClip();
            var slider = Slider();
            var go = Go("SliderSounds");
            // Configured while inactive, so the pair is in place when the component is enabled.
            go.SetActive(false);
            var player = go.AddComponent<UISliderSoundPlayer>();
            player.targetAudioSource = source;
            player.sliderAudioPairs.Add(new SliderAudioPair { slider = slider, threshold = 0.5f, overThresholdClip = sigh });
            go.SetActive(true);
            Play();

            slider.value = 0.6f;
            // Above 0.5 the source plays sigh, and below it plays music again. Played shows one
            // sigh then music, so the two settings above the threshold, with the reset between
            // them, play sigh only once.
            player.ResetInternalState();
            slider.value = 0.7f;
            Assert.Same(sigh, source.clip);
            slider.value = 0.2f;
            Assert.Same(music, source.clip);
            Assert.Equal(new[] { sigh, music }, source.Played);
        }
    }
}
