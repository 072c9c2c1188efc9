/*
 * Drives a float parameter on a set of Animators per character, picking the set whose
 * characterIndex matches BaseCharacterSwitcher.CurrentIndex at the moment of each write. Start can
 * move every slider to the position matching startSpeed without raising events. It wires the same
 * select-a-pair and active-slider handlers as AnimationSpeedController, then writes the clamped
 * startSpeed. Here the mapping is one straight line from minSpeed to maxSpeed, and
 * SpeedToSliderValue is its inverse. A change of CurrentIndex on its own writes nothing; the new
 * character's Animators get a speed only on the next selection, slider move or SetSpeed call.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// ==============================================================
// AnimationSpeedControllerMulti
// ==============================================================
// 複数のAnimatorを持つキャラクターの再生速度を、
// スライダー値に追従して制御するスクリプト
//
// 利用方法:
//   1) 対象となるキャラクターごとに、各Animatorを
//      1つのCharacterAnimators（characterIndexで指定）に登録してください。
//      ベースキャラクターと着せ替え素体の区別はつけません。
//   2) 各ButtonSliderPairに対して、操作するボタンと
//      対応するスライダーを1対1で紐づけます。
//   3) ボタンが押されると、そのペアのスライダー値が再生速度に反映されます。
//   4) アクティブなペアのスライダー値が変更されると、
//      再生速度がリアルタイムで反映されます。
//   5) 適用先は BaseCharacterSwitcher の現在インデックスに一致するキャラクターです。
//
// 参照:
//   BaseCharacterSwitcher.CurrentIndex  ← characterIndex比較に使用
// ==============================================================

/// <summary>
/// キャラクター別のAnimator設定用のシリアライズ可能なエントリ
/// </summary>
[Serializable]
public class CharacterAnimators
{
    /// <summary>
    /// Compared with CurrentIndex in GetAnimatorsForCurrentCharacter. If two entries share an
    /// index, only the earlier one is ever used.
    /// </summary>
    [Tooltip("対象キャラクターのインデックス（BaseCharacterSwitcherのインデックス）")]
    public int characterIndex;

    /// <summary>
    /// Null elements are skipped on every write and read, so gaps in the array are tolerated.
    /// </summary>
    [Tooltip("対象キャラクターに割り当てるAnimator（複数可）")]
    public Animator[] animators;
}

public class AnimationSpeedControllerMulti : MonoBehaviour
{
    [Header("必須参照")]
    [Tooltip("現在キャラクターの取得元")]
    [SerializeField] private BaseCharacterSwitcher baseCharacterSwitcher;

    [Header("キャラクター別Animator設定")]
    [SerializeField] private CharacterAnimators[] characterAnimatorSettings;

    [Header("ボタンとスライダーのペア設定（全キャラクター共通）")]
    [SerializeField] private ButtonSliderPair[] buttonSliderPairs;

    [Header("パラメータ設定（全キャラクター共通）")]
    [SerializeField] private string parameterName = "Speed";

    [Header("再生速度設定（全キャラクター共通）")]
    [Tooltip("スライダー最小時に適用される速度")]
    [SerializeField] private float minSpeed = 0.7f;

    [Tooltip("スライダー最大時に適用される速度")]
    [SerializeField] private float maxSpeed = 1.5f;

    /// <summary>
    /// Clamped only when written to the Animators. SpeedToSliderValue clamps the slider position on
    /// its own, so 2.0 puts each slider at its maximum and writes 1.5 with the defaults.
    /// </summary>
    [Tooltip("Start時に適用される初期速度（minSpeed～maxSpeedにクランプされる）")]
    [SerializeField] private float startSpeed = 1.0f;

    /// <summary>
    /// When off, sliders keep their scene values and can disagree with the startSpeed written in
    /// Start until a pair is selected.
    /// </summary>
    [Tooltip("Start時にスライダーの位置を startSpeed に合わせて初期化する")]
    [SerializeField] private bool initializeSliderToStartSpeed = true;

    // 現在アクティブなペアのインデックス（-1 はどのスライダーも反応しない状態）
    private int activeSliderIndex = -1;

    public int ActiveSliderIndex => activeSliderIndex;

    // --------------------------------------------------
    // ライフサイクル
    // --------------------------------------------------
    private void Start()
    {
        if (baseCharacterSwitcher == null)
        {
            Debug.LogWarning("[AnimationSpeedControllerMulti] BaseCharacterSwitcherが設定されていません");
        }

        // 各ペアにイベントリスナーを設定
        if (buttonSliderPairs != null)
        {
            for (int i = 0; i < buttonSliderPairs.Length; i++)
            {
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
                    // 起動時にスライダーを初期速度に合わせる
                    if (initializeSliderToStartSpeed)
                    {
                        // SetValueWithoutNotify does not raise onValueChanged, and it runs before
                        // the listener is added, so no handler fires for the starting position.
                        pair.slider.SetValueWithoutNotify(SpeedToSliderValue(startSpeed, pair.slider));
                    }

                    pair.slider.onValueChanged.AddListener((value) => OnSliderValueChanged(pairIndex, value));
                }
                else
                {
                    Debug.LogWarning($"[AnimationSpeedControllerMulti] スライダーが設定されていません: {pair.pairName}");
                }
            }
        }

        // 起動時：現在キャラクターのAnimatorに初期速度を適用
        ApplyInitialSpeed();
    }

    // --------------------------------------------------
    // 初期速度の適用（Start時）
    // --------------------------------------------------
    /// <summary>
    /// Start時に、現在キャラクターのAnimatorへ startSpeed を適用する。
    /// minSpeed～maxSpeedにクランプして安全性を確保する。
    /// </summary>
    private void ApplyInitialSpeed()
    {
        // Does nothing if the switcher or settings are unset or the current character has no
        // entry. Start calls it with no pair active, so the Animators begin at startSpeed
        // regardless of the sliders.
        Animator[] animators = GetAnimatorsForCurrentCharacter();
        if (animators == null || animators.Length == 0) return;

        float clampedSpeed = Mathf.Clamp(startSpeed, minSpeed, maxSpeed);

        for (int i = 0; i < animators.Length; i++)
        {
            if (animators[i] != null)
            {
                animators[i].SetFloat(parameterName, clampedSpeed);
            }
        }
    }

    /// <summary>
    /// 目標速度をスライダー値（0～1の正規化値）に逆算して、スライダーの実値を返す。
    /// ApplySpeedFromSlider のマッピング（minSpeed～maxSpeed の線形補間）の逆算。
    /// </summary>
    private float SpeedToSliderValue(float speed, Slider slider)
    {
        // Inverse of the linear map. With the defaults, speed 1.0 gives (1.0 − 0.7) / 0.8 = 0.375,
        // which on a 0–10 slider is 3.75, and ApplySpeedFromSlider then returns Lerp(0.7, 1.5,
        // 0.375) = 1.0. An empty or inverted speed range puts the slider in the middle.
        float range = maxSpeed - minSpeed;
        float normalized = range <= 0f ? 0.5f : Mathf.Clamp01((speed - minSpeed) / range);
        return Mathf.Lerp(slider.minValue, slider.maxValue, normalized);
    }

    // --------------------------------------------------
    // イベントハンドリング
    // --------------------------------------------------
    private void OnButtonClicked(int pairIndex)
    {
        if (buttonSliderPairs == null || pairIndex < 0 || pairIndex >= buttonSliderPairs.Length) return;

        // Selecting a pair applies its slider position at once, so switching to a pair whose
        // slider sits elsewhere changes the speed immediately.
        activeSliderIndex = pairIndex;

        var pair = buttonSliderPairs[pairIndex];
        if (pair.slider != null)
        {
            float normalizedValue = GetNormalizedSliderValue(pair.slider);
            ApplySpeedFromSlider(normalizedValue);
        }
    }

    private void OnSliderValueChanged(int pairIndex, float value)
    {
        // Events from any pair other than the selected one are dropped; while activeSliderIndex is
        // -1, all of them are.
        if (pairIndex != activeSliderIndex) return;

        // The value argument is ignored and the slider is re-read, so this path normalises exactly
        // as the click path does.
        var slider = buttonSliderPairs[pairIndex].slider;
        float normalizedValue = GetNormalizedSliderValue(slider);
        ApplySpeedFromSlider(normalizedValue);
    }

    /// <summary>
    /// スライダーの値を0～1に正規化
    /// </summary>
    private float GetNormalizedSliderValue(Slider slider)
    {
        // A missing slider, or an empty or inverted range, gives 0.5. Here that maps to the middle
        // of minSpeed–maxSpeed, which is 1.1 with the defaults, not 1.
        if (slider == null) return 0.5f;

        float range = slider.maxValue - slider.minValue;
        if (range <= 0f) return 0.5f;

        return (slider.value - slider.minValue) / range;
    }

    /// <summary>
    /// スライダー値から再生速度を算出し、現在キャラクターのAnimatorに適用する
    /// </summary>
    private void ApplySpeedFromSlider(float sliderValue)
    {
        // Animators are looked up on every call, so the write follows whichever character is
        // current at that moment. With the defaults, a normalised 0.25 gives 0.7 + 0.8 × 0.25 =
        // 0.9; with no Animators, nothing is written or logged.
        Animator[] animators = GetAnimatorsForCurrentCharacter();
        if (animators == null || animators.Length == 0) return;

        // 0.0 で minSpeed、1.0 で maxSpeed に線形補間
        float finalSpeed = Mathf.Lerp(minSpeed, maxSpeed, Mathf.Clamp01(sliderValue));

        // デバッグログ: スライダー値と計算された速度値を出力
        Debug.Log($"[AnimationSpeedControllerMulti] SliderValue: {sliderValue:F2} → Speed: {finalSpeed:F2} (min: {minSpeed}, max: {maxSpeed})");

        // 現在キャラクターの各Animatorにパラメータを設定
        for (int i = 0; i < animators.Length; i++)
        {
            if (animators[i] != null)
            {
                animators[i].SetFloat(parameterName, finalSpeed);
            }
        }
    }

    // --------------------------------------------------
    // 現在キャラクターの判定ヘルパー
    // --------------------------------------------------
    /// <summary>
    /// BaseCharacterSwitcherの現在のインデックスに一致するCharacterAnimatorsのAnimator配列を返す。
    /// ベースキャラクター・きぐるみキャラクターの区別はつけず、インデックスのみで判定する。
    /// 該当するキャラクターが見つからない場合は null を返す。
    /// </summary>
    private Animator[] GetAnimatorsForCurrentCharacter()
    {
        // Returns the entry's array as stored, which may be null or empty; each caller handles
        // both cases.
        if (baseCharacterSwitcher == null || characterAnimatorSettings == null) return null;

        // Linear scan that returns the first entry whose characterIndex equals CurrentIndex. Null
        // entries are skipped, and no match yields null.
        int currentIndex = baseCharacterSwitcher.CurrentIndex;

        for (int i = 0; i < characterAnimatorSettings.Length; i++)
        {
            var entry = characterAnimatorSettings[i];
            if (entry != null && entry.characterIndex == currentIndex)
            {
                return entry.animators;
            }
        }

        return null;
    }

    // --------------------------------------------------
    // 外部から呼び出し可能なメソッド
    // --------------------------------------------------
    /// <summary>
    /// 特定のスライダー（ペア）をアクティブにしてスライダー位置の速度を適用する
    /// </summary>
    public void SetActiveSlider(int pairIndex)
    {
        if (buttonSliderPairs == null || pairIndex < 0 || pairIndex >= buttonSliderPairs.Length) return;

        // Same selection path as a button click, for callers outside the UI.
        activeSliderIndex = pairIndex;

        var pair = buttonSliderPairs[pairIndex];
        if (pair.slider != null)
        {
            float normalizedValue = GetNormalizedSliderValue(pair.slider);
            ApplySpeedFromSlider(normalizedValue);
        }
    }

    /// <summary>
    /// 現在キャラクターのAnimatorの再生速度を手動で設定する（ボタン・スライダーと非連動）
    /// </summary>
    public void SetSpeed(float speed)
    {
        // Bypasses the sliders. The value is clamped to minSpeed–maxSpeed, so 0.5 is written as
        // 0.7 with the defaults, and slider positions are left unchanged.
        Animator[] animators = GetAnimatorsForCurrentCharacter();
        if (animators == null) return;

        float clampedSpeed = Mathf.Clamp(speed, minSpeed, maxSpeed);

        for (int i = 0; i < animators.Length; i++)
        {
            if (animators[i] != null)
            {
                animators[i].SetFloat(parameterName, clampedSpeed);
            }
        }
    }

    /// <summary>
    /// 現在キャラクターの再生速度（先頭のAnimatorから取得）を返す
    /// </summary>
    public float GetCurrentSpeed()
    {
        Animator[] animators = GetAnimatorsForCurrentCharacter();
        if (animators == null || animators.Length == 0) return 1.0f;

        // Reads only the first non-null Animator, so differing values on later Animators are not
        // reflected; returns 1.0 when none exists.
        for (int i = 0; i < animators.Length; i++)
        {
            if (animators[i] != null)
            {
                return animators[i].GetFloat(parameterName);
            }
        }

        return 1.0f;
    }

    /// <summary>
    /// アクティブなスライダーをクリアする（どのスライダーも反応しない状態に）
    /// </summary>
    public void ClearActiveSlider()
    {
        // Stops slider changes from applying but leaves every Animator at its current speed.
        activeSliderIndex = -1;
    }

    /// <summary>
    /// パラメータ名の動的変更
    /// </summary>
    public void SetParameterName(string name)
    {
        // Affects later writes and reads only; Animators keep the value already set on the old
        // parameter.
        parameterName = name;
    }

    // --------------------------------------------------
    // クリーンアップ
    // --------------------------------------------------
    private void OnDestroy()
    {
        if (buttonSliderPairs != null)
        {
            foreach (var pair in buttonSliderPairs)
            {
                if (pair.button != null)
                {
                    // RemoveAllListeners clears every runtime listener on these buttons and
                    // sliders, including ones other components registered.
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
