/*
 * Resets groups of sliders to configured values when their buttons are clicked, and mutes a set of
 * evaluator components around the change. Awake caches the listed MonoBehaviours that implement
 * ISliderEvaluator. Start binds each pair's buttons to a coroutine that suppresses every
 * evaluator, writes each slider's value, calls ResetInternalState on them, waits suppressionFrames
 * frames and then lifts suppression. Evaluators thus resume only after their state has been
 * cleared and the wait has passed. Public methods run the same sequence for one pair by index or
 * for all pairs, and let evaluators be added or removed at runtime.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// スライダーリセットのペア設定
/// ボタンと操作先スライダーのリストの組み合わせ
/// </summary>
[System.Serializable]
public class ButtonSliderResetPair
{
    [Tooltip("リセットを発動するボタン（複数設定可）")]
    public List<Button> triggerButtons = new List<Button>();

    [Tooltip("リセットするスライダーの設定リスト")]
    public List<SliderResetConfig> sliderConfigs = new List<SliderResetConfig>();

    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "リセットペア";
}

/// <summary>
/// スライダーリセットの個別設定
/// </summary>
[System.Serializable]
public class SliderResetConfig
{
    [Tooltip("リセット対象のスライダー")]
    public Slider slider;

    [Tooltip("リセット後の値（0.0〜1.0）")]
    [Range(0f, 1f)]
    public float resetValue = 0.5f;

    [Tooltip("true: resetValueを正規化された値（0=最小, 0.5=中央, 1=最大）として扱う\nfalse: resetValueをスライダーの実際の値として扱う")]
    public bool useNormalizedValue = true;

    [Tooltip("設定の名前（識別用）")]
    public string configName = "スライダーリセット設定";
}

/// <summary>
/// スライダーリセット管理クラス
/// 複数のボタンと複数のスライダーのペアをリセットし、
/// 関連するコンポーネントの誤作動を防ぐ
/// </summary>
public class SliderResetManager : MonoBehaviour
{
    [Header("ボタンとスライダーリセットのペア設定")]
    [SerializeField] private List<ButtonSliderResetPair> buttonSliderResetPairs = new List<ButtonSliderResetPair>();

    [Header("評価を抑制するスクリプト")]
    [Tooltip("ExpressionController、UISliderSoundPlayer、VolumeControllerなど")]
    [SerializeField] private List<MonoBehaviour> evaluatorScripts = new List<MonoBehaviour>();

    [Header("抑制解除までのフレーム数")]
    [Tooltip("リセット後、何フレーム待ってから評価を再開するか")]
    [SerializeField] private int suppressionFrames = 1;

    // キャッシュされた評価インターフェースのリスト
    private List<ISliderEvaluator> evaluators = new List<ISliderEvaluator>();

    // 実行中のリセット処理（次のリセットで止め、抑制解除を最後のリセットに任せる）
    private Coroutine resetCoroutine;

    private void Awake()
    {
        // 評価スクリプトをキャッシュ
        foreach (MonoBehaviour script in evaluatorScripts)
        {
            // The pattern match rejects both null entries and components lacking the interface,
            // but only the non-null ones are logged.
            if (script is ISliderEvaluator evaluator)
            {
                evaluators.Add(evaluator);
            }
            else if (script != null)
            {
                Debug.LogWarning($"[SliderResetManager] {script.GetType().Name} はISliderEvaluatorを実装していません");
            }
        }
    }

    private void Start()
    {
        // 各ペアのボタンにイベントリスナーを登録
        foreach (ButtonSliderResetPair pair in buttonSliderResetPairs)
        {
            if (pair.triggerButtons != null && pair.triggerButtons.Count > 0)
            {
                // Each listener captures this pair, so every button in the list resets the same
                // group of sliders.
                ButtonSliderResetPair capturedPair = pair;
                foreach (Button button in pair.triggerButtons)
                {
                    if (button != null)
                    {
                        button.onClick.AddListener(() => OnResetButtonClicked(capturedPair));
                    }
                }
            }
            else
            {
                // A pair with a null or empty button list gets no listeners but can still be reset
                // through ResetSliders or ResetAllSliders.
                Debug.LogWarning($"[SliderResetManager] ボタンが設定されていません: {pair.pairName}");
            }
        }
    }

    /// <summary>
    /// リセットボタンがクリックされた時の処理
    /// </summary>
    private void OnResetButtonClicked(ButtonSliderResetPair pair)
    {
        // A click during a running reset stops the earlier coroutine, so suppression is lifted only
        // after the latest reset's frames.
        if (resetCoroutine != null) StopCoroutine(resetCoroutine);
        resetCoroutine = StartCoroutine(ResetWithSuppression(pair));
    }

    /// <summary>
    /// 抑制付きリセット処理（コルーチン）
    /// </summary>
    private System.Collections.IEnumerator ResetWithSuppression(ButtonSliderResetPair pair)
    {
        // 1. 評価スクリプトを抑制
        SetAllEvaluationSuppressed(true);

        // 2. スライダーをリセット
        foreach (SliderResetConfig config in pair.sliderConfigs)
        {
            if (config.slider != null)
            {
                // Assigning value raises the slider's onValueChanged when the value changes, and
                // this happens after suppression has been switched on.
                config.slider.value = GetActualResetValue(config);
            }
        }

        // 3. 内部状態をリセット
        ResetAllInternalStates();

        // 4. 指定フレーム待機
        for (int i = 0; i < suppressionFrames; i++)
        {
            // Each yield return null resumes on the next frame; with the default of 1, suppression
            // is lifted one frame after the reset.
            yield return null;
        }

        // 5. 評価スクリプトの抑制を解除
        SetAllEvaluationSuppressed(false);
    }

    /// <summary>
    /// すべての評価スクリプトの抑制状態を設定
    /// </summary>
    private void SetAllEvaluationSuppressed(bool suppress)
    {
        foreach (ISliderEvaluator evaluator in evaluators)
        {
            evaluator.SetEvaluationSuppressed(suppress);
        }
    }

    /// <summary>
    /// すべての評価スクリプトの内部状態をリセット
    /// </summary>
    private void ResetAllInternalStates()
    {
        foreach (ISliderEvaluator evaluator in evaluators)
        {
            evaluator.ResetInternalState();
        }
    }

    /// <summary>
    /// 評価スクリプトを登録
    /// </summary>
    public void AddEvaluator(ISliderEvaluator evaluator)
    {
        // Null and already-registered evaluators are ignored, so each call adds at most one entry.
        if (evaluator != null && !evaluators.Contains(evaluator))
        {
            evaluators.Add(evaluator);
        }
    }

    /// <summary>
    /// 評価スクリプトを登録解除
    /// </summary>
    public void RemoveEvaluator(ISliderEvaluator evaluator)
    {
        // Removing an evaluator that is not registered leaves the list unchanged.
        evaluators.Remove(evaluator);
    }

    /// <summary>
    /// 手動でリセットを実行
    /// </summary>
    public void ResetSliders(int pairIndex)
    {
        // Out-of-range indices return silently, with no log.
        if (pairIndex < 0 || pairIndex >= buttonSliderResetPairs.Count)
        {
            return;
        }

        StartCoroutine(ResetWithSuppression(buttonSliderResetPairs[pairIndex]));
    }

    /// <summary>
    /// すべてのペアをリセット
    /// </summary>
    public void ResetAllSliders()
    {
        StartCoroutine(ResetAllWithSuppression());
    }

    /// <summary>
    /// すべてのペアを抑制付きリセット
    /// </summary>
    private System.Collections.IEnumerator ResetAllWithSuppression()
    {
        // 1. 評価スクリプトを抑制
        SetAllEvaluationSuppressed(true);

        // 2. すべてのスライダーをリセット
        foreach (ButtonSliderResetPair pair in buttonSliderResetPairs)
        {
            // A slider listed in several pairs is written once per pair, and the last pair's value
            // stays.
            foreach (SliderResetConfig config in pair.sliderConfigs)
            {
                if (config.slider != null)
                {
                    config.slider.value = GetActualResetValue(config);
                }
            }
        }

        // 3. 内部状態をリセット
        ResetAllInternalStates();

        // 4. 指定フレーム待機
        for (int i = 0; i < suppressionFrames; i++)
        {
            yield return null;
        }

        // 5. 評価スクリプトの抑制を解除
        SetAllEvaluationSuppressed(false);
    }

    private void OnDestroy()
    {
        // イベントリスナーを解除
        foreach (ButtonSliderResetPair pair in buttonSliderResetPairs)
        {
            if (pair.triggerButtons != null)
            {
                foreach (Button button in pair.triggerButtons)
                {
                    if (button != null)
                    {
                        // RemoveAllListeners clears every onClick listener on these buttons,
                        // including any added outside this component.
                        button.onClick.RemoveAllListeners();
                    }
                }
            }
        }
    }

    /// <summary>
    /// スライダーの実際のリセット値を取得
    /// useNormalizedValueに応じて値を変換
    /// </summary>
    private float GetActualResetValue(SliderResetConfig config)
    {
        if (config.useNormalizedValue)
        {
            // Lerp clamps the fraction to 0–1; for example, min -1, max 1 and resetValue 0.25 give
            // -1 + 2 × 0.25 = -0.5.
            return Mathf.Lerp(config.slider.minValue, config.slider.maxValue, config.resetValue);
        }
        else
        {
            // The raw value is clamped into the slider's min–max range by the Slider when it is
            // assigned.
            return config.resetValue;
        }
    }
}
