/*
 * Builds every object the character customization controllers act on, under one given root. It
 * then links each controller to those objects and to the other controllers, so tests can click
 * buttons, move sliders and pick colors and read the results back through the public fields.
 * Per-character objects live in arrays indexed by character number, and UI objects and camera
 * targets sit directly under the root. Controllers that others refer to are created first, and the
 * BaseCharacterSwitcher comes last because it takes a reference to all of them.
 */
using System.Collections.Generic;
using System.Linq;
using HSVPicker;
using UnityEngine;
using UnityEngine.UI;

namespace AssemblyCSharp.Tests
{
    /// <summary>
    /// The character screen: two base characters (body and face meshes with blend shapes, a bone with
    /// a child, two hairs, eyes, two outfits with a toggled part, a clothing transform) and their UI,
    /// wired to the real controllers as the scene file does.
    /// </summary>
    public class CharacterScene
    {
        /// <summary>
        /// This is the length of every per-character array below. Index c in them, the character
        /// root's x = c * 2 and presets[c].baseCharacterIndex all refer to the same character.
        /// </summary>
        public const int Characters = 2;
        public readonly BaseCharacterSwitcher switcher;
        public readonly Button[] characterButtons = new Button[Characters];
        public readonly GameObject[] characterRoots = new GameObject[Characters];
        public readonly CharacterDefaultPreset[] presets = new CharacterDefaultPreset[Characters];
        public readonly SkinnedMeshRenderer[] bodies = new SkinnedMeshRenderer[Characters];
        public readonly SkinnedMeshRenderer[] faces = new SkinnedMeshRenderer[Characters];
        public readonly Transform[] bones = new Transform[Characters];
        public readonly Transform[] boneChildren = new Transform[Characters];
        /// <summary>
        /// The first index is the character and the second the hair style; hair option h lists
        /// hairs[c, h] for each character c.
        /// </summary>
        public readonly GameObject[,] hairs = new GameObject[Characters, 2];
        public readonly Renderer[] eyes = new Renderer[Characters];
        /// <summary>
        /// The first index is the character and the second the outfit; only outfits[c, 0] has a
        /// toggled part below it, outfitParts[c].
        /// </summary>
        public readonly GameObject[,] outfits = new GameObject[Characters, 2];
        public readonly GameObject[] outfitParts = new GameObject[Characters];
        public readonly Transform[] clothingTargets = new Transform[Characters];
        public readonly Transform[] cameraTargets = new Transform[Characters];
        /// <summary>
        /// One material object is shared by every hair renderer of both characters. Whether a
        /// renderer still holds this exact object shows whether its material was replaced.
        /// </summary>
        public readonly Material hairMaterial = new Material((Shader)null) { name = "Hair" };
        /// <summary>
        /// Likewise, one eye material object is shared by both characters' eye renderers.
        /// </summary>
        public readonly Material eyeMaterial = new Material((Shader)null) { name = "Eye" };
        /// <summary>
        /// There is one texture per eye button, in the same order as eyeButtons.
        /// </summary>
        public readonly Texture2D[] eyeTextures = { new Texture2D(2, 2), new Texture2D(2, 2) };
        public readonly Slider bodySlider, boneSlider, faceSlider, hairPositionSlider, clothingAdjustSlider;
        public readonly Button faceSyncButton, toggleButton;
        public readonly Button[] hairButtons, eyeButtons, outfitButtons;
        public readonly ColorPicker hairPicker, eyePicker, eyebrowPicker;
        public readonly Transform mainCamera;
        public readonly BodyBlendShapeController body;
        public readonly CharacterBoneController bone;
        public readonly FaceBlendShapeController face;
        public readonly HairSwitcher hair;
        public readonly HairColorChanger hairColor;
        public readonly HairPositionController hairPosition;
        public readonly EyeTextureSwitcher eyeTexture;
        public readonly EyeColorChanger eyeColor;
        public readonly EyebrowColorChanger eyebrowColor;
        public readonly ClothingSwitcher clothing;
        public readonly ObjectToggler toggler;
        public readonly ClothingBoneAdjuster clothingAdjuster;
        public readonly CameraPositionController cameraPosition;
        /// <summary>
        /// This is the parent of everything built here unless another parent is given.
        /// </summary>
        private readonly GameObject root;

        /// <summary>
        /// A missing parent falls back to root, so top-level objects all end up under the scene's
        /// root.
        /// </summary>
        private GameObject Go(string name, GameObject parent = null) => SceneTest.Child(name, parent ?? root);

        private T Add<T>(string name, GameObject parent = null) where T : Component => Go(name, parent).AddComponent<T>();

        /// <summary>
        /// The value goes through the property, inside the slider's default 0 to 1 range. Only this
        /// method holds the new slider at this point, so no controller hears the change. A value of
        /// 0 equals the start value and fires nothing, and 0.5 fires an event that has no listeners
        /// yet.
        /// </summary>
        private Slider NewSlider(string name, float value)
        {
            var slider = Add<Slider>(name);
            slider.value = value;
            return slider;
        }

        /// <summary>
        /// Adds one blend shape frame per name, at frame weight 100 with no deltas, so shape
        /// indices follow argument order: body Slim 0, Bust 1; face Smile 0, Angry 1.
        /// </summary>
        private static Mesh NewMesh(params string[] shapes)
        {
            var mesh = new Mesh();
            foreach (var shape in shapes) mesh.AddBlendShapeFrame(shape, 100f, null, null, null);
            return mesh;
        }

        public CharacterScene(GameObject root)
        {
            this.root = root;
            for (int c = 0; c < Characters; c++)
            {
                // Characters stand 2 units apart on x: character 0 at (0,0,0) and character 1 at
                // (2,0,0).
                var character = characterRoots[c] = Go("Character" + c);
                character.transform.position = new Vector3(c * 2, 0, 0);
                // Character buttons go under the root, not under the character they belong to.
                characterButtons[c] = Add<Button>("CharacterButton" + c);
                bodies[c] = Add<SkinnedMeshRenderer>("Body", character);
                bodies[c].sharedMesh = NewMesh("Slim", "Bust");
                faces[c] = Add<SkinnedMeshRenderer>("Face", character);
                faces[c].sharedMesh = NewMesh("Smile", "Angry");
                // Index 0 is Smile, so character 0 starts at weight 20 and character 1 at 40, and
                // the two faces begin from different values.
                faces[c].SetBlendShapeWeight(0, 20f * (c + 1));
                bones[c] = Go("Spine", character).transform;
                // Chest gives the scaled Spine a child, so the bone setting's compensateChildren
                // flag has something to act on.
                boneChildren[c] = Go("Chest", bones[c].gameObject).transform;
                for (int h = 0; h < 2; h++)
                {
                    hairs[c, h] = Go("Hair" + h, character);
                    // Both hair styles sit 1.5 units up in the character's local space, at the
                    // same spot.
                    hairs[c, h].transform.localPosition = new Vector3(0, 1.5f, 0);
                    // Each hair gets a renderer whose only material slot holds the shared
                    // hairMaterial.
                    hairs[c, h].AddComponent<SkinnedMeshRenderer>().sharedMaterials = new[] { hairMaterial };
                    outfits[c, h] = Go("Outfit" + h, character);
                }
                // The ribbon exists only under outfit 0; outfit 1 has no part to toggle.
                outfitParts[c] = Go("Ribbon", outfits[c, 0]);
                eyes[c] = Add<SkinnedMeshRenderer>("Eyes", character);
                eyes[c].sharedMaterial = eyeMaterial;
                clothingTargets[c] = Go("Collar", character).transform;
                // Camera targets go under the root, not under the characters. Character 0's target
                // is at (0,1.5,-2) and character 1's at (2,1.5,-2), each 2 units behind its
                // character and 1.5 units up.
                cameraTargets[c] = Go("CameraTarget" + c).transform;
                cameraTargets[c].position = new Vector3(c * 2, 1.5f, -2);
                // Each preset points back to its character by index and carries a distinct name.
                presets[c] = ScriptableObject.CreateInstance<CharacterDefaultPreset>();
                presets[c].baseCharacterIndex = c;
                presets[c].characterName = "Preset" + c;
            }

            // The bone and hair position sliders start at 0.5, halfway along the default 0 to 1
            // range, and the others start at 0.
            bodySlider = NewSlider("BodySlider", 0f);
            boneSlider = NewSlider("BoneSlider", 0.5f);
            faceSlider = NewSlider("FaceSlider", 0f);
            hairPositionSlider = NewSlider("HairPositionSlider", 0.5f);
            clothingAdjustSlider = NewSlider("ClothingAdjustSlider", 0f);
            faceSyncButton = Add<Button>("FaceSync");
            hairButtons = new[] { Add<Button>("Hair0"), Add<Button>("Hair1") };
            eyeButtons = new[] { Add<Button>("Eye0"), Add<Button>("Eye1") };
            outfitButtons = new[] { Add<Button>("Outfit0"), Add<Button>("Outfit1") };
            toggleButton = Add<Button>("RibbonToggle");
            // The toggle button also carries an Image component.
            toggleButton.gameObject.AddComponent<Image>();
            hairPicker = Add<ColorPicker>("HairPicker");
            eyePicker = Add<ColorPicker>("EyePicker");
            eyebrowPicker = Add<ColorPicker>("EyebrowPicker");
            var camera = Add<Camera>("Main Camera");
            // MainCamera is the tag that Unity's Camera.main looks for.
            camera.tag = "MainCamera";
            mainCamera = camera.transform;

            // This holds character indices 0 and 1, so each Select over it yields one entry per
            // character, in character order.
            var perCharacter = Enumerable.Range(0, Characters);
            // Each character gets one eye renderer set, and the two texture options each pair an
            // eye button with its texture.
            eyeTexture = Add<EyeTextureSwitcher>("EyeTexture")
                .Set("characterRenderers", perCharacter.Select(c => new CharacterEyeRendererSet { renderers = new[] { eyes[c] } }).ToArray())
                .Set("eyeTextureOptions", new[] { new EyeTextureOption { button = eyeButtons[0], texture = eyeTextures[0] }, new EyeTextureOption { button = eyeButtons[1], texture = eyeTextures[1] } });
            // Hair option h gets its button and, for each character c, that character's hairs[c,
            // h].
            hair = Add<HairSwitcher>("Hair").Set("hairOptions", Enumerable.Range(0, 2).Select(h => new HairOption
            {
                button = hairButtons[h],
                characterHairObjects = perCharacter.Select(c => new CharacterHairObjectSet { hairObjects = new[] { hairs[c, h] } }).ToArray(),
            }).ToArray());
            // The eye and eyebrow color changers take the eye texture switcher, and the hair color
            // changer takes the hair switcher. Each switcher must therefore already be assigned
            // above, or a null reference would be stored.
            eyeColor = Add<EyeColorChanger>("EyeColor").Set("colorPicker", eyePicker).Set("eyeTextureSwitcher", eyeTexture);
            eyebrowColor = Add<EyebrowColorChanger>("EyebrowColor").Set("colorPicker", eyebrowPicker).Set("eyeTextureSwitcher", eyeTexture);
            hairColor = Add<HairColorChanger>("HairColor").Set("colorPicker", hairPicker).Set("hairSwitcher", hair);
            // The hair offset range is -0.1 to 0.1, driven by the slider that starts at 0.5.
            hairPosition = Add<HairPositionController>("HairPosition").Set("hairSwitcher", hair).Set("positionSlider", hairPositionSlider)
                .Set("minOffset", -0.1f).Set("maxOffset", 0.1f);
            // Only the Bust shape (index 1) is tied to the body slider; Slim is never driven.
            body = Add<BodyBlendShapeController>("Body").Set("sliderPairs", new[]
            {
                new BlendShapeSliderPair { slider = bodySlider, blendShapeName = "Bust", characterRenderers = perCharacter.Select(c => new CharacterRendererSet { renderers = new[] { bodies[c] } }).ToArray() },
            });
            // Face renderers are listed per character. The single slider drives Smile, whose
            // starting weight differs per character, and faceSyncButton is the only sync button.
            face = Add<FaceBlendShapeController>("Face")
                .Set("characterRenderers", perCharacter.Select(c => new CharacterRendererSet { renderers = new[] { faces[c] } }).ToArray())
                .Set("sliderPairs", new[] { new FaceBlendShapeSliderPair { blendShapeName = "Smile", slider = faceSlider } })
                .Set("syncButtons", new[] { faceSyncButton });
            // One slider scales each character's Spine: X over 0.5 to 1.5, and Y over the same
            // range with invert set, with compensateChildren on.
            bone = Add<CharacterBoneController>("Bone").Set("sliderPairs", new[]
            {
                new CustomizeSliderPair
                {
                    slider = boneSlider,
                    characterBoneSettings = perCharacter.Select(c => new CharacterBoneSettingsSet { boneSettings = new[]
                    {
                        new BoneSettingData
                        {
                            bone = bones[c], operationType = BoneOperationType.Scale, compensateChildren = true,
                            axisSettings = new[] { new BoneAxisSetting { axis = BoneAxis.X, minValue = 0.5f, maxValue = 1.5f }, new BoneAxisSetting { axis = BoneAxis.Y, minValue = 0.5f, maxValue = 1.5f, invert = true } },
                        },
                    } }).ToArray(),
                },
            });
            // One slider moves each character's Collar along Z from 0 to 0.2 and turns it about X
            // from 0 to 30.
            clothingAdjuster = Add<ClothingBoneAdjuster>("ClothingAdjuster").Set("adjustPairs", new[]
            {
                new ClothingBoneAdjustPair
                {
                    slider = clothingAdjustSlider,
                    characterTargets = perCharacter.Select(c => new CharacterClothingAdjustTargetSet { targets = new[]
                    {
                        new ClothingAdjustTarget
                        {
                            target = clothingTargets[c],
                            positionSettings = new[] { new ClothingAdjustAxisSetting { axis = BoneAxis.Z, minValue = 0f, maxValue = 0.2f } },
                            rotationSettings = new[] { new ClothingAdjustAxisSetting { axis = BoneAxis.X, minValue = 0f, maxValue = 30f } },
                        },
                    } }).ToArray(),
                },
            });
            // The toggler is created bare first because the clothing switcher and the toggler
            // refer to each other. The switcher takes the toggler on the next line, and the
            // toggler's own fields are filled below once the switcher exists.
            toggler = Add<ObjectToggler>("Toggler");
            clothing = Add<ClothingSwitcher>("Clothing").Set("objectToggler", toggler).Set("clothingPairs", Enumerable.Range(0, 2).Select(o => new ClothingButtonPair
            {
                selectButton = outfitButtons[o],
                characterClothingObjects = perCharacter.Select(c => new CharacterClothingObjectSet { clothingObjects = new List<GameObject> { outfits[c, o] } }).ToArray(),
            }).ToList());
            // There are two groups, as many as clothingPairs. Only the first holds a toggle pair,
            // the ribbon button with each character's ribbon, and the second group is empty.
            toggler.Set("clothingSwitcher", clothing).Set("outfitGroups", new List<OutfitToggleGroup>
            {
                new OutfitToggleGroup { togglePairs = new List<ObjectTogglePair> { new ObjectTogglePair
                {
                    toggleButton = toggleButton,
                    characterTargetObjects = perCharacter.Select(c => new CharacterToggleObjectSet { targetObjects = new List<GameObject> { outfitParts[c] } }).ToArray(),
                } } },
                new OutfitToggleGroup(),
            });
            cameraPosition = Add<CameraPositionController>("CameraPosition").Set("cameraTransform", mainCamera).Set("characterCameraTargets", cameraTargets);
            // The switcher is created last because it takes every controller above. Each Set
            // returns the component, so the chain ends with the switcher itself, which is stored
            // in the field.
            switcher = Add<BaseCharacterSwitcher>("Switcher")
                .Set("characterOptions", perCharacter.Select(c => new BaseCharacterOption { button = characterButtons[c], characterObjects = new[] { characterRoots[c] }, defaultPreset = presets[c], optionName = "Character" + c }).ToArray())
                .Set("eyeTextureSwitcher", eyeTexture).Set("eyeColorChanger", eyeColor).Set("eyebrowColorChanger", eyebrowColor)
                .Set("hairSwitcher", hair).Set("hairColorChanger", hairColor).Set("hairPositionController", hairPosition)
                .Set("bodyBlendShapeController", body).Set("faceBlendShapeController", face).Set("characterBoneController", bone)
                .Set("clothingSwitcher", clothing).Set("objectToggler", toggler).Set("clothingBoneAdjuster", clothingAdjuster)
                .Set("cameraPositionController", cameraPosition);
        }

        /// <summary>The current character's hair material instance.</summary>
        public Material HairInstance(int character, int hairIndex) => hairs[character, hairIndex].GetComponent<SkinnedMeshRenderer>().sharedMaterials[0];
        /// <summary>
        /// Returns the eye renderer's current shared material; both characters start with the same
        /// eyeMaterial.
        /// </summary>
        public Material EyeInstance(int character) => eyes[character].sharedMaterial;
    }
}
