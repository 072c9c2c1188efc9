/*
 * Maps the slider position of whichever button–slider pair was last selected onto a float
 * parameter of one Animator. Start wires every pair's button and slider to handlers that carry the
 * pair's index. A click, or SetActiveSlider, stores that index in activeSliderIndex and applies
 * that slider at once. Later slider moves apply only while their index still matches. The slider
 * position is normalised to 0–1 and mapped piecewise so that the midpoint gives speed 1, while
 * SetSpeed skips the sliders and clamps the value directly.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ButtonSliderPair
{
    [Tooltip("操作するボタン")]
    public Button button;

    [Tooltip("対応するスライダー")]
    public Slider slider;

    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "スピード設定";
}

public class AnimationSpeedController : MonoBehaviour
{
    [Header("Animator設定")]
    [SerializeField] private Animator targetAnimator;

    [Header("パラメータ設定")]
    [SerializeField] private string parameterName = "Speed";

    [Header("再生速度設定")]
    [SerializeField] private float minSpeed = 0.7f;
    [SerializeField] private float maxSpeed = 1.5f;

    [Header("ボタンとスライダーのペア設定")]
    [SerializeField] private ButtonSliderPair[] buttonSliderPairs;

    /// <summary>
    /// Index of the pair whose slider drives the speed. -1, the start value and what
    /// ClearActiveSlider restores, matches no pair, so every slider change is ignored.
    /// </summary>
    private int activeSliderIndex = -1;

    public int ActiveSliderIndex => activeSliderIndex;
    
    private void Start()
    {
        // Animatorの検証
        if (targetAnimator == null)
        {
            Debug.LogWarning("[AnimationSpeedController] Animatorが設定されていません");
        }

        // 各ペアにイベントリスナーを設定
        if (buttonSliderPairs != null)
            {
                for (int i = 0; i < buttonSliderPairs.Length; i++)
                {
                    // Copied into a per-iteration local so each lambda captures its own index. A
                    // lambda that captured the loop variable would read Length once the loop has
                    // finished.
                    int pairIndex = i;
                    var pair = buttonSliderPairs[i];

                // ボタンにリスナー追加
                if (pair.button != null)
                    {
                        pair.button.onClick.AddListener(() => OnButtonClicked(pairIndex));
                    }

                // スライダーにリスナー追加
                if (pair.slider != null)
                    {
                        pair.slider.onValueChanged.AddListener((value) => OnSliderValueChanged(pairIndex, value));
                    }
                    else
                    {
                        Debug.LogWarning($"[AnimationSpeedController] スライダーが設定されていません: {pair.pairName}");
                    }
                }
            }
        }
    
        /// <summary>
        /// 特定のボタンが押されたときの処理
        /// </summary>
        private void OnButtonClicked(int pairIndex)
        {
            if (pairIndex < 0 || pairIndex >= buttonSliderPairs.Length)
                return;

            // Selecting a pair applies its current slider position immediately, so the speed jumps
            // to that slider's value without the slider having to move.
            activeSliderIndex = pairIndex;

            // 対応するスライダーの現在値を適用
            var pair = buttonSliderPairs[pairIndex];
            if (pair.slider != null)
            {
                float normalizedValue = GetNormalizedSliderValue(pair.slider);
                ApplySpeedFromSlider(normalizedValue);
            }
        }

        /// <summary>
        /// スライダーの値が変更されたときの処理
        /// </summary>
        private void OnSliderValueChanged(int pairIndex, float value)
        {
            // アクティブなスライダーでない場合は無視
            if (pairIndex != activeSliderIndex)
                return;

            // The value argument is unused, and the slider is read back instead, so both the click
            // path and the change path normalise the same way.
            var slider = buttonSliderPairs[pairIndex].slider;
            float normalizedValue = GetNormalizedSliderValue(slider);
            ApplySpeedFromSlider(normalizedValue);
        }
    
        /// <summary>
        /// スライダーの値を0～1の範囲に正規化
        /// </summary>
        private float GetNormalizedSliderValue(Slider slider)
        {
            // A missing slider, or an empty or inverted range, yields 0.5, which
            // ApplySpeedFromSlider maps to exactly speed 1.
            if (slider == null)
                return 0.5f;

            // スライダーの範囲を0～1に正規化
            float range = slider.maxValue - slider.minValue;
            if (range <= 0f)
                return 0.5f;

            // For example, a slider from 0 to 10 that sits at 2.5 gives 0.25.
            return (slider.value - slider.minValue) / range;
        }
    
        /// <summary>
        /// スライダー値から再生速度を計算してAnimatorに適用
        /// </summary>
        private void ApplySpeedFromSlider(float sliderValue)
        {
            if (targetAnimator == null)
                return;

            // 0.5を境に min→1 と 1→max に分けて補間（1が中心になるように調整）
            float finalSpeed;
            // Split at 0.5 so the lower half runs from minSpeed to 1 and the upper half from 1 to
            // maxSpeed, keeping 1 at the centre even though the two ranges differ in width. With
            // the defaults, 0.25 gives Lerp(0.7, 1, 0.5) = 0.85 and 0.75 gives Lerp(1, 1.5, 0.5) =
            // 1.25.
            if (sliderValue <= 0.5f)
            {
                float t = sliderValue * 2f; // 0.0~0.5 → 0~1
                finalSpeed = Mathf.Lerp(minSpeed, 1f, t);
            }
            else
            {
                float t = (sliderValue - 0.5f) * 2f; // 0.5~1.0 → 0~1
                finalSpeed = Mathf.Lerp(1f, maxSpeed, t);
            }

            // デバッグログ: スライダー値と計算された速度値を出力
            Debug.Log($"[AnimationSpeedController] SliderValue: {sliderValue:F2} → Speed: {finalSpeed:F2} (min: {minSpeed}, max: {maxSpeed})");

            // Animatorのパラメータを設定
            targetAnimator.SetFloat(parameterName, finalSpeed);
        }

        /// <summary>
        /// 特定のスライダーをアクティブにして速度を適用
        /// （外部から呼び出し可能）
        /// </summary>
        public void SetActiveSlider(int pairIndex)
        {
            // Same selection path as a button click, open to callers outside the UI.
            if (pairIndex < 0 || pairIndex >= buttonSliderPairs.Length)
                return;

            activeSliderIndex = pairIndex;

            var pair = buttonSliderPairs[pairIndex];
            if (pair.slider != null)
            {
                float normalizedValue = GetNormalizedSliderValue(pair.slider);
                ApplySpeedFromSlider(normalizedValue);
            }
        }

        /// <summary>
        /// 手動で速度を設定（ボタンやスライダーと連動しない）
        /// </summary>
        public void SetSpeed(float speed)
        {
            if (targetAnimator == null)
                return;

            // 速度を制限範囲内にクランプ
            float clampedSpeed = Mathf.Clamp(speed, minSpeed, maxSpeed);
            // Unlike the slider path, the input is clamped directly, so with the defaults 2.0 is
            // written as 1.5; the sliders and activeSliderIndex are left unchanged.
            targetAnimator.SetFloat(parameterName, clampedSpeed);
        }

        /// <summary>
        /// 現在の速度を取得
        /// </summary>
        public float GetCurrentSpeed()
        {
            // Returns 1 when no Animator is assigned, the same value the slider midpoint produces.
            if (targetAnimator == null)
                return 1f;

            return targetAnimator.GetFloat(parameterName);
        }

        /// <summary>
        /// Animatorを動的に設定
        /// </summary>
        public void SetTargetAnimator(Animator animator)
        {
            // Only redirects later writes. The new Animator keeps whatever its parameter held
            // until a click, a slider move or SetSpeed writes again.
            targetAnimator = animator;
        }

        /// <summary>
        /// パラメータ名を動的に設定
        /// </summary>
        public void SetParameterName(string name)
        {
            // Affects later writes and reads only; the value already written under the old name
            // stays on the Animator.
            parameterName = name;
        }

        /// <summary>
        /// アクティブなスライダーをクリア（どのスライダーも反応しない状態に）
        /// </summary>
        public void ClearActiveSlider()
        {
            // Stops slider changes from applying but leaves the Animator's current speed in place.
            activeSliderIndex = -1;
        }

        /// <summary>
        /// クリーンアップ処理
        /// </summary>
        private void OnDestroy()
        {
            // イベントリスナーを削除
            if (buttonSliderPairs != null)
            {
                foreach (var pair in buttonSliderPairs)
                {
                    if (pair.button != null)
                    {
                        // RemoveAllListeners clears every runtime listener on these events,
                        // including any that another component added, not only those registered in
                        // Start.
                        pair.button.onClick.RemoveAllListeners();
                    }

                    if (pair.slider != null)
                    {
                        pair.slider.onValueChanged.RemoveAllListeners();
                    }
                }
            }
        }
}
