/*
 * Loads a scene asynchronously behind a loading screen when a configured button is pressed or one
 * of the Start methods is called. StartTransition guards against overlap with isTransitioning. The
 * coroutine then shows the loading UI, waits, and starts the load with activation held back. It
 * maps progress onto the slider and allows activation once loading reaches 0.9. The flag is
 * cleared when the operation reports done, or when no load operation is returned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

[System.Serializable]
public class SceneTransitionPair
{
    [Tooltip("シーン遷移を発動するボタン")]
    public Button transitionButton;
    [Tooltip("遷移先のシーン名")]
    public string targetSceneName;
    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "シーン遷移設定";
}

public class SceneTransitionManager : MonoBehaviour
{
    [Header("シーン遷移設定")]
    [SerializeField] private List<SceneTransitionPair> transitionPairs = new List<SceneTransitionPair>();
    
    [Header("ロード画面UI設定")]
    [Tooltip("ロード中に表示するUIオブジェクト")]
    [SerializeField] private GameObject loadingUI;
    
    [Tooltip("ロード進捗を表示するスライダー")]
    [SerializeField] private Slider progressSlider;
    
    [Header("遷移タイミング設定")]
    [Tooltip("ロードUI表示後、シーン読み込みを開始するまでの待機時間（秒）")]
    [SerializeField] private float delayBeforeLoad = 0.1f;

    [Tooltip("ロード完了後、シーン遷移するまでの待機時間（秒）")]
    [SerializeField] private float delayAfterLoad = 0f;

    /// <summary>
    /// Set for the whole coroutine; while it is true, further StartTransition calls are logged and
    /// ignored.
    /// </summary>
    private bool isTransitioning = false;

    /// <summary>
    /// シーン遷移中かどうか
    /// </summary>
    public bool IsTransitioning => isTransitioning;

    private void Start()
    {
        // ロードUIを初期状態で非表示にする
        if (loadingUI != null)
        {
            loadingUI.SetActive(false);
        }

        // スライダーを初期化
        if (progressSlider != null)
        {
            progressSlider.value = 0f;
        }

        // 各ボタンにコールバックを登録
        if (transitionPairs != null)
        {
            foreach (var pair in transitionPairs)
            {
                // A pair without a button or a scene name gets no listener, only a warning.
                if (pair.transitionButton != null && !string.IsNullOrEmpty(pair.targetSceneName))
                {
                    // クロージャ問題を避けるため、ローカル変数にシーン名をコピー
                    string sceneName = pair.targetSceneName;
                    pair.transitionButton.onClick.AddListener(() => StartTransition(sceneName));
                }
                else
                {
                    Debug.LogWarning($"[SceneTransitionManager] ボタンまたはシーン名が設定されていません: {pair.pairName}");
                }
            }
        }
    }

    /// <summary>
    /// シーン遷移を開始
    /// </summary>
    /// <param name="sceneName">遷移先のシーン名</param>
    public void StartTransition(string sceneName)
    {
        if (isTransitioning)
        {
            Debug.LogWarning("[SceneTransitionManager] 既にシーン遷移中です");
            return;
        }

        if (string.IsNullOrEmpty(sceneName))
        {
            Debug.LogError("[SceneTransitionManager] シーン名が指定されていません");
            return;
        }

        StartCoroutine(TransitionCoroutine(sceneName));
    }

    /// <summary>
    /// シーン遷移処理のコルーチン
    /// </summary>
    private IEnumerator TransitionCoroutine(string sceneName)
    {
        isTransitioning = true;

        // ロードUIを表示
        if (loadingUI != null)
        {
            loadingUI.SetActive(true);
        }

        // スライダーを初期化
        if (progressSlider != null)
        {
            progressSlider.value = 0f;
        }

        // 描画を確実に反映させるために待機
        yield return new WaitForSeconds(delayBeforeLoad);

        // 非同期シーン読み込みを開始
        AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(sceneName);
        
        // When no operation is returned, the flag is cleared and the loading UI hidden, so a later
        // transition can still start.
        if (asyncOperation == null)
        {
            Debug.LogError($"[SceneTransitionManager] シーン '{sceneName}' のロードに失敗しました");
            isTransitioning = false;
            if (loadingUI != null)
            {
                loadingUI.SetActive(false);
            }
            yield break;
        }

        // シーン読み込みが完了してもすぐに遷移しない（進捗0.9で止める）
        asyncOperation.allowSceneActivation = false;

        // 読み込み進捗を監視
        while (!asyncOperation.isDone)
        {
            // 進捗を0～1の範囲に正規化
            // asyncOperation.progressは0～0.9の範囲（0.9で止まる）
            float progress = Mathf.Clamp01(asyncOperation.progress / 0.9f);
            
            // スライダーを更新
            if (progressSlider != null)
            {
                // The value shown is raw progress divided by 0.9, so raw 0.45 shows 0.5; Clamp01
                // caps anything from 0.9 up at 1.
                progressSlider.value = progress;
            }

            // 読み込みが90%完了したら（progress >= 0.9f）
            if (asyncOperation.progress >= 0.9f)
            {
                // スライダーを100%にする
                if (progressSlider != null)
                {
                    progressSlider.value = 1f;
                }

                // 遷移待機時間設定に従って待機
                if (delayAfterLoad > 0f)
                {
                    // Activation is allowed only after this delay. isDone becomes true only once
                    // the new scene activates, so the loop keeps yielding a frame at a time until
                    // then.
                    yield return new WaitForSeconds(delayAfterLoad);
                }

                // シーンを有効化して遷移
                asyncOperation.allowSceneActivation = true;
            }

            yield return null;
        }

        isTransitioning = false;
    }

    /// <summary>
    /// ペア名を指定してシーン遷移を開始
    /// </summary>
    public bool StartTransitionByPairName(string pairName)
    {
        if (transitionPairs == null || string.IsNullOrEmpty(pairName))
            return false;

        foreach (var pair in transitionPairs)
        {
            if (pair.pairName == pairName)
            {
                // Returns true as soon as a pair name matches, even if StartTransition then
                // refuses because a transition is running or the scene name is empty.
                StartTransition(pair.targetSceneName);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// インデックスを指定してシーン遷移を開始
    /// </summary>
    public void StartTransitionByIndex(int pairIndex)
    {
        if (transitionPairs == null || pairIndex < 0 || pairIndex >= transitionPairs.Count)
            return;

        // An empty scene name on the chosen pair is passed through, and StartTransition rejects it
        // with an error.
        StartTransition(transitionPairs[pairIndex].targetSceneName);
    }

    /// <summary>
    /// 現在の読み込み進捗を取得（0～1の範囲）
    /// </summary>
    public float GetCurrentProgress()
    {
        if (progressSlider != null)
        {
            // Reports the slider value, so without a slider this is always 0, and with one it
            // stays at 1 after a load until the next transition resets it.
            return progressSlider.value;
        }
        return 0f;
    }

    private void OnDestroy()
    {
        // ボタンのリスナーをクリーンアップ（メモリリーク防止）
        if (transitionPairs != null)
        {
            foreach (var pair in transitionPairs)
            {
                if (pair.transitionButton != null)
                {
                    pair.transitionButton.onClick.RemoveAllListeners();
                }
            }
        }
    }
}
