// The start: does Unity's part for the scripts. It builds the scene in code (objects under an
// inactive root, serialized fields set by name), activates it, runs frames, acts as the player
// and prints what changed.
using System;
using System.Collections.Generic;
using System.Linq;
using HSVPicker;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Main wires the title screen's controllers, switches Root on and then plays the user: it invokes
/// onClick listeners and runs frames in between. CharacterScreen then does the same under its own
/// inactive parent, and the exit button is pressed last. Every object that Go makes hangs under
/// Root unless it is given a parent. So no component is enabled until its parent is activated, and
/// the Set chains can fill every reference first. Each printed line reads state straight after an
/// action, so the order of clicks and Host.Step calls decides what is shown. Presets are written to
/// a fresh temporary folder, which is deleted once the preset is loaded again.
/// </summary>
static class Program
{
    /// <summary>
    /// Parent of every object that Go makes without an explicit parent. Main deactivates it before
    /// anything is added, so the whole title screen comes alive at a single SetActive(true).
    /// </summary>
    static readonly GameObject Root = new GameObject("Scene");

    /// <summary>
    /// Falls back to Root when parent is null. The false argument to SetParent keeps the new
    /// object's local position, rotation and scale instead of preserving its world placement.
    /// </summary>
    static GameObject Go(string name, GameObject parent = null)
    {
        var go = new GameObject(name);
        go.transform.SetParent((parent ?? Root).transform, false);
        return go;
    }

    /// <summary>
    /// Each title-screen component gets an object of its own under Root. Only the component is
    /// returned; callers reach the object through it when they need it.
    /// </summary>
    static T Add<T>(string name) where T : Component => Go(name).AddComponent<T>();

    /// <summary>
    /// Runs the title screen from start to finish: tutorial, resolution, scene transition, then the
    /// character screen, then exit.
    /// </summary>
    static void Main()
    {
        Debug.Quiet = true;
        // Done before any component is added, so no controller is enabled while its serialized
        // fields are still unset.
        Root.SetActive(false);

        // Title screen: tutorial pages, resolution buttons, the scene-transition button with its loading bar, exit.
        var tutorialCanvas = Go("TutorialCanvas");
        // Index 1 is clicked later, so the print shows which page image is active after switching
        // pages.
        var pages = new[]
        {
            new TutorialPageEntry { button = Add<Button>("Page1Button"), imageObject = Go("Page1"), pageName = "操作" },
            new TutorialPageEntry { button = Add<Button>("Page2Button"), imageObject = Go("Page2"), pageName = "着せ替え" },
        };
        var openTutorial = Add<Button>("TutorialButton");
        var closeTutorial = Add<Button>("CloseButton");
        // Every reference the tutorial controller needs is assigned by field name before Root is
        // activated.
        Add<TutorialController>("Tutorial").Set("openTutorialButton", openTutorial).Set("closeTutorialButton", closeTutorial)
            .Set("tutorialCanvas", tutorialCanvas).Set("pages", pages);

        var button720 = Add<Button>("720Button");
        var fullScreen = Add<Button>("FullScreenButton");
        // One 720p entry, tied to its own button, plus a separate full-screen button.
        Add<ResolutionManager>("Resolution")
            .Set("resolutionSettings", new List<ResolutionSetting> { new ResolutionSetting { selectButton = button720, width = 1280, height = 720, settingName = "720p" } })
            .Set("fullScreenButton", fullScreen);

        var startButton = Add<Button>("StartButton");
        var loadingUI = Go("LoadingUI");
        var loadingBar = Add<Slider>("LoadingBar");
        // The start button is paired with the scene named Dressing. The loop further down waits
        // for the active scene name to change away from Title.
        Add<SceneTransitionManager>("SceneTransition")
            .Set("transitionPairs", new List<SceneTransitionPair> { new SceneTransitionPair { transitionButton = startButton, targetSceneName = "Dressing" } })
            .Set("loadingUI", loadingUI).Set("progressSlider", loadingBar);

        var exitButton = Add<Button>("ExitButton");
        Add<GameExitManager>("Exit").Set("exitButtons", new List<Button> { exitButton });

        // Activating Root enables all title controllers together. One frame runs before the first
        // print, so their start-up work is reflected in it.
        Root.SetActive(true);
        Host.Step();
        Console.WriteLine($"Title: scene={SceneManager.GetActiveScene().name}, screen={Screen.width}x{Screen.height}, tutorial shown={tutorialCanvas.activeSelf}");

        // A click is simulated by invoking onClick directly, which runs whatever listeners the
        // controllers registered. No frame passes between a click and the print after it.
        openTutorial.onClick.Invoke();
        Console.WriteLine($"Tutorial opened: shown={tutorialCanvas.activeSelf}, page1={pages[0].imageObject.activeSelf}, page2={pages[1].imageObject.activeSelf}");
        pages[1].button.onClick.Invoke();
        Console.WriteLine($"Page 2 clicked: page1={pages[0].imageObject.activeSelf}, page2={pages[1].imageObject.activeSelf}");
        closeTutorial.onClick.Invoke();
        Console.WriteLine($"Tutorial closed: shown={tutorialCanvas.activeSelf}");

        button720.onClick.Invoke();
        // Unlike the tutorial clicks, each resolution click is followed by one frame before its
        // print.
        Host.Step();
        Console.WriteLine($"720p clicked: screen={Screen.width}x{Screen.height}, full screen={Screen.fullScreen}");
        fullScreen.onClick.Invoke();
        Host.Step();
        Console.WriteLine($"Full screen clicked: screen={Screen.width}x{Screen.height}, full screen={Screen.fullScreen}");
        // Pressed a second time so that the output shows the state after each of two presses.
        fullScreen.onClick.Invoke();
        Host.Step();
        Console.WriteLine($"Full screen clicked again: screen={Screen.width}x{Screen.height}, full screen={Screen.fullScreen}");

        startButton.onClick.Invoke();
        // Printed before any frame has run after the click.
        Console.WriteLine($"Start clicked: loading shown={loadingUI.activeSelf}");
        // Stops as soon as the active scene is no longer Title, or after 30 steps of 0.05 each
        // (1.5 in all) if it never changes. The bar value is printed after every step.
        for (int frame = 1; frame <= 30 && SceneManager.GetActiveScene().name == "Title"; frame++)
        {
            Host.Step(0.05f);
            Console.WriteLine($"  frame {frame}: loading bar={loadingBar.value:F2}");
        }
        Console.WriteLine($"Scene now: {SceneManager.GetActiveScene().name}");

        // Runs before exit, so every character-screen line is printed ahead of the quitting flag.
        CharacterScreen();

        exitButton.onClick.Invoke();
        Console.WriteLine($"Exit clicked: quitting={Application.isQuitting}");
    }

    /// <summary>The character screen: two characters, a body slider, hair and outfit buttons, a colour picker.</summary>
    static void CharacterScreen()
    {
        Console.WriteLine();
        Console.WriteLine("Character screen");
        var screen = Go("CharacterScreen");
        // Kept inactive for the same reason as Root: the controllers below must not be enabled
        // until every field is set.
        screen.SetActive(false);
        // Serves both as the list of character indices and as the option indices for hair and
        // outfits, since both have two of each.
        int[] both = { 0, 1 };
        var characters = both.Select(c => Go("Character" + c, screen)).ToArray();
        // Each character gets a Body child whose mesh has a single blend shape, Bust, with one
        // frame at weight 100. That makes Bust blend shape index 0, which is what Print reads
        // back.
        var bodies = characters.Select(c =>
        {
            var body = Go("Body", c).AddComponent<SkinnedMeshRenderer>();
            body.sharedMesh = new Mesh();
            body.sharedMesh.AddBlendShapeFrame("Bust", 100f, null, null, null);
            return body;
        }).ToArray();
        // One material instance, named Hair, is shared by every hair renderer. A colour change
        // made through it therefore reaches all four hair objects.
        var hairMaterial = new Material((Shader)null) { name = "Hair" };
        // Indexed as hairs[character][option], with option 0 short and option 1 long.
        var hairs = characters.Select(c => new[] { Go("ShortHair", c), Go("LongHair", c) }).ToArray();
        foreach (var hair in hairs.SelectMany(h => h)) hair.AddComponent<SkinnedMeshRenderer>().sharedMaterials = new[] { hairMaterial };
        var outfits = characters.Select(c => new[] { Go("Uniform", c), Go("Swimsuit", c) }).ToArray();
        // Only the swimsuit (option 1) is hidden, so each character starts in the uniform.
        foreach (var outfit in outfits) outfit[1].SetActive(false);

        var characterButtons = both.Select(c => Go("CharacterButton" + c, screen).AddComponent<Button>()).ToArray();
        var bodySlider = Go("BustSlider", screen).AddComponent<Slider>();
        var hairButtons = new[] { Go("ShortHairButton", screen).AddComponent<Button>(), Go("LongHairButton", screen).AddComponent<Button>() };
        var outfitButtons = new[] { Go("UniformButton", screen).AddComponent<Button>(), Go("SwimsuitButton", screen).AddComponent<Button>() };
        var hairPicker = Go("HairColorPicker", screen).AddComponent<ColorPicker>();

        // The outer array is indexed by hair option, and each option's inner array by character.
        // For example, option 1 for character 0 is hairs[0][1], Character0's LongHair.
        var hairSwitcher = Go("HairSwitcher", screen).AddComponent<HairSwitcher>().Set("hairOptions", both.Select(h => new HairOption
        {
            button = hairButtons[h],
            characterHairObjects = both.Select(c => new CharacterHairObjectSet { hairObjects = new[] { hairs[c][h] } }).ToArray(),
        }).ToArray());
        // Takes the picker and the hair switcher, not the hair objects themselves.
        var hairColor = Go("HairColor", screen).AddComponent<HairColorChanger>().Set("colorPicker", hairPicker).Set("hairSwitcher", hairSwitcher);
        // A single slider drives the Bust blend shape of both characters' Body renderers, one
        // renderer set per character index.
        var body = Go("Body", screen).AddComponent<BodyBlendShapeController>().Set("sliderPairs", new[]
        {
            new BlendShapeSliderPair { slider = bodySlider, blendShapeName = "Bust", characterRenderers = both.Select(c => new CharacterRendererSet { renderers = new[] { bodies[c] } }).ToArray() },
        });
        // Laid out like the hair options: outfit option o holds, for each character c, the list
        // containing outfits[c][o].
        var clothing = Go("Clothing", screen).AddComponent<ClothingSwitcher>().Set("clothingPairs", both.Select(o => new ClothingButtonPair
        {
            selectButton = outfitButtons[o],
            characterClothingObjects = both.Select(c => new CharacterClothingObjectSet { clothingObjects = new List<GameObject> { outfits[c][o] } }).ToArray(),
        }).ToList());
        // Each character option holds a button and the character's root object. The switcher also
        // gets references to the hair, colour, body and clothing controllers.
        var switcher = Go("Switcher", screen).AddComponent<BaseCharacterSwitcher>()
            .Set("characterOptions", both.Select(c => new BaseCharacterOption { button = characterButtons[c], characterObjects = new[] { characters[c] }, optionName = "Character" + c }).ToArray())
            .Set("hairSwitcher", hairSwitcher).Set("hairColorChanger", hairColor).Set("bodyBlendShapeController", body).Set("clothingSwitcher", clothing);


        // Presets: save button, name panel, the slot list and the load panel.
        Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "scene-example-" + Guid.NewGuid().ToString("N"));
        var assets = Go("Assets");
        // The inactive holder keeps the slot template itself hidden and its components disabled.
        assets.SetActive(false);
        // Template for the entries in the slot list: a Button, an Image and a child named Name
        // with a TextMeshProUGUI.
        var slotPrefab = Go("Slot", assets);
        slotPrefab.AddComponent<Button>();
        slotPrefab.AddComponent<Image>();
        Go("Name", slotPrefab).AddComponent<TMPro.TextMeshProUGUI>();
        var saveButton = Go("SaveButton", screen).AddComponent<Button>();
        var nameField = Go("NameField", screen).AddComponent<TMPro.TMP_InputField>();
        var confirmSave = Go("ConfirmSaveButton", screen).AddComponent<Button>();
        var slotList = Go("SlotList", screen);
        var loadButton = Go("LoadButton", screen).AddComponent<Button>();
        // Wires the preset manager to every controller whose state it saves and loads, plus the
        // save flow (button, name panel, field, confirm), the capture camera, the list content and
        // the load panel.
        Go("Presets", screen).AddComponent<CharacterPresetManager>()
            .Set("baseCharacterSwitcher", switcher).Set("bodyBlendShapeController", body).Set("hairSwitcher", hairSwitcher)
            .Set("hairColorChanger", hairColor).Set("clothingSwitcher", clothing).Set("saveButtons", new[] { saveButton })
            .Set("nameInputPanel", Go("NamePanel", screen)).Set("nameInputField", nameField).Set("confirmSaveButton", confirmSave)
            .Set("captureCamera", Go("CaptureCamera", screen).AddComponent<Camera>()).Set("scrollViewContent", slotList.transform)
            .Set("slotPrefab", slotPrefab).Set("loadConfirmPanel", Go("LoadPanel", screen)).Set("loadButton", loadButton);

        // Postures: an Animator per character, a posture button, and where each posture puts the character.
        var animators = characters.Select(c =>
        {
            // Each controller declares an int parameter, PostureIndex, and two states, Stand/Idle
            // and Sit/Idle.
            var animator = c.AddComponent<Animator>();
            animator.runtimeAnimatorController = new AnimatorController().AddParameter("PostureIndex", AnimatorControllerParameterType.Int).AddState("Stand/Idle").AddState("Sit/Idle");
            return animator;
        }).ToArray();
        var sitButton = Go("SitButton", screen).AddComponent<Button>();
        var posture = Go("Posture", screen).AddComponent<PostureActionControllerMultiCharacter>();
        // Produces four settings, one per (character, posture) pair. Each target sits at (2 ×
        // character, 0, 0.5 × posture); for example, character 0 in posture 1 goes to (0, 0, 0.5).
        var positions = Go("PosturePositions", screen).AddComponent<PosturePositionControllerMultiCharacter>().Set("baseCharacterSwitcher", switcher)
            .Set("positionSettings", both.SelectMany(c => both.Select(p =>
            {
                var target = Go($"Posture{p}Target{c}", screen).transform;
                target.position = new Vector3(c * 2, 0, p * 0.5f);
                return new CharacterPosturePositionSetting { characterIndex = c, postureIndex = p, characterObjectPositions = new[] { new CharacterObjectPositionPair { characterTransform = characters[c].transform, targetPosition = target } } };
            })).ToArray());
        // Only posture 1 has a button. The idle-state pairs name the state for posture 0 and for
        // posture 1.
        posture.Set("baseCharacterSwitcher", switcher).Set("posturePositionController", positions)
            .Set("characterAnimators", both.Select(c => new CharacterAnimatorPair { characterIndex = c, animator = animators[c] }).ToArray())
            .Set("postureButtonPairs", new[] { new PostureButtonPair { button = sitButton, postureIndex = 1 } })
            .Set("postureIdleStates", new[] { new PostureIdleStatePair { postureIndex = 0, idleStateName = "Stand/Idle" }, new PostureIdleStatePair { postureIndex = 1, idleStateName = "Sit/Idle" } });

        // Activation enables every controller wired above at once. The host then steps before the
        // first print, so their start-up has already run.
        screen.SetActive(true);
        Host.Step(2, 1f / 60f);
        // Lists the direct children of each active character except Body, such as
        // Character0/LongHair. GetComponentsInChildren leaves out inactive objects by default, so
        // hidden hair and outfits do not appear.
        string Active() => string.Join(", ", characters.Where(c => c.activeSelf)
            .SelectMany(c => c.GetComponentsInChildren<Transform>().Where(t => t.parent == c.transform && t.name != "Body").Select(t => c.name + "/" + t.name)));
        // Reads blend shape 0 (Bust) of both bodies, printed with no decimals, along with the
        // visible items and the picker's current colour.
        void Print(string action) => Console.WriteLine($"{action}: bust weights=[{bodies[0].GetBlendShapeWeight(0):F0}, {bodies[1].GetBlendShapeWeight(0):F0}], shown=[{Active()}], hair colour={hairPicker.CurrentColor}");

        Print("Start");
        // The slider value is set directly rather than by dragging.
        bodySlider.value = 0.6f;
        Print("Bust slider to 0.6");
        hairButtons[1].onClick.Invoke();
        // Goes through the picker's CurrentColor setter, which fires onValueChanged only when the
        // colour differs from the current one.
        hairPicker.CurrentColor = new Color(0.8f, 0.3f, 0.1f);
        Print("Long hair, auburn colour");
        outfitButtons[1].onClick.Invoke();
        Print("Swimsuit");
        // Switching to character 1 and back shows whether each character's changes survive a
        // switch.
        characterButtons[1].onClick.Invoke();
        Print("Character 1");
        characterButtons[0].onClick.Invoke();
        Print("Back to character 0");

        // The save flow: open the name panel, type a name, then confirm.
        saveButton.onClick.Invoke();
        nameField.text = "Mio";
        confirmSave.onClick.Invoke();
        // File names are sorted so the printed order does not depend on the file system.
        Console.WriteLine($"Saved as 'Mio': files=[{string.Join(", ", System.IO.Directory.GetFiles(Application.persistentDataPath).Select(System.IO.Path.GetFileName).OrderBy(f => f))}]");
        // Changes made after saving, so the load visibly restores the saved state.
        characterButtons[1].onClick.Invoke();
        bodySlider.value = 0.1f;
        Print("Changed to character 1, bust 0.1");
        // Selects the first entry in the slot list, then the load button confirms the load.
        slotList.transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
        loadButton.onClick.Invoke();
        Print("Loaded 'Mio'");
        // Recursive delete of the temporary folder, files included.
        System.IO.Directory.Delete(Application.persistentDataPath, true);

        // Reads character 0's animator state and parameter before and after the sit click.
        Console.WriteLine($"Before sitting: state={animators[0].CurrentStateName}, PostureIndex={animators[0].GetInteger("PostureIndex")}, character 0 at {characters[0].transform.position}");
        sitButton.onClick.Invoke();
        Console.WriteLine($"Sit clicked: state={animators[0].CurrentStateName}, PostureIndex={animators[0].GetInteger("PostureIndex")}, character 0 at {characters[0].transform.position}");
    }
}
