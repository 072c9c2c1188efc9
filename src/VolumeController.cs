/*
 * Maps each slider's value onto its AudioSource's volume within that pair's min–max range, and
 * exposes index-based calls to set, read, mute and re-range those sources. Start attaches a
 * listener to each pair that has both a slider and a source, and applies the slider's starting
 * value at once. Listeners and public methods refer to pairs by array position. Muting uses
 * AudioSource.mute and leaves volume and slider untouched. Suppression only stops slider changes
 * from reaching the source; the public setters still apply.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// スライダーと、その値で音量を制御するAudioSourceのペア
/// </summary>
[System.Serializable]
public class VolumeSliderPair
{
    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "音量設定";
    [Tooltip("音量を調整するスライダー")]
    public Slider volumeSlider;
    [Tooltip("対象のAudioSource")]
    public AudioSource audioSource;
    [Tooltip("最小音量（0.0〜1.0）")]
    [Range(0f, 1f)]
    public float minVolume = 0f;
    [Tooltip("最大音量（0.0〜1.0）")]
    [Range(0f, 1f)]
    public float maxVolume = 1f;
}

public class VolumeController : MonoBehaviour, ISliderEvaluator
{
    [Header("スライダーと音量のペア設定")]
    [SerializeField] private VolumeSliderPair[] volumeSliderPairs;
    private bool isEvaluationSuppressed = false;

    private void Start()
    {
        if (volumeSliderPairs != null)
        {
            // 各ペアのイベント登録
            for (int i = 0; i < volumeSliderPairs.Length; i++)
            {
                // Copied per iteration so each listener keeps its own index instead of the loop
                // variable's final value.
                int pairIndex = i;
                var pair = volumeSliderPairs[i];
                
                // Pairs missing either reference get no listener and no initial volume.
                if (pair.volumeSlider == null)
                {
                    Debug.LogWarning($"[VolumeController] スライダーが設定されていません: {pair.pairName}");
                    continue;
                }
                
                if (pair.audioSource == null)
                {
                    Debug.LogWarning($"[VolumeController] AudioSourceが設定されていません: {pair.pairName}");
                    continue;
                }
                
                // スライダーのイベント登録
                pair.volumeSlider.onValueChanged.AddListener((value) => OnSliderValueChanged(pairIndex, value));
                
                // 初期音量を設定
                ApplyVolume(pairIndex, pair.volumeSlider.value);
            }
        }
    }

    /// <summary>
    /// スライダー値が変更された時の処理
    /// </summary>
    private void OnSliderValueChanged(int pairIndex, float value)
    {
        // While suppressed, the slider moves but the source keeps its last volume until the next
        // evaluated change or a SetVolume call.
        if (isEvaluationSuppressed)
            return;
        ApplyVolume(pairIndex, value);
    }

    /// <summary>
    /// スライダー値に基づいて音量を設定
    /// </summary>
    private void ApplyVolume(int pairIndex, float sliderValue)
    {
        if (pairIndex < 0 || pairIndex >= volumeSliderPairs.Length)
            return;

        // Example: with min 0.2, max 0.8 and slider 0.5, Lerp gives 0.5. Mathf.Lerp clamps the
        // slider value to 0..1, so values outside that range pin the volume at min or max.
        var pair = volumeSliderPairs[pairIndex];
        
        if (pair.audioSource == null)
            return;

        // スライダー値（0.0〜1.0）を minVolume から maxVolume の範囲にマッピング
        float targetVolume = Mathf.Lerp(pair.minVolume, pair.maxVolume, sliderValue);
        
        // AudioSourceの音量を設定
        pair.audioSource.volume = targetVolume;
    }

    /// <summary>
    /// 指定したペアの音量を手動で設定（外部呼び出し用）
    /// </summary>
    public void SetVolume(int pairIndex, float volume)
    {
        if (pairIndex < 0 || pairIndex >= volumeSliderPairs.Length)
            return;

        var pair = volumeSliderPairs[pairIndex];
        
        if (pair.audioSource == null)
            return;

        // 音量を手動で設定（スライダー値との同期も行う）
        float clampedVolume = Mathf.Clamp(volume, pair.minVolume, pair.maxVolume);
        // Clamped to the pair's range, so asking for 1.0 with max 0.8 sets 0.8.
        pair.audioSource.volume = clampedVolume;
        
        // スライダーの値も更新
        if (pair.volumeSlider != null)
        {
            // Inverse of ApplyVolume's mapping: with min 0.2, max 0.8 and volume 0.5, the slider
            // goes to 0.5. SetValueWithoutNotify keeps onValueChanged from firing, so ApplyVolume
            // does not recompute the volume just set.
            float sliderValue = Mathf.InverseLerp(pair.minVolume, pair.maxVolume, clampedVolume);
            pair.volumeSlider.SetValueWithoutNotify(sliderValue);
        }
    }

    /// <summary>
    /// 指定したペアの現在の音量を取得
    /// </summary>
    public float GetVolume(int pairIndex)
    {
        // A bad index or a missing source returns 0, which cannot be told apart from a real zero
        // volume.
        if (pairIndex < 0 || pairIndex >= volumeSliderPairs.Length)
            return 0f;

        var pair = volumeSliderPairs[pairIndex];
        
        if (pair.audioSource == null)
            return 0f;

        // Read straight from the source, so a muted pair still reports its volume.
        return pair.audioSource.volume;
    }

    /// <summary>
    /// 指定したペアをミュート
    /// </summary>
    public void Mute(int pairIndex)
    {
        if (pairIndex < 0 || pairIndex >= volumeSliderPairs.Length)
            return;

        var pair = volumeSliderPairs[pairIndex];
        
        if (pair.audioSource != null)
        {
            // Volume is kept, so Unmute returns the pair to the same level.
            pair.audioSource.mute = true;
        }
    }

    /// <summary>
    /// 指定したペアのミュートを解除
    /// </summary>
    public void Unmute(int pairIndex)
    {
        if (pairIndex < 0 || pairIndex >= volumeSliderPairs.Length)
            return;

        var pair = volumeSliderPairs[pairIndex];
        
        if (pair.audioSource != null)
        {
            pair.audioSource.mute = false;
        }
    }

    /// <summary>
    /// すべてのペアをミュート
    /// </summary>
    public void MuteAll()
    {
        if (volumeSliderPairs == null)
            return;

        foreach (var pair in volumeSliderPairs)
        {
            if (pair.audioSource != null)
            {
                pair.audioSource.mute = true;
            }
        }
    }

    /// <summary>
    /// すべてのペアのミュートを解除
    /// </summary>
    public void UnmuteAll()
    {
        if (volumeSliderPairs == null)
            return;

        foreach (var pair in volumeSliderPairs)
        {
            if (pair.audioSource != null)
            {
                pair.audioSource.mute = false;
            }
        }
    }

    /// <summary>
    /// 音量範囲を変更（実行時）
    /// </summary>
    public void SetVolumeRange(int pairIndex, float minVolume, float maxVolume)
    {
        if (pairIndex < 0 || pairIndex >= volumeSliderPairs.Length)
            return;

        // Each bound is clamped to 0..1 separately and min is not compared with max; with min
        // above max, the slider maps downward.
        volumeSliderPairs[pairIndex].minVolume = Mathf.Clamp01(minVolume);
        volumeSliderPairs[pairIndex].maxVolume = Mathf.Clamp01(maxVolume);
        
        // 現在のスライダー値で音量を再計算
        if (volumeSliderPairs[pairIndex].volumeSlider != null)
        {
            // Reapplied at once so the source reflects the new range without the slider moving.
            // This runs even while evaluation is suppressed.
            ApplyVolume(pairIndex, volumeSliderPairs[pairIndex].volumeSlider.value);
        }
    }

    public void SetEvaluationSuppressed(bool suppress)
    {
        isEvaluationSuppressed = suppress;
    }

    public void ResetInternalState()
    {
        // ステートレスなので何もしない
    }

    /// <summary>
    /// クリーンアップ処理
    /// </summary>
    private void OnDestroy()
    {
        // スライダーイベント登録解除
        if (volumeSliderPairs != null)
        {
            foreach (var pair in volumeSliderPairs)
            {
                if (pair.volumeSlider != null)
                {
                    pair.volumeSlider.onValueChanged.RemoveAllListeners();
                }
            }
        }
    }
}
