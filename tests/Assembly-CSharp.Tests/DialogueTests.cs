/*
 * Runs DialogueManager against a hand-built panel with speaker and body texts, a next button, a
 * start button and a two-line DialogueData. The first line uses each action kind by key
 * (visibility, animator trigger, audio and image), plus one key that has no registered object; the
 * second line hides the object again. The tests check that the next button advances lines, that
 * the panel and texts are cleared when the last line ends, and that the start and end events fire
 * once each. They also check that an empty dialogue is refused without stopping the running one,
 * and that startDialogueOnAwake begins the dialogue at Play.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    public class DialogueTests : SceneTest
    {
        private readonly TextMeshProUGUI speaker, text;
        private readonly Button next, start;
        private readonly GameObject panel, heroine;
        private readonly Animator animator;
        private readonly AudioSource voice;
        private readonly Image portrait;
        /// <summary>
        /// Kept as fields so the asserts can check that this exact clip and sprite reached the
        /// AudioSource and the Image.
        /// </summary>
        private readonly AudioClip hello = new AudioClip();
        private readonly Sprite smile = new Sprite();
        private readonly DialogueData data = ScriptableObject.CreateInstance<DialogueData>();
        private DialogueManager manager;

        public DialogueTests()
        {
            speaker = Add<TextMeshProUGUI>("Speaker");
            text = Add<TextMeshProUGUI>("Text");
            next = Button();
            start = Button();
            panel = Go("Panel");
            heroine = Go("Heroine");
            // Starts hidden so that the first line's visibility action can be observed.
            heroine.SetActive(false);
            animator = Add<Animator>();
            voice = Add<AudioSource>();
            portrait = Add<Image>();
            data.dialogueLines = new[]
            {
                new DialogueLine
                {
                    // The "missing" key has no entry in the manager's dialogueObjects, so it only
                    // produces a logged line naming that key.
                    speakerName = "A", dialogueText = "first",
                    visibilityActions = new[] { new ObjectVisibilityAction { objectKey = "heroine", setVisible = true }, new ObjectVisibilityAction { objectKey = "missing" } },
                    animationActions = new[] { new AnimationAction { animatorKey = "body", triggerName = "Wave" } },
                    audioActions = new[] { new AudioAction { audioSourceKey = "voice", audioClip = hello, volume = 0.5f } },
                    imageActions = new[] { new ImageAction { imageKey = "face", sprite = smile } },
                },
                new DialogueLine { speakerName = "B", dialogueText = "second", visibilityActions = new[] { new ObjectVisibilityAction { objectKey = "heroine", setVisible = false } } },
            };
        }

        /// <summary>
        /// Built outside the constructor because startDialogueOnAwake has to be chosen per test
        /// before Play. The key entries map the action keys used in data to the scene objects.
        /// </summary>
        private void Build(bool startOnAwake)
        {
            manager = Add<DialogueManager>().Set("speakerText", speaker).Set("dialogueText", text).Set("nextButton", next)
                .Set("dialoguePanel", panel).Set("startDialogueOnAwake", startOnAwake).Set("startDialogueData", data)
                .Set("dialogueStartButtons", new[] { new DialogueStartButtonPair { button = start, dialogueData = data } })
                .Set("dialogueObjects", new[] { new DialogueObjectEntry { key = "heroine", targetObject = heroine } })
                .Set("dialogueAnimators", new[] { new DialogueAnimatorEntry { key = "body", targetAnimator = animator } })
                .Set("dialogueAudioSources", new[] { new DialogueAudioSourceEntry { key = "voice", targetAudioSource = voice } })
                .Set("dialogueImages", new[] { new DialogueImageEntry { key = "face", targetImage = portrait } });
        }

        [Fact]
        public void StartButtonRunsLinesWithTheirActionsThenEnds()
        {
            Build(false);
            int started = 0, ended = 0;
            manager.OnDialogueStarted += d => started++;
            manager.OnDialogueEnded += () => ended++;
            // With startDialogueOnAwake false, nothing is shown at Play; the dialogue waits for
            // the start button paired with data.
            Play();
            Assert.False(panel.activeSelf);

            start.onClick.Invoke();
            Assert.True(panel.activeSelf);
            Assert.Equal(("A", "first"), (speaker.text, text.text));
            Assert.True(heroine.activeSelf);
            Assert.True(animator.GetBool("Wave"));
            Assert.Same(hello, voice.clip);
            Assert.Equal(0.5f, voice.volume);
            Assert.True(voice.isPlaying);
            Assert.Same(smile, portrait.sprite);
            Assert.Contains(Debug.Lines, l => l.Contains("missing"));

            next.onClick.Invoke();
            Assert.Equal(("B", "second"), (speaker.text, text.text));
            Assert.False(heroine.activeSelf);

            // Next on the last line ends the dialogue: the panel hides, both texts become empty,
            // and each event has fired exactly once.
            next.onClick.Invoke();
            Assert.False(panel.activeSelf);
            Assert.Equal(("", ""), (speaker.text, text.text));
            Assert.Equal((1, 1), (started, ended));
        }

        [Fact]
        public void EmptyDialogueIsRefusedAndTheRunningOneGoesOn()
        {
            Build(false);
            Play();
            start.onClick.Invoke();
            // A DialogueData with no lines is rejected with a warning, and the current dialogue
            // and its shown line stay as they were.
            manager.StartDialogue(ScriptableObject.CreateInstance<DialogueData>());
            Assert.Same(data, manager.CurrentDialogue);
            Assert.Equal("first", text.text);
            Assert.Contains(Debug.Lines, l => l.StartsWith("Warning: [DialogueManager]"));
        }

        [Fact]
        public void DialogueSetToStartOnAwakeBeginsAtStart()
        {
            Build(true);
            Play();
            Assert.True(manager.IsDialogueActive);
            Assert.True(panel.activeSelf);
            Assert.Equal("first", text.text);
        }
    }
}
