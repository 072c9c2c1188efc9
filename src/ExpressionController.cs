/*
 * Turns slider movement into Animator triggers, firing one trigger when a slider's value rises to
 * or past its threshold and another when it falls below. Each pair keeps an isAboveThreshold flag,
 * so a trigger fires only when the value crosses the threshold, not on every change. Start adds
 * one listener per slider and records the initial side of the threshold, and OnDestroy removes
 * those same listeners. Callers can pause evaluation, reset the flags, change thresholds or swap
 * the Animator at run time.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// スライダーとトリガーのペアを管理するクラス
/// </summary>
[System.Serializable]
public class SliderTriggerPair
{
    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "表情設定";
    
    [Tooltip("対象のスライダー")]
    public Slider slider;
    
    [Tooltip("トリガーを発火させるしきい値（0.0〜1.0）")]
    [Range(0f, 1f)]
    public float threshold = 0.8f;
    
    [Tooltip("しきい値以上のときに発火させるトリガー名")]
    public string triggerNameAbove;
    
    [Tooltip("しきい値未満のときに発火させるトリガー名")]
    public string triggerNameBelow;
    
    // 実行時状態（Inspectorには表示されない）
    [HideInInspector]
    public bool isAboveThreshold = false;
}

/// <summary>
/// スライダーの値に応じてAnimatorのトリガーを発火させるコントローラー
/// スライダー→トリガー→アニメーションの流れで制御を行う
/// 同一パネルからのコントローラ制御の切り替えに対応
/// </summary>
public class ExpressionController : MonoBehaviour, ISliderEvaluator
{
    [Header("Animator設定")]
    [SerializeField] private Animator targetAnimator;
    
    [Header("スライダーとトリガーのペア設定")]
    [SerializeField] private SliderTriggerPair[] sliderTriggerPairs;
    
    /// <summary>
    /// While true, slider changes are ignored entirely and the flags are not updated, so the first
    /// change after resuming is compared against the state from before the pause.
    /// </summary>
    private bool isEvaluationSuppressed = false;
    
    // Startで登録したリスナー（OnDestroyで自分の分だけ解除するため、ペアと同じ添字で保持）
    private UnityEngine.Events.UnityAction<float>[] sliderActions;
    
    private void Start()
    {
        if (targetAnimator == null)
        {
            Debug.LogWarning("[ExpressionController] Animatorが設定されていません");
        }
        
        if (sliderTriggerPairs != null)
        {
            // Slots for pairs without a slider stay null, and OnDestroy only removes listeners for
            // pairs whose slider is set.
            sliderActions = new UnityEngine.Events.UnityAction<float>[sliderTriggerPairs.Length];
            for (int i = 0; i < sliderTriggerPairs.Length; i++)
            {
                int pairIndex = i;
                SliderTriggerPair pair = sliderTriggerPairs[i];
                
                if (pair.slider != null)
                {
                    sliderActions[i] = (value) => {
                        OnSliderValueChanged(pairIndex, value);
                    };
                    pair.slider.onValueChanged.AddListener(sliderActions[i]);
                    
                    // 初期状態の確認
                    pair.isAboveThreshold = pair.slider.value >= pair.threshold;
                }
                else
                {
                    Debug.LogWarning($"[ExpressionController] スライダーが設定されていません: {pair.pairName}");
                }
            }
        }
    }
    
    /// <summary>
    /// スライダーの値が変更されたときの処理
    /// </summary>
    private void OnSliderValueChanged(int pairIndex, float value)
    {
        if (isEvaluationSuppressed)
        {
            return;
        }
        
        CheckAndTrigger(pairIndex, value);
    }
    
    /// <summary>
    /// しきい値を判定してトリガーを発火させる
    /// </summary>
    private void CheckAndTrigger(int pairIndex, float value)
    {
        if (pairIndex < 0 || pairIndex >= sliderTriggerPairs.Length)
        {
            return;
        }
        
        SliderTriggerPair pair = sliderTriggerPairs[pairIndex];
        
        // A value exactly equal to the threshold counts as above it.
        if (value >= pair.threshold)
        {
            if (!pair.isAboveThreshold)
            {
                // The flag is flipped even when no trigger fires because the name is empty or the
                // Animator is missing, so a crossing is never replayed.
                TriggerAnimation(pair.triggerNameAbove);
                pair.isAboveThreshold = true;
            }
        }
        else
        {
            if (pair.isAboveThreshold)
            {
                TriggerAnimation(pair.triggerNameBelow);
                pair.isAboveThreshold = false;
            }
        }
    }
    
    /// <summary>
    /// Animatorのトリガーを発火させる
    /// </summary>
    public void TriggerAnimation(string triggerName)
    {
        if (targetAnimator == null)
        {
            Debug.LogWarning("[ExpressionController] Animatorが設定されていません");
            return;
        }
        
        if (string.IsNullOrEmpty(triggerName))
        {
            return;
        }
        
        targetAnimator.SetTrigger(triggerName);
    }
    
    /// <summary>
    /// 指定したペアの状態をリセットする
    /// </summary>
    public void ResetTriggerState(int pairIndex)
    {
        if (pairIndex < 0 || pairIndex >= sliderTriggerPairs.Length)
        {
            return;
        }
        
        // After a reset, a later change with a value at or above the threshold fires the Above
        // trigger even if the slider never went below it.
        sliderTriggerPairs[pairIndex].isAboveThreshold = false;
    }
    
    /// <summary>
    /// すべてのペアの状態をリセットする
    /// </summary>
    public void ResetAllTriggerStates()
    {
        if (sliderTriggerPairs == null)
        {
            return;
        }
        
        foreach (var pair in sliderTriggerPairs)
        {
            pair.isAboveThreshold = false;
        }
    }
    
    /// <summary>
    /// しきい値を動的に変更する
    /// </summary>
    public void SetThreshold(int pairIndex, float threshold)
    {
        if (pairIndex < 0 || pairIndex >= sliderTriggerPairs.Length)
        {
            return;
        }
        
        // Values are clamped to 0 to 1 to match the slider range. The stored flag is not
        // re-evaluated, so the new threshold takes effect on the next value change.
        sliderTriggerPairs[pairIndex].threshold = Mathf.Clamp01(threshold);
    }
    
    /// <summary>
    /// Animatorを動的に設定する
    /// </summary>
    public void SetTargetAnimator(Animator animator)
    {
        targetAnimator = animator;
    }
    
    /// <summary>
    /// 現在のしきい値状態を取得
    /// </summary>
    public bool IsAboveThreshold(int pairIndex)
    {
        if (pairIndex < 0 || pairIndex >= sliderTriggerPairs.Length)
        {
            return false;
        }
        
        return sliderTriggerPairs[pairIndex].isAboveThreshold;
    }
    
    /// <summary>
    /// 評価を一時的に抑制する（コントローラ操作時に使用）
    /// </summary>
    public void SetEvaluationSuppressed(bool suppress)
    {
        isEvaluationSuppressed = suppress;
    }
    
    /// <summary>
    /// 内部状態（しきい値判定の状態）をリセットする
    /// </summary>
    public void ResetInternalState()
    {
        // Only the threshold flags are reset; the suppression flag and the listeners are left as
        // they are.
        ResetAllTriggerStates();
    }

    private void OnDestroy()
    {
        if (sliderActions != null)
        {
            for (int i = 0; i < sliderActions.Length; i++)
            {
                if (sliderTriggerPairs[i].slider != null)
                {
                    // Only the listener added in Start is removed; others on a shared slider stay.
                    sliderTriggerPairs[i].slider.onValueChanged.RemoveListener(sliderActions[i]);
                }
            }
        }
    }
}
