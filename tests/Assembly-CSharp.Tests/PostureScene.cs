/*
 * Builds the posture fixture on top of CharacterScene and wires it into one graph. For every
 * character and posture it creates target transforms at fixed positions derived from the indices.
 * It then fills PosturePositionControllerMultiCharacter, PairCharacterController and
 * ClothingBlendShapeController with settings that point at those targets, giving each the shared
 * switcher and, where it takes one, the posture controller. PostureActionControllerMultiCharacter
 * is created empty first and configured last, because it needs the other three while they already
 * hold a reference to it. Tests reach every object through the public fields, indexed by character
 * and posture.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace AssemblyCSharp.Tests
{
    /// <summary>
    /// Postures on top of the character screen: an Animator per character (controller with
    /// PostureIndex, ActionIndex, PlayAction and an idle state per posture), posture targets for the
    /// character, an accessory and the camera, posture clothing blend shapes, posture accessories, a
    /// companion with its own Animator, and the fader that the coordinator dims the screen with.
    /// </summary>
    public class PostureScene
    {
        /// <summary>
        /// Number of postures per character; every [character, posture] array and the posture
        /// button array are sized by it.
        /// </summary>
        public const int Postures = 2;
        public readonly CharacterScene s;
        public readonly Animator[] animators = new Animator[CharacterScene.Characters];
        public readonly Transform[,] characterTargets = new Transform[CharacterScene.Characters, Postures];
        public readonly Transform[,] cameraTargets = new Transform[CharacterScene.Characters, Postures];
        public readonly Transform[] props = new Transform[CharacterScene.Characters];
        public readonly Transform[,] propTargets = new Transform[CharacterScene.Characters, Postures];
        public readonly SkinnedMeshRenderer[] skirts = new SkinnedMeshRenderer[CharacterScene.Characters];
        public readonly GameObject[,] accessories = new GameObject[CharacterScene.Characters, Postures];
        public readonly GameObject[] companions = new GameObject[CharacterScene.Characters];
        public readonly GameObject[] companionAccessories = new GameObject[CharacterScene.Characters];
        public readonly Transform[] companionTargets = new Transform[Postures];
        /// <summary>
        /// Only companion 0 gets an Animator; character 1's pair setting receives null instead.
        /// </summary>
        public readonly Animator companionAnimator;
        public readonly Button[] postureButtons = new Button[Postures];
        public readonly Button actionButton, cameraResetButton;
        public readonly ScreenFader fader;
        public readonly PostureTransitionCoordinator coordinator;
        public readonly PostureActionControllerMultiCharacter posture;
        public readonly PosturePositionControllerMultiCharacter positions;
        public readonly PairCharacterController companion;
        public readonly ClothingBlendShapeController clothingShapes;
        /// <summary>
        /// Parent for every object that Go creates without an explicit parent.
        /// </summary>
        private readonly GameObject root;

        /// <summary>
        /// Falls back to root when no parent is given, so props, targets, buttons and controllers
        /// sit directly under the test root, while skirts and accessories hang under their
        /// character.
        /// </summary>
        private GameObject Go(string name, GameObject parent = null) => SceneTest.Child(name, parent ?? root);

        /// <summary>
        /// Adds the PostureIndex and ActionIndex ints and the PlayAction trigger, then one state
        /// per given name. The character and companion controllers differ only in their states.
        /// </summary>
        public static AnimatorController Controller(params string[] states)
        {
            var controller = new AnimatorController()
                .AddParameter("PostureIndex", AnimatorControllerParameterType.Int)
                .AddParameter("ActionIndex", AnimatorControllerParameterType.Int)
                .AddParameter("PlayAction", AnimatorControllerParameterType.Trigger);
            foreach (var state in states) controller.AddState(state);
            return controller;
        }

        /// <summary>
        /// Passing withCoordinator false leaves the posture controller without a transition
        /// coordinator, although the coordinator and fader are still created.
        /// </summary>
        public PostureScene(GameObject root, bool withCoordinator = true)
        {
            this.root = root;
            s = new CharacterScene(root);
            var characters = Enumerable.Range(0, CharacterScene.Characters);
            var postureRange = Enumerable.Range(0, Postures);
            foreach (int c in characters)
            {
                animators[c] = s.characterRoots[c].AddComponent<Animator>();
                // Idle0 and Idle1 match the idle state names set per posture at the end of the
                // constructor; Wave is an extra state.
                animators[c].runtimeAnimatorController = Controller("Idle0", "Idle1", "Wave");
                skirts[c] = Go("Skirt", s.characterRoots[c]).AddComponent<SkinnedMeshRenderer>();
                skirts[c].sharedMesh = new Mesh();
                // Blend shape frames are added in the order Sit then Lift; the posture 1 and
                // posture 0 clothing entries set them to 70 and 40.
                skirts[c].sharedMesh.AddBlendShapeFrame("Sit", 100f, null, null, null);
                skirts[c].sharedMesh.AddBlendShapeFrame("Lift", 100f, null, null, null);
                props[c] = Go("Chair" + c).transform;
                companions[c] = Go("Companion" + c);
                companionAccessories[c] = Go("CompanionHat" + c);
                foreach (int p in postureRange)
                {
                    characterTargets[c, p] = Go($"Target{c}{p}").transform;
                    // Positions follow the indices. For example, for character 1 in posture 1 the
                    // target is at (1, 0, 1) turned 90 degrees about y, the camera target is at
                    // (1, 1.5, -1), and the chair target is at (1, 0, 1.5).
                    characterTargets[c, p].position = new Vector3(c, 0, p);
                    characterTargets[c, p].rotation = Quaternion.Euler(0, 90 * p, 0);
                    cameraTargets[c, p] = Go($"CameraTarget{c}{p}").transform;
                    cameraTargets[c, p].position = new Vector3(c, 1.5f, p - 2);
                    propTargets[c, p] = Go($"ChairTarget{c}{p}").transform;
                    propTargets[c, p].position = new Vector3(c, 0, p + 0.5f);
                    // Accessories are children of the character root, one per posture.
                    accessories[c, p] = Go($"Accessory{c}{p}", s.characterRoots[c]);
                }
            }
            foreach (int p in postureRange)
            {
                companionTargets[p] = Go("CompanionTarget" + p).transform;
                // Companion targets depend only on the posture, at (-1, 0, p), so both characters'
                // companions use the same spots.
                companionTargets[p].position = new Vector3(-1, 0, p);
                postureButtons[p] = Go("PostureButton" + p).AddComponent<Button>();
            }
            companionAnimator = companions[0].AddComponent<Animator>();
            companionAnimator.runtimeAnimatorController = Controller("PairIdle0", "PairIdle1", "Hug");
            actionButton = Go("ActionButton").AddComponent<Button>();
            cameraResetButton = Go("CameraResetButton").AddComponent<Button>();
            fader = Go("Fader").AddComponent<ScreenFader>();
            coordinator = Go("Coordinator").AddComponent<PostureTransitionCoordinator>().Set("screenFader", fader);

            posture = Go("Posture").AddComponent<PostureActionControllerMultiCharacter>();
            // Each character and posture combination yields one setting, four in all, that moves
            // the character root, its chair and the main camera to the matching targets; the
            // camera reset button is registered as well.
            positions = Go("Positions").AddComponent<PosturePositionControllerMultiCharacter>()
                .Set("baseCharacterSwitcher", s.switcher).Set("postureActionController", posture).Set("enableWarningLog", false)
                .Set("cameraResetButtons", new[] { cameraResetButton })
                .Set("positionSettings", characters.SelectMany(c => postureRange.Select(p => new CharacterPosturePositionSetting
                {
                    characterIndex = c,
                    postureIndex = p,
                    characterObjectPositions = new[] { new CharacterObjectPositionPair { characterTransform = s.characterRoots[c].transform, targetPosition = characterTargets[c, p] } },
                    accessoryPositions = new[] { new AccessoryPositionPair { accessoryTransform = props[c], targetPosition = propTargets[c, p] } },
                    cameraPositions = new[] { new PostureCameraPositionPair { cameraTransform = s.mainCamera, targetPosition = cameraTargets[c, p] } },
                })).ToArray());
            // Each character gets one pair setting with its companion object and, per posture, an
            // idle state of PairIdle0 or PairIdle1 plus a move to the shared companion target. The
            // companion hat is listed for posture 1 only.
            companion = Go("Companion").AddComponent<PairCharacterController>()
                .Set("baseCharacterSwitcher", s.switcher).Set("postureActionController", posture).Set("enableWarningLog", false)
                .Set("pairCharacterSettings", characters.Select(c => new PairCharacterSetting
                {
                    characterIndex = c,
                    pairObjects = new[] { companions[c] },
                    pairAnimator = c == 0 ? companionAnimator : null,
                    postureSettings = postureRange.Select(p => new PairPosturePositionSetting
                    {
                        postureIndex = p,
                        idleStateName = "PairIdle" + p,
                        characterObjectPositions = new[] { new CharacterObjectPositionPair { characterTransform = companions[c].transform, targetPosition = companionTargets[p] } },
                    }).ToArray(),
                    accessoryVisibilitySettings = new[]
                    {
                        new PairPostureAccessoryVisibilitySetting { postureIndex = 1, accessoryEntries = new[] { new PairAccessoryVisibilityEntry { accessoryObject = companionAccessories[c] } } },
                    },
                }).ToArray());
            // Posture 0 sets the skirt's Lift to 40 and posture 1 sets Sit to 70, each on that
            // character's own skirt.
            clothingShapes = Go("ClothingShapes").AddComponent<ClothingBlendShapeController>().Set("enableWarningLog", false)
                .Set("characterSettings", characters.Select(c => new CharacterClothingBlendShapeSetting
                {
                    characterIndex = c,
                    postureSettings = new[]
                    {
                        new PostureClothingBlendShapeSetting { postureIndex = 0, entries = new[] { new ClothingBlendShapeEntry { renderer = skirts[c], blendShapeName = "Lift", value = 40f } } },
                        new PostureClothingBlendShapeSetting { postureIndex = 1, entries = new[] { new ClothingBlendShapeEntry { renderer = skirts[c], blendShapeName = "Sit", value = 70f } } },
                    },
                }).ToArray());
            // Posture buttons map to posture indices 0 and 1 and the single action button to
            // action index 3. Each posture's idle state is Idle0 or Idle1, matching the states
            // added to the character controllers.
            posture.Set("baseCharacterSwitcher", s.switcher).Set("posturePositionController", positions).Set("pairCharacterController", companion)
                .Set("transitionCoordinator", withCoordinator ? coordinator : null).Set("clothingBlendShapeController", clothingShapes)
                .Set("characterAnimators", characters.Select(c => new CharacterAnimatorPair { characterIndex = c, animator = animators[c] }).ToArray())
                .Set("postureButtonPairs", postureRange.Select(p => new PostureButtonPair { button = postureButtons[p], postureIndex = p }).ToArray())
                .Set("actionButtonPairs", new[] { new ActionButtonPair { buttons = new[] { actionButton }, actionIndex = 3 } })
                .Set("postureIdleStates", postureRange.Select(p => new PostureIdleStatePair { postureIndex = p, idleStateName = "Idle" + p }).ToArray());
        }
    }
}
