/*
 * Exercises the preset manager end to end. The constructor builds a CharacterScene plus the save,
 * name, confirm and preview UI, and Build wires all of them into a CharacterPresetManager with one
 * developer preset. Tests then drive it through button clicks. Saves go to numbered slot files
 * located by GetSaveFilePath and GetImageFilePath. The scroll list puts developer presets first,
 * so while no slot is missing, list child i+1 is save slot i. A restart is simulated by resetting
 * the host and building a new fixture over the same folder.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    public class PresetTests : SceneTest
    {
        private readonly CharacterScene s;
        private readonly Button saveButton, confirmSave, loadButton, deleteButton;
        private readonly GameObject namePanel, confirmPanel, content;
        private readonly TMP_InputField nameField;
        private readonly TMP_Text errorText, previewName;
        private readonly Image previewImage;
        private readonly AudioSource audio;
        /// <summary>
        /// Compared by reference against audio.Played after a save.
        /// </summary>
        private readonly AudioClip saved = new AudioClip();
        private readonly FacialExpressionController expression;
        /// <summary>
        /// Build makes this character 1's default expression, so any load of that character must
        /// end with exactly this preset.
        /// </summary>
        private readonly FacialExpressionPreset smile = ScriptableObject.CreateInstance<FacialExpressionPreset>();
        /// <summary>
        /// Loads as character 1 with hair 1, body value 0.25 and green hair. Its name "Dev" is
        /// always the first list entry.
        /// </summary>
        private readonly CharacterDefaultPreset developer = ScriptableObject.CreateInstance<CharacterDefaultPreset>();
        private CharacterPresetManager manager;

        public PresetTests()
        {
            s = new CharacterScene(root);
            saveButton = Button();
            confirmSave = Button();
            loadButton = Button();
            deleteButton = Button();
            namePanel = Go("NamePanel");
            confirmPanel = Go("ConfirmPanel");
            content = Go("Content");
            nameField = Add<TMP_InputField>();
            errorText = Add<TextMeshProUGUI>("Error");
            previewName = Add<TextMeshProUGUI>("PreviewName");
            previewImage = Add<Image>("Preview");
            audio = Add<AudioSource>();
            // The expression controller lives on character 1's root and works through the scene's
            // face blend-shape controller.
            expression = s.characterRoots[1].AddComponent<FacialExpressionController>().Set("faceBlendShapeController", s.face);
            smile.deltas = new[] { new BlendShapeDelta { blendShapeName = "Smile", deltaValue = 10f } };
            developer.characterName = "Dev";
            developer.baseCharacterIndex = 1;
            developer.bodyBlendShapeValues = new[] { 0.25f };
            developer.hairIndex = 1;
            developer.hairColor = Color.green;
        }

        private void Build()
        {
            // The slot template sits under an inactive parent. Its Name text and DeleteButton
            // children are what SlotName and the delete tests look up in each listed copy.
            var assets = Go("Assets");
            assets.SetActive(false);
            var slot = Go("Slot", assets);
            slot.AddComponent<Button>();
            slot.AddComponent<Image>();
            Go("Name", slot).AddComponent<TextMeshProUGUI>();
            Go("DeleteButton", slot).AddComponent<Button>();
            var captureCamera = Add<Camera>("CaptureCamera");
            var defaults = Add<BaseCharacterDefaultExpressionController>().Set("characterSettings", new[]
            {
                new CharacterDefaultExpressionSetting { characterIndex = 1, expressionController = expression, defaultPreset = smile },
            });
            // Capture is 64 by 32 using the scene's camera targets, and the thumbnail's width
            // shows up on the slot sprite.
            manager = Add<CharacterPresetManager>()
                .Set("baseCharacterSwitcher", s.switcher).Set("bodyBlendShapeController", s.body).Set("characterBoneController", s.bone)
                .Set("faceBlendShapeController", s.face).Set("hairPositionController", s.hairPosition).Set("eyeColorChanger", s.eyeColor)
                .Set("eyebrowColorChanger", s.eyebrowColor).Set("hairColorChanger", s.hairColor).Set("eyeTextureSwitcher", s.eyeTexture)
                .Set("hairSwitcher", s.hair).Set("baseCharacterDefaultExpressionController", defaults).Set("clothingSwitcher", s.clothing)
                .Set("objectToggler", s.toggler).Set("saveButtons", new[] { saveButton }).Set("nameInputPanel", namePanel)
                .Set("nameInputField", nameField).Set("confirmSaveButton", confirmSave).Set("errorText", errorText)
                .Set("captureCamera", captureCamera).Set("captureCameraPositions", s.cameraTargets).Set("captureWidth", 64).Set("captureHeight", 32)
                .Set("scrollViewContent", content.transform).Set("slotPrefab", slot).Set("loadConfirmPanel", confirmPanel)
                .Set("loadPreviewImage", previewImage).Set("loadPreviewNameText", previewName).Set("loadButton", loadButton)
                .Set("deleteButton", deleteButton).Set("developerPresets", new[] { developer })
                .Set("audioSource", audio).Set("saveSuccessClip", saved);
        }

        private Transform Slot(int index) => content.transform.GetChild(index);
        /// <summary>
        /// Reads the first TMP_Text under the slot, which is the Name label.
        /// </summary>
        private string SlotName(int index) => Slot(index).GetComponentInChildren<TMP_Text>().text;

        /// <summary>
        /// Runs the full save flow: open the name panel, type, confirm. Each successful call takes
        /// the next free slot file.
        /// </summary>
        private void SaveAs(string name)
        {
            saveButton.onClick.Invoke();
            nameField.text = name;
            confirmSave.onClick.Invoke();
        }

        /// <summary>
        /// Puts character 1 in a non-default state for every saved field, so a working load can be
        /// told apart from one that falls back.
        /// </summary>
        private void Dress()
        {
            s.characterButtons[1].onClick.Invoke();
            s.hairButtons[1].onClick.Invoke();
            s.eyeButtons[1].onClick.Invoke();
            s.bodySlider.value = 0.6f;
            s.boneSlider.value = 0.8f;
            s.faceSlider.value = 0.3f;
            s.hairPositionSlider.value = 0.9f;
            s.hairPicker.CurrentColor = Color.red;
            s.eyePicker.CurrentColor = Color.blue;
            s.eyebrowPicker.CurrentColor = Color.black;
        }

        [Fact]
        public void SaveWritesSlotFilesListsItAndPlaysSound()
        {
            Build();
            Play(3);
            Dress();
            // Opening the panel clears the name field.
            saveButton.onClick.Invoke();
            Assert.True(namePanel.activeSelf);
            Assert.Equal("", nameField.text);

            // This name is rejected: an error is shown and slot 0 gets no file.
            nameField.text = "TooLongName";
            confirmSave.onClick.Invoke();
            Assert.NotEqual("", errorText.text);
            Assert.False(File.Exists(manager.GetSaveFilePath(0)));

            SaveAs("Mio");
            Assert.False(namePanel.activeSelf);
            // The slot file is JSON readable with JsonUtility, and the slider and colour values
            // round-trip unchanged.
            var data = JsonUtility.FromJson<CharacterPresetData>(File.ReadAllText(manager.GetSaveFilePath(0)));
            Assert.Equal((1, "Mio", 1, 1), (data.baseCharacterIndex, data.characterName, data.hairIndex, data.eyeTextureIndex));
            Assert.Equal(new[] { 0.6f }, data.bodyBlendShapeValues);
            Assert.Equal(new[] { 0.8f }, data.boneValues);
            Assert.Equal(new[] { 0.3f }, data.faceBlendShapeValues);
            Assert.Equal(0.9f, data.hairPositionValue);
            Assert.Equal((Color.red, Color.blue, Color.black), (data.hairColor, data.eyeColor, data.eyebrowColor));
            byte[] png = File.ReadAllBytes(manager.GetImageFilePath(0));
            // The image file must start with these four signature bytes.
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
            // There are two list entries: the developer preset at 0 and the new save at 1, with a
            // 64-pixel-wide thumbnail.
            Assert.Equal(2, content.transform.childCount);
            Assert.Equal("Mio", SlotName(1));
            Assert.Equal(64, Slot(1).GetComponent<Image>().sprite.texture.width);
            Assert.Equal(new[] { saved }, audio.Played);

            // A second save goes to slot file 1, not over slot 0.
            SaveAs("Ren");
            Assert.True(File.Exists(manager.GetSaveFilePath(1)));
        }

        [Fact]
        public void StartListsDeveloperPresetsThenSavedSlotsAnEmptyOneWithNoNameAndOnesAboveADeletedSlot()
        {
            Build();
            Play(3);
            SaveAs("A");
            SaveAs("B");
            SaveAs("C");
            SaveAs("D");
            // List child 3 is slot file 2 ("C"). Its delete button plus the confirm removes it,
            // leaving a gap between files 1 and 3.
            Slot(3).Find("DeleteButton").GetComponent<Button>().onClick.Invoke();
            deleteButton.onClick.Invoke();
            // Slot file 1 ("B") is emptied.
            File.WriteAllText(manager.GetSaveFilePath(1), "");
            string folder = Application.persistentDataPath;

            // Host.Reset clears the running scene. persistentDataPath is set back to the old
            // folder before Build, so the new manager sees the same files.
            Host.Reset();
            var restarted = new PresetTests();
            Application.persistentDataPath = folder;
            restarted.Build();
            restarted.Play(3);
            // The developer preset comes first, then slot files in order: A, the empty file listed
            // with an empty name, and D above the deleted slot. D's thumbnail is loaded back.
            Assert.Equal(new[] { "Dev", "A", "", "D" }, Enumerable.Range(0, restarted.content.transform.childCount).Select(restarted.SlotName));
            Assert.NotNull(restarted.Slot(3).GetComponent<Image>().sprite);

            // Loading the emptied slot 1 changes nothing, so the body slider stays at 0.4.
            restarted.s.bodySlider.value = 0.4f;
            restarted.manager.Load(1);
            Assert.Equal(0.4f, restarted.s.bodySlider.value);
        }

        [Fact]
        public void LoadPutsSavedCharacterBackWithDefaultsForExpressionAndOutfit()
        {
            Build();
            Play(3);
            Dress();
            SaveAs("Mio");
            // Outfit, character, body and hair colour are changed after saving, so the load has to
            // overwrite each.
            s.outfitButtons[1].onClick.Invoke();
            s.characterButtons[0].onClick.Invoke();
            s.bodySlider.value = 0.1f;
            s.hairPicker.CurrentColor = Color.white;

            // Clicking a slot only opens the confirm panel with its name and the very same sprite.
            // Nothing loads until loadButton is pressed.
            Slot(1).GetComponent<Button>().onClick.Invoke();
            Assert.True(confirmPanel.activeSelf);
            Assert.Equal("Mio", previewName.text);
            Assert.Same(Slot(1).GetComponent<Image>().sprite, previewImage.sprite);
            loadButton.onClick.Invoke();

            Assert.False(confirmPanel.activeSelf);
            Assert.Equal(1, s.switcher.CurrentIndex);
            Assert.True(s.characterRoots[1].activeSelf);
            Assert.Equal((1, 1), (s.hair.CurrentIndex, s.eyeTexture.CurrentIndex));
            Assert.Equal((0.6f, 0.8f, 0.3f, 0.9f), (s.bodySlider.value, s.boneSlider.value, s.faceSlider.value, s.hairPositionSlider.value));
            // Body slider 0.6 reaches character 1's body mesh as weight 60 on shape 1.
            Assert.Equal(60f, s.bodies[1].GetBlendShapeWeight(1), 3);
            Assert.Equal((Color.red, Color.blue, Color.black), (s.hairPicker.CurrentColor, s.eyePicker.CurrentColor, s.eyebrowPicker.CurrentColor));
            // Expression and outfit are not kept from the screen. Character 1's default expression
            // returns, outfit 0 is on instead of the chosen outfit 1, and outfitParts[1] is
            // active.
            Assert.Same(smile, expression.CurrentPreset);
            Assert.True(s.outfits[1, 0].activeSelf);
            Assert.False(s.outfits[1, 1].activeSelf);
            Assert.True(s.outfitParts[1].activeSelf);
        }

        [Fact]
        public void LoadingAMissingSlotWarnsAndChangesNothing()
        {
            Build();
            Play(3);
            s.bodySlider.value = 0.4f;
            // Slot 5 has no file. A warning tagged with the manager's name is logged, and the
            // character index and slider stay as they were.
            manager.Load(5);
            Assert.Equal(0, s.switcher.CurrentIndex);
            Assert.Equal(0.4f, s.bodySlider.value);
            Assert.Contains(Debug.Lines, l => l.StartsWith("Warning: [CharacterPresetManager]"));
        }

        [Fact]
        public void DeveloperPresetLoadsTheSameWay()
        {
            Build();
            Play(3);
            // The toggle is pressed first, yet the load below still ends with outfitParts[1]
            // active.
            s.toggleButton.onClick.Invoke();
            Slot(0).GetComponent<Button>().onClick.Invoke();
            Assert.Equal("Dev", previewName.text);
            // Developer entries have their delete button hidden.
            Assert.False(Slot(0).Find("DeleteButton").gameObject.activeSelf);
            loadButton.onClick.Invoke();

            Assert.Equal(1, s.switcher.CurrentIndex);
            Assert.Equal(1, s.hair.CurrentIndex);
            // The body slider shows the preset's raw 0.25 value.
            Assert.Equal(0.25f, s.bodySlider.value);
            Assert.Equal(Color.green, s.hairPicker.CurrentColor);
            Assert.Same(smile, expression.CurrentPreset);
            Assert.True(s.outfitParts[1].activeSelf);
        }

        [Fact]
        public void DeleteRemovesFilesAndSlot()
        {
            Build();
            Play(3);
            SaveAs("Mio");
            // The slot's own delete button opens the same confirm panel with only the delete
            // action visible.
            Slot(1).Find("DeleteButton").GetComponent<Button>().onClick.Invoke();
            Assert.True(confirmPanel.activeSelf);
            Assert.False(loadButton.gameObject.activeSelf);
            Assert.True(deleteButton.gameObject.activeSelf);

            // Both slot-0 files are removed and the list drops back to the developer entry alone.
            deleteButton.onClick.Invoke();
            Assert.False(File.Exists(manager.GetSaveFilePath(0)));
            Assert.False(File.Exists(manager.GetImageFilePath(0)));
            Assert.Equal(1, content.transform.childCount);
            Assert.False(confirmPanel.activeSelf);
        }
    }
}
