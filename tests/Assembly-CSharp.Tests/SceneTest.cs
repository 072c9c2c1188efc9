using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AssemblyCSharp.Tests
{
    /// <summary>
    /// A small scene built in code, as a scene file would build it: objects under an inactive root,
    /// fields set by name, then the root activated and frames run. Saves go to a folder of its own.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        protected const float Frame = 1f / 60f;
        protected readonly GameObject root;

        protected SceneTest()
        {
            Host.Reset();
            Debug.Quiet = true;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "acs-tests-" + Guid.NewGuid().ToString("N"));
            root = new GameObject("Scene");
            root.SetActive(false);
        }

        /// <summary>A new object under the parent, as the scene file places it.</summary>
        internal static GameObject Child(string name, GameObject parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        protected GameObject Go(string name, GameObject parent = null) => Child(name, parent ?? root);

        protected T Add<T>(string name = null, GameObject parent = null) where T : Component =>
            Go(name ?? typeof(T).Name, parent).AddComponent<T>();

        protected Button Button(string name = "Button") => Add<Button>(name);

        protected Slider Slider(float min = 0f, float max = 1f, float value = 0f)
        {
            var slider = Add<Slider>();
            slider.minValue = min;
            slider.maxValue = max;
            slider.value = value;
            return slider;
        }

        /// <summary>Activates the scene and runs frames.</summary>
        protected void Play(int frames = 1, float deltaTime = Frame)
        {
            root.SetActive(true);
            Host.Step(frames, deltaTime);
        }

        public void Dispose()
        {
            if (Directory.Exists(Application.persistentDataPath)) Directory.Delete(Application.persistentDataPath, true);
        }
    }
}
