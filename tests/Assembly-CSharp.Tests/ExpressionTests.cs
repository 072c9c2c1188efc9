/*
 * Drives the facial expression controllers of both CharacterScene characters through three front
 * ends: button pairs, threshold sliders and per-character defaults. A preset holds additive or
 * override deltas on named face blend shapes, applied on top of the base weights (20 and 0 here).
 * Only the controls registered for the current character respond. The Smile and Angry properties
 * read character 0's face, so every number checked below is for character 0.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    public class ExpressionTests : SceneTest
    {
        private readonly CharacterScene s;
        /// <summary>
        /// One controller per character, each on that character's root and all sharing s.face as
        /// their blend shape controller.
        /// </summary>
        private readonly FacialExpressionController[] controllers = new FacialExpressionController[CharacterScene.Characters];
        private readonly FacialExpressionPreset happy = ScriptableObject.CreateInstance<FacialExpressionPreset>();

        public ExpressionTests()
        {
            s = new CharacterScene(root);
            for (int c = 0; c < CharacterScene.Characters; c++)
                controllers[c] = s.characterRoots[c].AddComponent<FacialExpressionController>().Set("faceBlendShapeController", s.face);
            // Smile adds 90 to its base and Angry is forced to 80. With Smile's base at 20 the
            // full sum is 110, which ends capped at 100.
            happy.deltas = new[]
            {
                new BlendShapeDelta { blendShapeName = "Smile", mode = BlendShapeBlendMode.Additive, deltaValue = 90f },
                new BlendShapeDelta { blendShapeName = "Angry", mode = BlendShapeBlendMode.Override, deltaValue = 80f },
            };
        }

        private float Smile => s.faces[0].GetBlendShapeWeight(0);
        private float Angry => s.faces[0].GetBlendShapeWeight(1);

        [Fact]
        public void ButtonsSetPresetOverTransitionAndClearBackToBase()
        {
            var happyButton = Button();
            var clearButton = Button();
            var otherButton = Button();
            Add<FacialExpressionButtonController>().Set("baseCharacterSwitcher", s.switcher).Set("characterSettings", new[]
            {
                new CharacterFacialExpressionButtonSetting { characterIndex = 0, expressionController = controllers[0], buttonPairs = new[]
                {
                    new FacialExpressionButtonPair { buttons = new[] { happyButton }, preset = happy, duration = 0.3f },
                    new FacialExpressionButtonPair { buttons = new[] { clearButton }, duration = 0.3f },
                } },
                new CharacterFacialExpressionButtonSetting { characterIndex = 1, expressionController = controllers[1], buttonPairs = new[]
                {
                    new FacialExpressionButtonPair { buttons = new[] { otherButton }, preset = happy },
                } },
            });
            Play(2);
            Assert.Equal(20f, Smile, 3);

            // This button belongs to character 1, who is not shown, so it sets nothing.
            otherButton.onClick.Invoke();
            Assert.Null(controllers[1].CurrentPreset);

            happyButton.onClick.Invoke();
            // This is a third of the 0.3 transition: Smile is 20 + 90/3 = 50 and Angry is 0 +
            // 80/3, so the delta itself is interpolated and the cap only bites at the end.
            Host.Step(0.1f);
            Assert.Equal(50f, Smile, 2);
            Assert.Equal(80f / 3f, Angry, 2);
            Host.Step(3, 0.1f);
            Assert.Equal(100f, Smile);
            Assert.Equal(80f, Angry, 3);

            // The pair with no preset clears the expression, easing both weights back to their
            // base values over its duration.
            clearButton.onClick.Invoke();
            Host.Step(4, 0.1f);
            Assert.Equal(20f, Smile, 3);
            Assert.Equal(0f, Angry, 3);
        }

        [Fact]
        public void SliderAboveEnterSetsPresetAndBelowExitClears()
        {
            var slider = Slider();
            var other = Slider();
            Add<ExpressionControllerMultiCharacter>().Set("baseCharacterSwitcher", s.switcher).Set("enableDebugLog", false).Set("characterControllers", new[]
            {
                new CharacterExpressionControllerSetting { characterIndex = 0, expressionController = controllers[0], sliderPresetPairs = new[] { new SliderExpressionPresetPair { slider = slider, preset = happy } } },
                new CharacterExpressionControllerSetting { characterIndex = 1, expressionController = controllers[1], sliderPresetPairs = new[] { new SliderExpressionPresetPair { slider = other, preset = happy } } },
            });
            Play(2);

            // The enter and exit thresholds differ: 0.9 sets the preset but 0.7 does not, and once
            // it is set, 0.6 keeps it while 0.4 clears it. The slider named other belongs to
            // character 1 and is ignored.
            other.value = 0.9f;
            Assert.Null(controllers[1].CurrentPreset);
            slider.value = 0.7f;
            Assert.Null(controllers[0].CurrentPreset);
            slider.value = 0.9f;
            Assert.Same(happy, controllers[0].CurrentPreset);
            slider.value = 0.6f;
            Assert.Same(happy, controllers[0].CurrentPreset);
            slider.value = 0.4f;
            Assert.Null(controllers[0].CurrentPreset);
        }

        [Fact]
        public void DefaultExpressionAppliesPresetOrClearsBackToBase()
        {
            var defaults = Add<BaseCharacterDefaultExpressionController>().Set("characterSettings", new[]
            {
                new CharacterDefaultExpressionSetting { characterIndex = 0, expressionController = controllers[0], defaultPreset = happy },
                new CharacterDefaultExpressionSetting { characterIndex = 1, expressionController = controllers[0] },
            });
            Play(2);

            defaults.ApplyDefaultExpressionForCharacter(0);
            Host.Step();
            Assert.Same(happy, controllers[0].CurrentPreset);
            Assert.Equal(100f, Smile);
            Assert.Equal(80f, Angry);

            defaults.ApplyDefaultExpressionForCharacter(1);
            Host.Step();
            Assert.Null(controllers[0].CurrentPreset);
            Assert.Equal(20f, Smile);
            Assert.Equal(0f, Angry);

            defaults.ApplyDefaultExpressionForCharacter(0);
            // A later SetExpression replaces the default. After the 0.3 transition Angry is 0,
            // because the empty preset has no override.
            controllers[0].SetExpression(ScriptableObject.CreateInstance<FacialExpressionPreset>(), 0.3f);
            Host.Step(5, 0.1f);
            Assert.Equal(0f, Angry);
        }
    }
}
