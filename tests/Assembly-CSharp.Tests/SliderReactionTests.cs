/*
 * Checks two components. ExpressionController fires animator triggers when a slider crosses a
 * threshold. SliderResetManager sets sliders to reset values while holding such evaluators quiet
 * for a set number of frames. Expression builds the animator, a 0–1 slider and a controller with
 * threshold 0.8, firing Smile above and Calm below.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    public class SliderReactionTests : SceneTest
    {
        private Animator animator;
        private Slider slider;

        private ExpressionController Expression(float start)
        {
            animator = Add<Animator>();
            slider = Slider(0f, 1f, start);
            return Add<ExpressionController>().Set("targetAnimator", animator).Set("sliderTriggerPairs", new[]
            {
                new SliderTriggerPair { slider = slider, threshold = 0.8f, triggerNameAbove = "Smile", triggerNameBelow = "Calm" },
            });
        }

        [Fact]
        public void ExpressionTriggersOncePerCrossing()
        {
            // The slider starts at 0, so the controller begins below the threshold.
            Expression(0f);
            // Shares the slider and animator and is destroyed right after start. The assertions
            // show the first controller keeps reacting afterwards.
            var sharing = Add<ExpressionController>().Set("targetAnimator", animator).Set("sliderTriggerPairs", new[]
            {
                new SliderTriggerPair { slider = slider, threshold = 0.5f, triggerNameAbove = "Blush" },
            });
            Play();
            Object.Destroy(sharing);

            // Reaching 0.8 exactly counts as above and fires Smile. 0.9 stays above, so after
            // Smile is cleared nothing fires again. Dropping to 0.3 fires Calm.
            slider.value = 0.8f;
            Assert.True(animator.GetBool("Smile"));
            animator.ResetTrigger("Smile");
            slider.value = 0.9f;
            Assert.False(animator.GetBool("Smile"));
            slider.value = 0.3f;
            Assert.True(animator.GetBool("Calm"));
        }

        [Fact]
        public void ResetSetsSlidersWhileSuppressedThenCrossingsReactAgain()
        {
            var expression = Expression(0.9f);
            // A 0–10 slider with useNormalizedValue false takes 0.25 as a raw value rather than
            // 2.5.
            var raw = Slider(0f, 10f, 10f);
            var reset = Button();
            Add<SliderResetManager>().Set("suppressionFrames", 2)
                .Set("evaluatorScripts", new List<MonoBehaviour> { expression })
                .Set("buttonSliderResetPairs", new List<ButtonSliderResetPair>
                {
                    new ButtonSliderResetPair
                    {
                        triggerButtons = new List<Button> { reset },
                        sliderConfigs = new List<SliderResetConfig>
                        {
                            new SliderResetConfig { slider = slider, resetValue = 0.25f },
                            new SliderResetConfig { slider = raw, resetValue = 0.25f, useNormalizedValue = false },
                        },
                    },
                });
            Play();

            // Reset moves the 0.9 slider below 0.8 without firing Calm, yet the controller's state
            // now reads below.
            reset.onClick.Invoke();
            Assert.Equal(0.25f, slider.value);
            Assert.Equal(0.25f, raw.value);
            Assert.False(animator.GetBool("Calm"));
            Assert.False(expression.IsAboveThreshold(0));

            // suppressionFrames is 2. After one frame, crossing to 0.9 still fires nothing; after
            // the second frame it fires Smile.
            Host.Step();
            slider.value = 0.9f;
            Assert.False(animator.GetBool("Smile"));
            slider.value = 0.25f;

            Host.Step();
            slider.value = 0.9f;
            Assert.True(animator.GetBool("Smile"));
        }
    }
}
