/*
 * Exercises the per-character UI managers against a shared CharacterScene, whose switcher,
 * character buttons and outfit buttons drive which character or outfit is current. Each test
 * builds its buttons, sliders and target objects, injects them into one component through Set with
 * the serialized field names, calls Play, and then clicks buttons to check that only the current
 * character's animators or objects react. Where a character or outfit switch is asserted, the test
 * calls Host.Step first and checks the result after that step.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    public class UiManagerTests : SceneTest
    {
        private readonly CharacterScene s;
        /// <summary>
        /// Holds one Animator per character root, indexed by character index, so tests can wire
        /// character 0 and 1 to separate animators and read their parameters back.
        /// </summary>
        private readonly Animator[] animators = new Animator[CharacterScene.Characters];

        public UiManagerTests()
        {
            s = new CharacterScene(root);
            // Each character root gets its own Animator here, so every test starts with fresh
            // animators that no other test has touched.
            for (int c = 0; c < CharacterScene.Characters; c++) animators[c] = s.characterRoots[c].AddComponent<Animator>();
        }

        [Fact]
        public void SpeedStartsAtStartSpeedAndPickedSliderSetsCurrentCharacter()
        {
            var slider = Slider();
            var button = Button();
            Add<AnimationSpeedControllerMulti>().Set("baseCharacterSwitcher", s.switcher).Set("minSpeed", 0.5f).Set("maxSpeed", 2f).Set("startSpeed", 1.25f)
                .Set("characterAnimatorSettings", new[] { new CharacterAnimators { characterIndex = 0, animators = new[] { animators[0] } }, new CharacterAnimators { characterIndex = 1, animators = new[] { animators[1] } } })
                .Set("buttonSliderPairs", new[] { new ButtonSliderPair { button = button, slider = slider } });
            Play(2);
            // The start speed is written to character 0's animator on startup. The slider shows
            // its normalized position instead: (1.25 - 0.5) / (2 - 0.5) = 0.5.
            Assert.Equal(1.25f, animators[0].GetFloat("Speed"));
            Assert.Equal(0.5f, slider.value, 3);

            // Moving the slider before its paired button is clicked leaves the speed unchanged.
            // Only the click maps slider value 1 to maxSpeed 2.
            slider.value = 1f;
            Assert.Equal(1.25f, animators[0].GetFloat("Speed"));
            button.onClick.Invoke();
            Assert.Equal(2f, animators[0].GetFloat("Speed"));
            // After switching to character 1, a slider change applies at once: value 0 maps to
            // minSpeed 0.5 on character 1, and character 0 keeps its speed of 2.
            s.characterButtons[1].onClick.Invoke();
            slider.value = 0f;
            Assert.Equal(0.5f, animators[1].GetFloat("Speed"));
            Assert.Equal(2f, animators[0].GetFloat("Speed"));
        }

        [Fact]
        public void AnimationButtonTriggersCurrentCharacterOnly()
        {
            var wave = Button();
            Add<UIAnimationManagerMultiCharacter>().Set("baseCharacterSwitcher", s.switcher)
                .Set("characterAnimators", new[] { new CharacterAnimatorSetting { characterIndex = 0, animator = animators[0] }, new CharacterAnimatorSetting { characterIndex = 1, animator = animators[1] } })
                .Set("buttonAnimationPairs", new[] { new ButtonCommonAnimationPair { button = wave, triggerName = "Wave" } });
            Play(2);
            s.characterButtons[1].onClick.Invoke();
            // The trigger is read with GetBool, so it is set only on the current character's
            // animator. Character 0, which is not selected, stays false.
            wave.onClick.Invoke();
            Assert.True(animators[1].GetBool("Wave"));
            Assert.False(animators[0].GetBool("Wave"));
        }

        [Fact]
        public void ObjectButtonsShowOrHideOnlyForCurrentCharacter()
        {
            var show = Button();
            var hide = Button();
            var otherShow = Button();
            var glasses = Go("Glasses");
            var otherGlasses = Go("OtherGlasses");
            var sharedHat = Go("SharedHat");
            Add<UIObjectManagerMultiCharacter>().Set("baseCharacterSwitcher", s.switcher).Set("characterSettings", new[]
            {
                new CharacterUIObjectSetting { characterIndex = 0, buttonObjectPairs = new[]
                {
                    new UIButtonObjectPair { buttons = new[] { show }, targetObjects = new[] { glasses, sharedHat }, showObjects = true },
                    new UIButtonObjectPair { buttons = new[] { hide }, targetObjects = new[] { glasses }, showObjects = false },
                } },
                new CharacterUIObjectSetting { characterIndex = 1, buttonObjectPairs = new[] { new UIButtonObjectPair { buttons = new[] { otherShow }, targetObjects = new[] { otherGlasses, sharedHat }, showObjects = true } } },
            });
            Play(2);
            // At startup, objects listed only for a non-current character are hidden, while
            // character 0's objects keep their active state.
            Assert.True(glasses.activeSelf);
            Assert.False(otherGlasses.activeSelf);

            // Character 1's button has no effect while character 0 is current.
            otherShow.onClick.Invoke();
            Assert.False(otherGlasses.activeSelf);
            hide.onClick.Invoke();
            Assert.False(glasses.activeSelf);
            show.onClick.Invoke();
            Assert.True(glasses.activeSelf);

            s.characterButtons[1].onClick.Invoke();
            // The switch hides character 0's glasses, but sharedHat stays active because character
            // 1's settings also list it.
            Host.Step();
            Assert.False(glasses.activeSelf);
            Assert.True(sharedHat.activeSelf);
            otherShow.onClick.Invoke();
            Assert.True(otherGlasses.activeSelf);
        }

        [Fact]
        public void ExclusiveButtonsShowTheirPairAndHideTheOthers()
        {
            var a = Button();
            var b = Button();
            var otherA = Button();
            var panelA = Go("PanelA");
            var panelB = Go("PanelB");
            var otherPanel = Go("OtherPanel");
            Add<ExclusiveUIObjectManagerMultiCharacter>().Set("baseCharacterSwitcher", s.switcher).Set("characterSettings", new[]
            {
                new CharacterExclusiveUIObjectSetting { characterIndex = 0, pairs = new[]
                {
                    new ExclusiveUIObjectPair { buttons = new[] { a }, targetObjects = new[] { panelA } },
                    new ExclusiveUIObjectPair { buttons = new[] { b }, targetObjects = new[] { panelB } },
                } },
                new CharacterExclusiveUIObjectSetting { characterIndex = 1, pairs = new[] { new ExclusiveUIObjectPair { buttons = new[] { otherA }, targetObjects = new[] { otherPanel } } } },
            });
            Play(2);
            // Exclusive panels all start hidden until one of their buttons is clicked.
            Assert.False(panelA.activeSelf);

            a.onClick.Invoke();
            Assert.True(panelA.activeSelf);
            // Clicking another pair shows its panel and hides the panel that was open.
            b.onClick.Invoke();
            Assert.False(panelA.activeSelf);
            Assert.True(panelB.activeSelf);
            otherA.onClick.Invoke();
            Assert.False(otherPanel.activeSelf);

            // The switch to character 1 hides character 0's open panel. It also makes character
            // 1's buttons take effect, where they were ignored before.
            s.characterButtons[1].onClick.Invoke();
            Host.Step();
            Assert.False(panelB.activeSelf);
            otherA.onClick.Invoke();
            Assert.True(otherPanel.activeSelf);
        }

        [Fact]
        public void ClothingMenuShowsGroupsFollowsOutfitAndCloses()
        {
            var whole = Button();
            var individual = Button();
            var close = Button();
            var scrollView = Go("ScrollView");
            var scroll = scrollView.AddComponent<ScrollRect>();
            var groupWhole = Go("Whole");
            var groups = new[] { Go("Uniform"), Go("Swimsuit") };
            Add<ClothingMenuUIController>().Set("showWholeButton", whole).Set("showIndividualButton", individual).Set("closeButton", close)
                .Set("scrollViewRoot", scrollView).Set("groupWhole", groupWhole).Set("groupsIndividual", groups)
                .Set("clothingSwitcher", s.clothing).Set("scrollRect", scroll);
            Play(2);
            Assert.False(scrollView.activeSelf);

            // The scroll position is moved away from the top first, so the check below shows that
            // opening the menu resets it to 1, the top.
            scroll.verticalNormalizedPosition = 0.2f;
            whole.onClick.Invoke();
            Assert.True(scrollView.activeSelf);
            Assert.True(groupWhole.activeSelf);
            // The "show whole" button hides itself while the menu is open, and close restores both
            // show buttons.
            Assert.False(whole.gameObject.activeSelf);
            Assert.Equal(1f, scroll.verticalNormalizedPosition);

            close.onClick.Invoke();
            individual.onClick.Invoke();
            Assert.False(groupWhole.activeSelf);
            // The individual view shows the group whose index matches the current outfit: outfit 0
            // shows Uniform.
            Assert.True(groups[0].activeSelf);
            // Choosing outfit 1 while the menu is open switches the visible group to Swimsuit
            // after one step.
            s.outfitButtons[1].onClick.Invoke();
            Host.Step();
            Assert.False(groups[0].activeSelf);
            Assert.True(groups[1].activeSelf);

            close.onClick.Invoke();
            Assert.False(scrollView.activeSelf);
            Assert.True(whole.gameObject.activeSelf);
            Assert.True(individual.gameObject.activeSelf);
        }

        [Fact]
        public void LayoutDebuggerLogsOneEntryFromButtonOrF1()
        {
            var log = Button();
            var scroll = Go("ScrollView").AddComponent<ScrollRect>();
            // The viewport is a bare RectTransform at Unity's default 100 by 100 size, which is
            // the size the log entry is expected to report.
            scroll.viewport = new GameObject("Viewport", typeof(RectTransform)).GetComponent<RectTransform>();
            scroll.content = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
            scroll.content.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 4f;
            Add<ClothingMenuLayoutDebugger>().Set("scrollRect", scroll).Set("logButton", log).Set("targets", new[] { scroll.content });
            Play();

            log.onClick.Invoke();
            // Assert.Single checks that one button click writes exactly one matching log line,
            // with the viewport details and the layout group's spacing in it.
            string entry = Assert.Single(Debug.Lines, l => l.Contains("ClothingMenuLayoutDebugger"));
            Assert.Contains("viewport: name=Viewport, size=(100.0 x 100.0)", entry);
            Assert.Contains("spacing=4", entry);

            // Pressing F1 and stepping one frame adds a second matching entry, so the key is
            // handled in the update loop and not by the button.
            Host.Press(KeyCode.F1);
            Host.Step();
            Assert.Equal(2, Debug.Lines.FindAll(l => l.Contains("ClothingMenuLayoutDebugger")).Count);
        }
    }
}
