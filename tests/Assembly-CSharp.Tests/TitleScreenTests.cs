/*
 * Tests the title screen components: resolution and full-screen buttons, a paged tutorial, scene
 * transitions with a loading bar, quitting, and the screen fader. Each test adds the component,
 * wires its fields by name and calls Play. It then clicks buttons or steps the host and checks
 * Screen, SceneManager, Application or CanvasGroup state.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    public class TitleScreenTests : SceneTest
    {
        [Fact]
        public void ResolutionButtonSetsWindowedSizeAndFullScreenToggles()
        {
            var button720 = Button();
            var fullButton = Button();
            Add<ResolutionManager>()
                .Set("resolutionSettings", new System.Collections.Generic.List<ResolutionSetting> { new ResolutionSetting { selectButton = button720, width = 1280, height = 720 } })
                .Set("fullScreenButton", fullButton);
            Play();

            button720.onClick.Invoke();
            // The windowed size is checked after a frame, not inside the click.
            Host.Step();
            Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));

            // The first press goes full screen at the display's own resolution. A second press
            // returns to the last windowed 1280×720.
            fullButton.onClick.Invoke();
            Host.Step();
            Assert.True(Screen.fullScreen);
            Assert.Equal(Screen.currentResolution.width, Screen.width);

            fullButton.onClick.Invoke();
            Host.Step();
            Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
        }

        [Fact]
        public void TutorialOpensOnFirstPageSwitchesPagesAndCloses()
        {
            var open = Button();
            var close = Button();
            var canvas = Go("Canvas");
            var pages = new[] { new TutorialPageEntry { button = Button(), imageObject = Go("P0") }, new TutorialPageEntry { button = Button(), imageObject = Go("P1") } };
            Add<TutorialController>().Set("openTutorialButton", open).Set("closeTutorialButton", close)
                .Set("tutorialCanvas", canvas).Set("pages", pages);
            Play();
            Assert.False(canvas.activeSelf);

            // Opening starts at page 0 with the other pages off.
            open.onClick.Invoke();
            Assert.True(canvas.activeSelf);
            Assert.True(pages[0].imageObject.activeSelf);
            Assert.False(pages[1].imageObject.activeSelf);

            pages[1].button.onClick.Invoke();
            Assert.False(pages[0].imageObject.activeSelf);
            Assert.True(pages[1].imageObject.activeSelf);

            // Closing also turns off the page that was showing.
            close.onClick.Invoke();
            Assert.False(canvas.activeSelf);
            Assert.False(pages[1].imageObject.activeSelf);
        }

        [Fact]
        public void TransitionButtonShowsLoadingRaisesProgressAndLoadsScene()
        {
            var go = Button();
            var loading = Go("Loading");
            var bar = Slider();
            var manager = Add<SceneTransitionManager>()
                .Set("transitionPairs", new System.Collections.Generic.List<SceneTransitionPair> { new SceneTransitionPair { transitionButton = go, targetSceneName = "Dressing" } })
                .Set("loadingUI", loading).Set("progressSlider", bar).Set("delayBeforeLoad", 0.1f).Set("delayAfterLoad", 0.2f);
            Play();
            Assert.False(loading.activeSelf);

            // The loading UI and IsTransitioning are both set within the click.
            go.onClick.Invoke();
            Assert.True(loading.activeSelf);
            Assert.True(manager.IsTransitioning);
            float last = 0f;
            bool rose = false;
            // Waits up to 60 frames of 0.05 s (3 s) for the scene, which covers the 0.1 s and 0.2
            // s delays. rose records that the bar passed through a value between its previous one
            // and 1.
            for (int i = 0; i < 60 && SceneManager.GetActiveScene().name != "Dressing"; i++)
            {
                Host.Step(0.05f);
                rose |= bar.value > last && bar.value < 1f;
                last = bar.value;
            }
            Assert.True(rose);
            // The bar ends exactly at 1 once the scene is active.
            Assert.Equal(1f, bar.value);
            Assert.Equal("Dressing", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void SecondTransitionWhileLoadingIsRejected()
        {
            var manager = Add<SceneTransitionManager>();
            Play();
            manager.StartTransition("Dressing");
            // A second request while loading logs a warning and is dropped. The first scene still
            // loads and the flag clears.
            manager.StartTransition("Title2");
            Assert.Contains(Debug.Lines, l => l.StartsWith("Warning: [SceneTransitionManager]"));
            Host.Step(20, 0.1f);
            Assert.Equal("Dressing", SceneManager.GetActiveScene().name);
            Assert.False(manager.IsTransitioning);
        }

        [Fact]
        public void ExitButtonQuits()
        {
            var exit = Button();
            Add<GameExitManager>().Set("exitButtons", new System.Collections.Generic.List<Button> { exit });
            Play();
            exit.onClick.Invoke();
            // Clicking an exit button leaves Application.isQuitting set.
            Assert.True(Application.isQuitting);
        }

        [Fact]
        public void FaderMovesAlphaOverDurationAndBlockingFollows()
        {
            var fader = Add<ScreenFader>();
            Play();
            var group = fader.GetComponent<CanvasGroup>();
            // The fader starts transparent and does not block input.
            Assert.Equal(0f, group.alpha);
            Assert.False(group.blocksRaycasts);

            fader.FadeOut(0.2f);
            // 0.1 s into a 0.2 s fade-out, alpha is about half. After 0.3 s in total it is 1, and
            // the covered screen blocks raycasts while not being interactable.
            Host.Step(0.1f);
            Assert.InRange(group.alpha, 0.4f, 0.6f);
            Host.Step(2, 0.1f);
            Assert.Equal(1f, group.alpha);
            Assert.True(group.blocksRaycasts);
            Assert.False(group.interactable);

            // Fade-in reverses all three values.
            fader.FadeIn(0.2f);
            Host.Step(3, 0.1f);
            Assert.Equal(0f, group.alpha);
            Assert.False(group.blocksRaycasts);
            Assert.True(group.interactable);

            // A zero duration completes at once, with no fade left running.
            fader.FadeOut(0f);
            Assert.Equal(1f, group.alpha);
            Assert.False(fader.IsFading);
        }
    }
}
