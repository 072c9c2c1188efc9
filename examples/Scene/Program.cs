// The start: does Unity's part for the scripts. It builds the scene in code (objects under an
// inactive root, serialized fields set by name), activates it, runs frames, acts as the player
// and prints what changed.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    static readonly GameObject Root = new GameObject("Scene");

    static GameObject Go(string name, GameObject parent = null)
    {
        var go = new GameObject(name);
        go.transform.SetParent((parent ?? Root).transform, false);
        return go;
    }

    static T Add<T>(string name) where T : Component => Go(name).AddComponent<T>();

    static void Main()
    {
        Debug.Quiet = true;
        Root.SetActive(false);

        // Title screen: tutorial pages, resolution buttons, the scene-transition button with its loading bar, exit.
        var tutorialCanvas = Go("TutorialCanvas");
        var pages = new[]
        {
            new TutorialPageEntry { button = Add<Button>("Page1Button"), imageObject = Go("Page1"), pageName = "操作" },
            new TutorialPageEntry { button = Add<Button>("Page2Button"), imageObject = Go("Page2"), pageName = "着せ替え" },
        };
        var openTutorial = Add<Button>("TutorialButton");
        var closeTutorial = Add<Button>("CloseButton");
        Add<TutorialController>("Tutorial").Set("openTutorialButton", openTutorial).Set("closeTutorialButton", closeTutorial)
            .Set("tutorialCanvas", tutorialCanvas).Set("pages", pages);

        var button720 = Add<Button>("720Button");
        var fullScreen = Add<Button>("FullScreenButton");
        Add<ResolutionManager>("Resolution")
            .Set("resolutionSettings", new List<ResolutionSetting> { new ResolutionSetting { selectButton = button720, width = 1280, height = 720, settingName = "720p" } })
            .Set("fullScreenButton", fullScreen);

        var startButton = Add<Button>("StartButton");
        var loadingUI = Go("LoadingUI");
        var loadingBar = Add<Slider>("LoadingBar");
        Add<SceneTransitionManager>("SceneTransition")
            .Set("transitionPairs", new List<SceneTransitionPair> { new SceneTransitionPair { transitionButton = startButton, targetSceneName = "Dressing" } })
            .Set("loadingUI", loadingUI).Set("progressSlider", loadingBar);

        var exitButton = Add<Button>("ExitButton");
        Add<GameExitManager>("Exit").Set("exitButtons", new List<Button> { exitButton });

        Root.SetActive(true);
        Host.Step();
        Console.WriteLine($"Title: scene={SceneManager.GetActiveScene().name}, screen={Screen.width}x{Screen.height}, tutorial shown={tutorialCanvas.activeSelf}");

        openTutorial.onClick.Invoke();
        Console.WriteLine($"Tutorial opened: shown={tutorialCanvas.activeSelf}, page1={pages[0].imageObject.activeSelf}, page2={pages[1].imageObject.activeSelf}");
        pages[1].button.onClick.Invoke();
        Console.WriteLine($"Page 2 clicked: page1={pages[0].imageObject.activeSelf}, page2={pages[1].imageObject.activeSelf}");
        closeTutorial.onClick.Invoke();
        Console.WriteLine($"Tutorial closed: shown={tutorialCanvas.activeSelf}");

        button720.onClick.Invoke();
        Host.Step();
        Console.WriteLine($"720p clicked: screen={Screen.width}x{Screen.height}, full screen={Screen.fullScreen}");
        fullScreen.onClick.Invoke();
        Host.Step();
        Console.WriteLine($"Full screen clicked: screen={Screen.width}x{Screen.height}, full screen={Screen.fullScreen}");
        fullScreen.onClick.Invoke();
        Host.Step();
        Console.WriteLine($"Full screen clicked again: screen={Screen.width}x{Screen.height}, full screen={Screen.fullScreen}");

        startButton.onClick.Invoke();
        Console.WriteLine($"Start clicked: loading shown={loadingUI.activeSelf}");
        for (int frame = 1; frame <= 30 && SceneManager.GetActiveScene().name == "Title"; frame++)
        {
            Host.Step(0.05f);
            Console.WriteLine($"  frame {frame}: loading bar={loadingBar.value:F2}");
        }
        Console.WriteLine($"Scene now: {SceneManager.GetActiveScene().name}");

        exitButton.onClick.Invoke();
        Console.WriteLine($"Exit clicked: quitting={Application.isQuitting}");
    }
}
