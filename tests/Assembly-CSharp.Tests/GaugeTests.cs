/*
 * Covers three slider-driven gauges. AnimationSpeedController maps a speed slider onto the
 * Animator's Speed float, SliderController fills a slider over time, and RelaxManager raises a
 * relax value at a rate multiplied by speed. The fill tests advance Host in steps of 0.1 and 0.5
 * and check clamping at the maximum, the objects shown there, and the reset.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    public class GaugeTests : SceneTest
    {
        [Fact]
        public void SpeedSliderOfPressedButtonSetsSpeedParameter()
        {
            var animator = Add<Animator>();
            var slider = Slider(0f, 1f, 0.5f);
            var other = Slider(0f, 1f, 0.5f);
            var button = Button();
            Add<AnimationSpeedController>().Set("targetAnimator", animator).Set("minSpeed", 0.5f).Set("maxSpeed", 2f)
                .Set("buttonSliderPairs", new[] { new ButtonSliderPair { button = button, slider = slider }, new ButtonSliderPair { button = Button(), slider = other } });
            Play();

            // Before its button is pressed, the slider leaves Speed at 0. Afterwards the slider
            // values 0, 0.5 and 1 give 0.5, 1 and 2, and the slider of the pair that was not
            // pressed changes nothing.
            slider.value = 0f;
            Assert.Equal(0f, animator.GetFloat("Speed"));
            button.onClick.Invoke();
            Assert.Equal(0.5f, animator.GetFloat("Speed"));
            slider.value = 0.5f;
            Assert.Equal(1f, animator.GetFloat("Speed"));
            slider.value = 1f;
            Assert.Equal(2f, animator.GetFloat("Speed"));
            other.value = 0f;
            Assert.Equal(2f, animator.GetFloat("Speed"));
        }

        [Fact]
        public void SliderFillsToMaxShowsObjectsAndRefillsAfterReset()
        {
            var slider = Slider(0f, 10f);
            var start = Button();
            var reset = Button();
            var prize = Go("Prize");
            prize.SetActive(false);
            Add<SliderController>().Set("targetSlider", slider).Set("increasePerSecond", 10f)
                .Set("triggerButtons", new[] { start }).Set("resetButtons", new[] { reset }).Set("objectsToEnableOnMax", new[] { prize });
            Play();

            start.onClick.Invoke();
            // At 10 per second, 0.5 of stepping gives 5. Another 0.6 would give 11, so the value
            // stops at the slider's max of 10 and the prize appears.
            Host.Step(5, 0.1f);
            Assert.Equal(5f, slider.value, 3);
            Host.Step(6, 0.1f);
            Assert.Equal(10f, slider.value);
            Assert.True(prize.activeSelf);

            // Reset zeroes the slider and hides the prize. Filling restarts on its own only after
            // a pause: the value is still 0 after 0.9 and above 0 by 1.2.
            reset.onClick.Invoke();
            Assert.Equal(0f, slider.value);
            Assert.False(prize.activeSelf);
            Host.Step(9, 0.1f);
            Assert.Equal(0f, slider.value);
            Host.Step(3, 0.1f);
            Assert.True(slider.value > 0f);
        }

        [Fact]
        public void MassageRaisesGaugeAtRateTimesSpeedUntilMax()
        {
            var gauge = Slider();
            var speed = Slider();
            var massage = Button();
            var reset = Button();
            var reward = Go("Reward");
            reward.SetActive(false);
            var relax = Add<RelaxManager>().Set("relaxSlider", gauge).Set("maxRelaxValue", 10f)
                .Set("massageButtons", new[] { new MassageButtonData { button = massage, baseIncreaseRate = 2f, speedSlider = speed } })
                .Set("resetButtons", new[] { reset }).Set("objectsToShowOnMaxRelax", new[] { reward });
            Play();

            // Rate 2 times speed 1.5 is 3 per second, so 1 second gives 3. A second press stops
            // the rise and a third resumes it. Five more seconds would reach 18, but the value
            // stops at maxRelaxValue 10.
            speed.value = 1.5f;
            massage.onClick.Invoke();
            Host.Step(2, 0.5f);
            Assert.Equal(3f, relax.CurrentRelaxValue, 3);
            Assert.Equal(3f, gauge.value, 3);

            massage.onClick.Invoke();
            Host.Step(2, 0.5f);
            Assert.Equal(3f, relax.CurrentRelaxValue, 3);

            massage.onClick.Invoke();
            Host.Step(10, 0.5f);
            Assert.Equal(10f, relax.CurrentRelaxValue);
            Assert.True(reward.activeSelf);

            reset.onClick.Invoke();
            Assert.Equal(0f, relax.CurrentRelaxValue);
            Assert.False(reward.activeSelf);
        }
    }
}
