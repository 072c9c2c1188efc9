/*
 * Plays a per-slider clip on one shared AudioSource when a slider reaches its threshold, and
 * restores the clip the source held before once the slider drops back below it. Awake gives each
 * pair that has both a slider and a clip a listener, and seeds that pair's flag from the slider's
 * starting value. As a result, only later crossings trigger sound, not the initial position. Each
 * pair's flag and saved clip form its own two-state switch. SetEvaluationSuppressed pauses all
 * switches, and ResetInternalState re-seeds the flags.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 1つのSliderと、それに対応する再生AudioClipのペア
/// </summary>
[System.Serializable]
public class SliderAudioPair
{
    [Tooltip("対象となるUIスライダー")]
    public Slider slider;
    [Tooltip("音声切り替えのしきい値")]
    public float threshold = 0.5f;
    [Tooltip("しきい値以上になった時に再生する効果音")]
    public AudioClip overThresholdClip;

    [HideInInspector] public bool isOverThreshold; // インスペクターに表示させないフラグ
    [HideInInspector] public AudioClip originalClip; // 元のクリップを記憶する用
}


public class UISliderSoundPlayer : MonoBehaviour, ISliderEvaluator
{
    [Header("再生に使用するAudioSource")]
    [Tooltip("音を鳴らす先のオブジェクトのAudioSourceをアサインしてください")]
    public AudioSource targetAudioSource;

    [Header("スライダーと効果音の設定")]
    public List<SliderAudioPair> sliderAudioPairs = new List<SliderAudioPair>();
    
    private bool isEvaluationSuppressed = false;

    void Awake()
    {
        // Without a source no listeners are added, so later slider changes do nothing.
        if (targetAudioSource == null)
        {
            Debug.LogError("[UISliderSoundPlayer] 対象のAudioSourceが設定されていません。インスペクターからアサインしてください。");
            return;
        }

        // 設定したペアごとにイベントを登録
        foreach (var pair in sliderAudioPairs)
        {
            if (pair.slider != null && pair.overThresholdClip != null)
            {
                // クロージャ（無名メソッド）でペアごとのルールを適用できるようにする
                SliderAudioPair capturedPair = pair;

                //キャプチャ対象の状態を設定しておく
                capturedPair.isOverThreshold = capturedPair.slider.value >= capturedPair.threshold;
                
                // The lambda captures the pair object itself, so it updates the same flag and
                // saved clip that ResetInternalState touches.
                capturedPair.slider.onValueChanged.AddListener(value => OnSliderValueChanged(capturedPair, value));
            }
            else
            {
                Debug.LogWarning("[UISliderSoundPlayer] SliderまたはAudioClipが設定されていないペアがあります。");
            }
        }
    }

    /// <summary>
    /// Acts only on crossings. With threshold 0.5 and the flag false, moving from 0.3 to 0.6 swaps
    /// in the clip and plays it, and a further move to 0.8 does nothing. Moving from 0.8 to 0.4
    /// then restores the saved clip.
    /// </summary>
    private void OnSliderValueChanged(SliderAudioPair pair, float currentValue)
    {
        // While suppressed, changes leave the flag alone, so the next evaluated change compares
        // against the state from before suppression.
        if (isEvaluationSuppressed)
            return;
        // 閾値を超えたとき
        if (currentValue >= pair.threshold && !pair.isOverThreshold)
        {
            // 元のクリップを記憶してから、差し替えて再生
            pair.originalClip = targetAudioSource.clip; 
            targetAudioSource.clip = pair.overThresholdClip;
            targetAudioSource.Play();
            pair.isOverThreshold = true;
        }
        // 閾値を下回ったとき
        else if (currentValue < pair.threshold && pair.isOverThreshold)
        {
            // 記憶した「元のクリップ」に戻す
            targetAudioSource.clip = pair.originalClip;
            
            // A null saved clip means the source held no clip before the swap, so it is stopped
            // rather than replayed.
            if (pair.originalClip != null)
            {
                targetAudioSource.Play();
            }
            else
            {
                targetAudioSource.Stop(); // 元のクリップが設定されていない場合は無音にする
            }
            
            pair.isOverThreshold = false;
        }
    }

    public void SetEvaluationSuppressed(bool suppress)
    {
        isEvaluationSuppressed = suppress;
    }

    /// <summary>
    /// Sets only the flags, from each slider's current value as Awake does; saved original clips
    /// and the AudioSource are left as they are.
    /// </summary>
    public void ResetInternalState()
    {
        foreach (var pair in sliderAudioPairs)
        {
            // A missing slider counts as below threshold.
            pair.isOverThreshold = pair.slider != null && pair.slider.value >= pair.threshold;
        }
    }

    private void OnDestroy()
    {
        foreach (var pair in sliderAudioPairs)
        {
            if (pair.slider != null)
            {
                pair.slider.onValueChanged.RemoveAllListeners();
            }
        }
    }
}
