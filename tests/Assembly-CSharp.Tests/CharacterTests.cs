/*
 * Drives the character customisation screen built by CharacterScene through its buttons, sliders
 * and pickers, and checks what lands on the blend shapes, transforms, GameObjects and materials.
 * Every test switches between character 0 and character 1 to prove that each customisation is kept
 * per character. The value edited on one character is written to its own renderers and comes back
 * into the controls when that character is shown again, while the other character keeps its own
 * value. Each test gets one scene, created in the constructor under the SceneTest root, and calls
 * Play before using the controls.
 */
using UnityEngine;
using Xunit;

namespace AssemblyCSharp.Tests
{
    public class CharacterTests : SceneTest
    {
        /// <summary>
        /// The scene under test, built fresh for each test because xUnit constructs a new class
        /// instance per test method.
        /// </summary>
        private readonly CharacterScene s;

        public CharacterTests() { s = new CharacterScene(root); }

        /// <summary>
        /// Compares with Vector3's own == operator and puts both vectors in the failure message, so
        /// a mismatch shows the actual values.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual) => Assert.True(expected == actual, $"expected {expected}, got {actual}");

        [Fact]
        public void SwitchShowsCharacterAppliesPresetOnceAndMovesCamera()
        {
            // Preset body values are slider fractions; the asserts below expect them scaled by
            // 100, so 0.3 becomes weight 30 and 0.7 becomes 70 on blend shape 1.
            s.presets[0].bodyBlendShapeValues = new[] { 0.3f };
            s.presets[1].bodyBlendShapeValues = new[] { 0.7f };
            s.presets[1].hairIndex = 1;
            Play();
            // Right after Play the preset is not applied yet; the weight only changes after one
            // Host.Step.
            Assert.Equal(0f, s.bodies[0].GetBlendShapeWeight(1));
            Host.Step();
            Assert.Equal(30f, s.bodies[0].GetBlendShapeWeight(1), 3);
            Assert.True(s.characterRoots[0].activeSelf);
            Assert.False(s.characterRoots[1].activeSelf);
            Near(s.cameraTargets[0].position, s.mainCamera.position);

            // Character 0's slider is moved before switching away. Switching back then restores
            // 0.9 rather than the 0.3 preset, which shows that a preset is applied only once per
            // character.
            s.bodySlider.value = 0.9f;
            s.characterButtons[1].onClick.Invoke();
            Assert.False(s.characterRoots[0].activeSelf);
            Assert.True(s.characterRoots[1].activeSelf);
            Assert.Equal(70f, s.bodies[1].GetBlendShapeWeight(1), 3);
            // Preset 1 also carries hairIndex 1, so character 1 shows hair 1 and hides hair 0.
            Assert.True(s.hairs[1, 1].activeSelf);
            Assert.False(s.hairs[1, 0].activeSelf);
            Near(s.cameraTargets[1].position, s.mainCamera.position);

            s.characterButtons[0].onClick.Invoke();
            Assert.Equal(0.9f, s.bodySlider.value, 3);
            Assert.Equal("Character0", s.switcher.GetCurrentOptionName());
        }

        [Fact]
        public void BodySliderWritesCurrentCharacterAndKeepsEachValue()
        {
            Play(2);
            s.bodySlider.value = 0.4f;
            Assert.Equal(40f, s.bodies[0].GetBlendShapeWeight(1), 3);
            // Switching shows character 1's own value, 0. The later 0.8 goes to its body only
            // (weight 80), while character 0 keeps 40 and switching back reads 0.4 into the slider
            // again.
            s.characterButtons[1].onClick.Invoke();
            Assert.Equal(0f, s.bodySlider.value);
            s.bodySlider.value = 0.8f;
            Assert.Equal(80f, s.bodies[1].GetBlendShapeWeight(1), 3);
            Assert.Equal(40f, s.bodies[0].GetBlendShapeWeight(1), 3);
            s.characterButtons[0].onClick.Invoke();
            Assert.Equal(0.4f, s.bodySlider.value, 3);
        }

        [Fact]
        public void BoneSliderScalesAxesAndChildrenStayCompensatedAcrossSwitches()
        {
            Play(2);
            // At slider 1 the bone scales to 1.5 on x and 0.5 on y. Its child gets the inverse,
            // 1/1.5 and 2, so the child's overall size is unchanged.
            s.boneSlider.value = 1f;
            Near(new Vector3(1.5f, 0.5f, 1f), s.bones[0].localScale);
            Near(new Vector3(1f / 1.5f, 2f, 1f), s.boneChildren[0].localScale);

            // Two round trips check that switching does not compound the scale or the
            // compensation. Afterwards the bone and its child still hold the values of a single
            // application, and character 1's bone stays at 1.
            for (int i = 0; i < 2; i++)
            {
                s.characterButtons[1].onClick.Invoke();
                Near(new Vector3(1f, 1f, 1f), s.bones[1].localScale);
                s.characterButtons[0].onClick.Invoke();
            }
            Assert.Equal(1f, s.boneSlider.value);
            Near(new Vector3(1.5f, 0.5f, 1f), s.bones[0].localScale);
            Near(new Vector3(1f / 1.5f, 2f, 1f), s.boneChildren[0].localScale);
        }

        [Fact]
        public void FaceSlidersReadWeightsWriteThemAndSyncPerCharacter()
        {
            Play(2);
            // The face slider starts from the existing blend shape weight, reading 20 as 0.2, and
            // writes back scaled by 100, so 0.5 gives 50.
            Assert.Equal(0.2f, s.faceSlider.value, 3);
            s.faceSlider.value = 0.5f;
            Assert.Equal(50f, s.faces[0].GetBlendShapeWeight(0), 3);

            // Changing the weight directly does not move the slider; the sync button reads the
            // weight back, turning 90 into 0.9.
            s.faces[0].SetBlendShapeWeight(0, 90f);
            s.faceSyncButton.onClick.Invoke();
            Assert.Equal(0.9f, s.faceSlider.value, 3);

            // Character 1 has its own face value, 0.4, and character 0 comes back with the synced
            // 0.9.
            s.characterButtons[1].onClick.Invoke();
            Assert.Equal(0.4f, s.faceSlider.value, 3);
            s.characterButtons[0].onClick.Invoke();
            Assert.Equal(0.9f, s.faceSlider.value, 3);
        }

        [Fact]
        public void HairButtonShowsOnlyThatHairAndEachCharacterKeepsIt()
        {
            Play(2);
            // Hair button 1 hides hair 0 and shows hair 1 on the current character only. Character
            // 1 still shows its hair 0, and character 0 reports index 1 when shown again.
            s.hairButtons[1].onClick.Invoke();
            Assert.False(s.hairs[0, 0].activeSelf);
            Assert.True(s.hairs[0, 1].activeSelf);
            s.characterButtons[1].onClick.Invoke();
            Assert.True(s.hairs[1, 0].activeSelf);
            Assert.False(s.hairs[1, 1].activeSelf);
            s.characterButtons[0].onClick.Invoke();
            Assert.Equal(1, s.hair.CurrentIndex);
            Assert.True(s.hairs[0, 1].activeSelf);
        }

        [Fact]
        public void HairColourGoesOnInstancesPerCharacterAndSharedComeBack()
        {
            Play(2);
            // Picking a colour gives the current character's hair renderers material instances.
            // The instance is a different object from the shared hairMaterial and carries red in
            // _Color, while the shared material stays without that property.
            s.hairPicker.CurrentColor = Color.red;
            Material instance = s.HairInstance(0, 1);
            Assert.NotSame(s.hairMaterial, instance);
            Assert.Equal(Color.red, instance.GetColor("_Color"));
            Assert.Equal(Color.red, s.HairInstance(0, 0).GetColor("_Color"));
            Assert.False(s.hairMaterial.HasProperty("_Color"));

            // Leaving character 0 puts the shared material back on its hair, and character 1 gets
            // an instance that starts at white. Blue picked for character 1 does not leak: after
            // switching back, both the picker and character 0's new instance show red.
            s.characterButtons[1].onClick.Invoke();
            Assert.Same(s.hairMaterial, s.HairInstance(0, 0));
            Assert.Equal(Color.white, s.HairInstance(1, 0).GetColor("_Color"));
            s.hairPicker.CurrentColor = Color.blue;
            s.characterButtons[0].onClick.Invoke();
            Assert.Equal(Color.red, s.hairPicker.CurrentColor);
            Assert.Equal(Color.red, s.HairInstance(0, 0).GetColor("_Color"));
        }

        [Fact]
        public void HairPositionSliderMovesCurrentHairRootsAlongAxis()
        {
            Play(3);
            // Slider 1 gives y 1.6 and slider 0 gives y 1.4, which is 0.1 either side of the
            // starting 1.5.
            Near(new Vector3(0, 1.5f, 0), s.hairs[0, 0].transform.localPosition);
            s.hairPositionSlider.value = 1f;
            Near(new Vector3(0, 1.6f, 0), s.hairs[0, 0].transform.localPosition);
            // Both hair roots of the current character move, whichever one is shown, while
            // character 1's roots stay at 1.5.
            Near(new Vector3(0, 1.6f, 0), s.hairs[0, 1].transform.localPosition);
            Near(new Vector3(0, 1.5f, 0), s.hairs[1, 0].transform.localPosition);

            s.characterButtons[1].onClick.Invoke();
            s.hairPositionSlider.value = 0f;
            Near(new Vector3(0, 1.4f, 0), s.hairs[1, 0].transform.localPosition);
            s.characterButtons[0].onClick.Invoke();
            Assert.Equal(1f, s.hairPositionSlider.value);
        }

        [Fact]
        public void EyeTextureAndColoursGoOnEyeInstancesPerCharacter()
        {
            Play(2);
            // The chosen eye texture goes into _Main2ndTex, the eye colour into _Color2nd and the
            // eyebrow colour into _Color3rd, all on an instance of the eye material.
            s.eyeButtons[1].onClick.Invoke();
            s.eyePicker.CurrentColor = Color.green;
            s.eyebrowPicker.CurrentColor = Color.blue;
            Material eye = s.EyeInstance(0);
            Assert.NotSame(s.eyeMaterial, eye);
            Assert.Same(s.eyeTextures[1], eye.GetTexture("_Main2ndTex"));
            Assert.Equal(Color.green, eye.GetColor("_Color2nd"));
            Assert.Equal(Color.blue, eye.GetColor("_Color3rd"));

            // As with hair, the previous character's eye renderer gets the shared material back,
            // and character 1's instance starts from texture 0 and white. Switching back rebuilds
            // character 0's texture and both colours.
            s.characterButtons[1].onClick.Invoke();
            Assert.Same(s.eyeMaterial, s.EyeInstance(0));
            Material other = s.EyeInstance(1);
            Assert.Same(s.eyeTextures[0], other.GetTexture("_Main2ndTex"));
            Assert.Equal(Color.white, other.GetColor("_Color2nd"));

            s.characterButtons[0].onClick.Invoke();
            Assert.Same(s.eyeTextures[1], s.EyeInstance(0).GetTexture("_Main2ndTex"));
            Assert.Equal(Color.green, s.EyeInstance(0).GetColor("_Color2nd"));
            Assert.Equal(Color.blue, s.EyeInstance(0).GetColor("_Color3rd"));
        }

        [Fact]
        public void OutfitButtonShowsOnlyThatOutfitPerCharacterAndResets()
        {
            Play(2);
            // Outfit buttons act on the current character only, and ResetToInitialSelection
            // returns character 0 to outfit 0.
            s.outfitButtons[1].onClick.Invoke();
            Assert.False(s.outfits[0, 0].activeSelf);
            Assert.True(s.outfits[0, 1].activeSelf);
            s.characterButtons[1].onClick.Invoke();
            Assert.True(s.outfits[1, 0].activeSelf);
            Assert.False(s.outfits[1, 1].activeSelf);
            s.characterButtons[0].onClick.Invoke();
            Assert.True(s.outfits[0, 1].activeSelf);

            s.clothing.ResetToInitialSelection();
            Assert.True(s.outfits[0, 0].activeSelf);
            Assert.False(s.outfits[0, 1].activeSelf);
        }

        [Fact]
        public void ToggleHidesPartDimsButtonRemembersAndResets()
        {
            Play(2);
            var image = s.toggleButton.GetComponent<UnityEngine.UI.Image>();
            // Toggling hides the part and dims the button image to mid grey. The image follows the
            // shown character, so it is white for character 1, which never toggled.
            s.toggleButton.onClick.Invoke();
            Assert.False(s.outfitParts[0].activeSelf);
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), image.color);

            s.characterButtons[1].onClick.Invoke();
            Assert.True(s.outfitParts[1].activeSelf);
            Assert.Equal(Color.white, image.color);
            s.characterButtons[0].onClick.Invoke();
            Assert.False(s.outfitParts[0].activeSelf);

            // The hidden state survives changing outfit and changing back.
            s.outfitButtons[1].onClick.Invoke();
            s.outfitButtons[0].onClick.Invoke();
            Assert.False(s.outfitParts[0].activeSelf);

            // Reset shows the part and clears the dim. After that the part just follows the
            // outfit: hidden under outfit 1 and shown under outfit 0.
            s.toggler.ResetVisibilityForCurrentCharacter();
            Assert.True(s.outfitParts[0].activeSelf);
            Assert.Equal(Color.white, image.color);
            s.outfitButtons[1].onClick.Invoke();
            Assert.False(s.outfitParts[0].activeSelf);
            s.outfitButtons[0].onClick.Invoke();
            Assert.True(s.outfitParts[0].activeSelf);
        }

        [Fact]
        public void ClothingAdjustMovesCurrentTargetsAndSwitchPutsOldBack()
        {
            Play(2);
            // At 0.5 the current clothing target moves to z 0.1 and tilts 15 degrees about x.
            s.clothingAdjustSlider.value = 0.5f;
            Near(new Vector3(0, 0, 0.1f), s.clothingTargets[0].localPosition);
            Assert.Equal(15f, s.clothingTargets[0].localEulerAngles.x, 3);

            // Switching returns character 0's target to zero position and rotation, and character
            // 1's target ends with the same 0.1 offset.
            s.characterButtons[1].onClick.Invoke();
            Near(Vector3.zero, s.clothingTargets[0].localPosition);
            Assert.Equal(0f, s.clothingTargets[0].localEulerAngles.x, 3);
            Near(new Vector3(0, 0, 0.1f), s.clothingTargets[1].localPosition);
        }
    }
}
