/*
 * Drives the posture feature through a shared PostureScene. Each test builds the scene, starts it
 * with Play(2), then presses UI buttons or calls pointer handlers and checks animators,
 * transforms, blend-shape weights and object activity. With the coordinator present, a posture
 * change runs as fade out, apply everything, fade in, advanced by Host.Step. Without the
 * coordinator the change happens inside the click, so most tests assert right after invoking a
 * button. The character, companion, clothing and accessory controllers all read the current
 * posture index and act only on entries configured for it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    public class PostureTests : SceneTest
    {
        /// <summary>
        /// Rebuilt by Build for each test. S is a shortcut into the character scene held by p, so
        /// both name the same switcher, roots and camera.
        /// </summary>
        private PostureScene p;
        private CharacterScene S => p.s;

        /// <summary>
        /// Compares with the Vector3 equality operator and puts both vectors in the failure
        /// message.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual) => Assert.True(expected == actual, $"expected {expected}, got {actual}");

        /// <summary>
        /// Must run before Play. Passing false builds the scene without the fading coordinator, so
        /// posture changes apply at once.
        /// </summary>
        private void Build(bool withCoordinator = true) => p = new PostureScene(root, withCoordinator);

        [Fact]
        public void PostureButtonFadesOutChangesEverythingAndFadesIn()
        {
            Build();
            // Before any change, character 0 is in posture 0: state Idle0 and skirt weight 40 on
            // shape 1.
            Play(2);
            Assert.Equal("Idle0", p.animators[0].CurrentStateName);
            Assert.Equal(40f, p.skirts[0].GetBlendShapeWeight(1));

            p.postureButtons[1].onClick.Invoke();
            // 0.1 s into the fade the alpha is only partway and the posture index is still 0, so
            // nothing changes before the screen is covered.
            Host.Step(0.1f);
            Assert.InRange(p.fader.CurrentAlpha, 0.1f, 0.9f);
            Assert.Equal(0, p.posture.CurrentPostureIndex);

            // Polls in 0.02 s steps, at most 20 (0.4 s), until the index flips. At that moment
            // alpha must read exactly 1, so the change happens only while the screen is fully
            // faded.
            for (int i = 0; i < 20 && p.posture.CurrentPostureIndex == 0; i++) Host.Step(0.02f);
            Assert.Equal(1f, p.fader.CurrentAlpha);
            Assert.Equal(1, p.animators[0].GetInteger("PostureIndex"));
            Assert.Equal("Idle1", p.animators[0].CurrentStateName);
            // Targets are indexed [character, posture]. The character root, the prop and the
            // camera all land on their posture-1 targets, and the skirt goes from (0, 40) to (70,
            // 0).
            Near(p.characterTargets[0, 1].position, S.characterRoots[0].transform.position);
            Assert.True(p.characterTargets[0, 1].rotation == S.characterRoots[0].transform.rotation);
            Near(p.propTargets[0, 1].position, p.props[0].position);
            Near(p.cameraTargets[0, 1].position, S.mainCamera.position);
            Assert.Equal((70f, 0f), (p.skirts[0].GetBlendShapeWeight(0), p.skirts[0].GetBlendShapeWeight(1)));
            Assert.True(p.companionAccessories[0].activeSelf);

            // Five more 0.1 s frames are enough for the fade-in to return alpha to 0.
            Host.Step(5, 0.1f);
            Assert.Equal(0f, p.fader.CurrentAlpha);
        }

        [Fact]
        public void CoordinatorFadeTimeZeroTakesFaderDefault()
        {
            Build();
            // Both coordinator durations are forced to zero. The fader's own FadeOut(0) completes
            // instantly (see TitleScreenTests), so the substitution of a default happens in the
            // coordinator.
            p.coordinator.Set("fadeOutDuration", 0f).Set("fadeInDuration", 0f);
            Play(2);
            p.postureButtons[1].onClick.Invoke();
            Host.Step(0.05f);
            // The fade starts within the click with the last frame's time (1/60 s), then one 0.05 s
            // frame, over the fader's default 0.2 s.
            Assert.Equal((1f / 60f + 0.05f) / 0.2f, p.fader.CurrentAlpha, 3);
        }

        [Fact]
        public void WithoutCoordinatorPostureChangesAtOnceAndActionsFire()
        {
            Build(withCoordinator: false);
            Play(2);
            // Without the coordinator the new idle state is active right after the click and the
            // fader never moves.
            p.postureButtons[1].onClick.Invoke();
            Assert.Equal("Idle1", p.animators[0].CurrentStateName);
            Assert.Equal(0f, p.fader.CurrentAlpha);

            // The action button writes posture 1 (from the previous click), ActionIndex 3 and the
            // PlayAction bool on the current character's animator only. Animator 1, belonging to
            // the inactive character, stays false.
            p.actionButton.onClick.Invoke();
            Assert.Equal((1, 3), (p.animators[0].GetInteger("PostureIndex"), p.animators[0].GetInteger("ActionIndex")));
            Assert.True(p.animators[0].GetBool("PlayAction"));
            Assert.False(p.animators[1].GetBool("PlayAction"));
        }

        [Fact]
        public void CharacterChangeGoesToDefaultIdleMovesAndHidesCompanion()
        {
            Build(withCoordinator: false);
            Play(2);
            // The companion is shown and posture set to 1 so that the character switch has
            // something to undo.
            p.companion.ShowPairCharacter(0, 0);
            p.postureButtons[1].onClick.Invoke();

            // The switch needs one frame. Afterwards posture is back to 0, character 1 plays
            // Idle0, its root and the camera sit on targets [1, 0], and the companion is hidden.
            S.characterButtons[1].onClick.Invoke();
            Host.Step();
            Assert.Equal(0, p.posture.CurrentPostureIndex);
            Assert.Equal("Idle0", p.animators[1].CurrentStateName);
            Near(p.characterTargets[1, 0].position, S.characterRoots[1].transform.position);
            Near(p.cameraTargets[1, 0].position, S.mainCamera.position);
            Assert.False(p.companions[0].activeSelf);
        }

        [Fact]
        public void CameraResetAndDragStayInsidePostureLimit()
        {
            Build(withCoordinator: false);
            // The drag mover reads its posture limits from p.positions and is added before Play so
            // it starts with the scene.
            var drag = Go("DragArea").AddComponent<CameraDragMover>().Set("posturePositionController", p.positions);
            Play(2);
            Vector3 home = p.cameraTargets[0, 0].position;

            // A left drag pans: delta x of −20 moves the camera +0.2 in x, so one pixel is −0.01
            // units.
            var left = new PointerEventData { button = PointerEventData.InputButton.Left, delta = new Vector2(-20, 0) };
            drag.OnBeginDrag(left);
            drag.OnDrag(left);
            Near(home + new Vector3(0.2f, 0, 0), S.mainCamera.position);
            // −500 pixels would be +5 units, but the position stops at home + 0.5, the limit for
            // this posture.
            left.delta = new Vector2(-500, 0);
            drag.OnDrag(left);
            Near(home + new Vector3(0.5f, 0, 0), S.mainCamera.position);
            drag.OnEndDrag(left);

            // A scroll of 0.3 moves z by 0.3 while x stays at its clamped 0.5.
            drag.OnScroll(new PointerEventData { scrollDelta = new Vector2(0, 0.3f) });
            Near(home + new Vector3(0.5f, 0, 0.3f), S.mainCamera.position);

            // A right drag rotates instead: 50 pixels give 10 degrees of yaw, so 0.2 degrees per
            // pixel.
            var right = new PointerEventData { button = PointerEventData.InputButton.Right, delta = new Vector2(50, 0) };
            drag.OnBeginDrag(right);
            drag.OnDrag(right);
            Assert.Equal(10f, S.mainCamera.eulerAngles.y, 3);

            // Reset returns both position and rotation to the posture's camera target, regardless
            // of the earlier pan, scroll and turn.
            p.cameraResetButton.onClick.Invoke();
            Near(home, S.mainCamera.position);
            Assert.True(p.cameraTargets[0, 0].rotation == S.mainCamera.rotation);
        }

        [Fact]
        public void CompanionRulesShowHideAndAnimateOnlyInAllowedPostures()
        {
            Build(withCoordinator: false);
            var show = Button();
            var hide = Button();
            var hug = Button();
            // The show and hug rules allow posture 1 only. Show also writes ActionIndex 2, and hug
            // may bring a hidden companion back.
            p.companion.Set("showButtonRules", new[] { new PairShowButtonRule { button = show, allowedPostureIndices = new[] { 1 }, playAnimationOnShow = true, intParameter = "ActionIndex", intValue = 2 } })
                .Set("hideButtonRules", new[] { new PairHideButtonRule { button = hide } })
                .Set("animationButtonRules", new[] { new PairAnimationButtonRule { button = hug, allowAllPostures = false, allowedPostureIndices = new[] { 1 }, showPairIfHidden = true, triggerParameter = "PlayAction", directStateName = "Hug" } });
            Play(2);

            // In posture 0 both buttons are ignored: the companion stays hidden and PlayAction
            // stays false.
            show.onClick.Invoke();
            hug.onClick.Invoke();
            Assert.False(p.companions[0].activeSelf);
            Assert.False(p.companionAnimator.GetBool("PlayAction"));

            p.postureButtons[1].onClick.Invoke();
            // In posture 1, show places the companion on companionTargets[1], enters PairIdle1 and
            // sets PostureIndex 1 with ActionIndex 2.
            show.onClick.Invoke();
            Assert.True(p.companions[0].activeSelf);
            Near(p.companionTargets[1].position, p.companions[0].transform.position);
            Assert.Equal("PairIdle1", p.companionAnimator.CurrentStateName);
            Assert.Equal((1, 2), (p.companionAnimator.GetInteger("PostureIndex"), p.companionAnimator.GetInteger("ActionIndex")));

            hide.onClick.Invoke();
            Assert.False(p.companions[0].activeSelf);

            // Hug while hidden first shows the companion, then sets PlayAction and jumps straight
            // to the Hug state.
            hug.onClick.Invoke();
            Assert.True(p.companions[0].activeSelf);
            Assert.True(p.companionAnimator.GetBool("PlayAction"));
            Assert.Equal("Hug", p.companionAnimator.CurrentStateName);
        }

        [Fact]
        public void ClothingShapeButtonsActOnlyForTheirCharacterAndPostureAndReset()
        {
            Build(withCoordinator: false);
            var lift = Button();
            var otherPosture = Button();
            var reset = Button();
            // Bindings are grouped by character, then by posture. Only the group matching the
            // current character and posture responds to its buttons.
            Go("ClothingButtons").AddComponent<ClothingBlendShapeButtonController>()
                .Set("baseCharacterSwitcher", S.switcher).Set("postureActionController", p.posture).Set("resetButtons", new[] { reset })
                .Set("characterSettings", new[]
                {
                    new CharacterClothingButtonSetting { characterIndex = 0, postureSettings = new[]
                    {
                        new PostureClothingButtonSetting { postureIndex = 0, bindings = new[] { new ClothingBlendShapeButtonBinding { button = lift, renderer = p.skirts[0], blendShapeName = "Lift", value = 90f } } },
                        new PostureClothingButtonSetting { postureIndex = 1, bindings = new[] { new ClothingBlendShapeButtonBinding { button = otherPosture, renderer = p.skirts[0], blendShapeName = "Sit", value = 20f } } },
                    } },
                });
            Play(2);

            // otherPosture is bound under posture 1 while posture 0 is current, so shape 0 stays
            // at 0. lift, bound under posture 0, sets shape 1 to 90.
            otherPosture.onClick.Invoke();
            Assert.Equal(0f, p.skirts[0].GetBlendShapeWeight(0));
            lift.onClick.Invoke();
            Assert.Equal(90f, p.skirts[0].GetBlendShapeWeight(1));

            // Reset zeroes both skirt shapes, including the 90 just written.
            reset.onClick.Invoke();
            Assert.Equal((0f, 0f), (p.skirts[0].GetBlendShapeWeight(0), p.skirts[0].GetBlendShapeWeight(1)));
        }

        [Fact]
        public void AccessoryButtonsApplyPostureVisibilityAndExclusiveGroups()
        {
            Build(withCoordinator: false);
            var apply = Button();
            var ribbonButton = Button();
            var bowButton = Button();
            var ribbon = Go("Ribbon");
            var bow = Go("Bow");
            // Each posture lists accessory entries, where visible defaults to on as the assertions
            // show. postureButtonGroups hold exclusive buttons that are live only in their own
            // posture.
            var accessories = Go("Accessories").AddComponent<BaseCharacterAccessoryVisibilityControllerMultiCharacter>()
                .Set("baseCharacterSwitcher", S.switcher).Set("postureActionController", p.posture).Set("enableWarningLog", false)
                .Set("applyButtonRules", new[] { new BaseAccessoryApplyButtonRule { button = apply } })
                .Set("characterSettings", new[]
                {
                    new BaseCharacterAccessoryVisibilitySetting
                    {
                        characterIndex = 0,
                        postureSettings = new[]
                        {
                            new BasePostureAccessoryVisibilitySetting { postureIndex = 0, accessoryEntries = new[] { new BaseAccessoryVisibilityEntry { accessoryObject = p.accessories[0, 0] }, new BaseAccessoryVisibilityEntry { accessoryObject = p.accessories[0, 1], visible = false } } },
                            new BasePostureAccessoryVisibilitySetting { postureIndex = 1, accessoryEntries = new[] { new BaseAccessoryVisibilityEntry { accessoryObject = p.accessories[0, 1] } } },
                        },
                        postureButtonGroups = new[]
                        {
                            new BasePostureButtonGroup { postureIndex = 0, buttonRules = new[]
                            {
                                new BasePostureExclusiveButtonRule { buttons = new[] { ribbonButton }, targetObjects = new[] { ribbon } },
                                new BasePostureExclusiveButtonRule { buttons = new[] { bowButton }, targetObjects = new[] { bow } },
                            } },
                        },
                    },
                });
            Play(2);
            // Targets of the exclusive groups start hidden.
            Assert.False(ribbon.activeSelf);
            Assert.False(bow.activeSelf);

            // Turned on by hand so that apply has to correct it: posture 0 shows [0, 0] and hides
            // [0, 1].
            p.accessories[0, 1].SetActive(true);
            apply.onClick.Invoke();
            Assert.True(p.accessories[0, 0].activeSelf);
            Assert.False(p.accessories[0, 1].activeSelf);

            ribbonButton.onClick.Invoke();
            Assert.True(ribbon.activeSelf);
            // Ribbon and bow share one group, so pressing bow turns ribbon off.
            bowButton.onClick.Invoke();
            Assert.False(ribbon.activeSelf);
            Assert.True(bow.activeSelf);

            // After switching to posture 1 and one frame, the posture-0 group's objects are hidden
            // and its buttons do nothing.
            p.postureButtons[1].onClick.Invoke();
            Host.Step();
            Assert.False(bow.activeSelf);
            ribbonButton.onClick.Invoke();
            Assert.False(ribbon.activeSelf);
            // Posture 1 lists only [0, 1]. After apply it is on and [0, 0] is off.
            apply.onClick.Invoke();
            Assert.False(p.accessories[0, 0].activeSelf);
            Assert.True(p.accessories[0, 1].activeSelf);
        }
    }
}
