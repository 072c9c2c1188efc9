/*
 * Turns UI slider movements into facial expression changes for whichever character a
 * BaseCharacterSwitcher currently shows. Start attaches one listener per configured slider, tags
 * it with the setting's characterIndex and pair position, and tells each setting's
 * FacialExpressionController which blend shape names its presets touch. Each slider change reaches
 * OnSliderValueChanged, which drops it while evaluation is suppressed or when its character is not
 * the current one. Otherwise it normalizes the value to 0–1 and runs a per-pair two-threshold
 * latch whose flags live in a dictionary keyed by character index. Public methods read, reset or
 * retune that latch for the current character, and OnDestroy detaches the stored listeners.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// スライダーと表情プリセットのペア設定
/// スライダー値がしきい値を超えたとき・下回ったときに適用する表情を指定する
/// </summary>
[System.Serializable]
public class SliderExpressionPresetPair
{
    [Tooltip("対象のスライダー")]
    public Slider slider;
    [Tooltip("thresholdEnter を上回ったときに適用する表情プリセット")]
    public FacialExpressionPreset preset;
    [Tooltip("thresholdExit を下回ったときに適用する表情プリセット。null の場合は表情を解除（ClearExpression）する")]
    public FacialExpressionPreset presetBelow;
    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "表情設定";
    /// <summary>
    /// Example: a slider from 0 to 200 at 170 normalizes to 0.85, which exceeds 0.8 and applies
    /// preset; the comparison is strict, so exactly 0.8 does not.
    /// </summary>
    [Tooltip("この値を上回ったら preset を適用する。スライダー値を 0〜1 に正規化した値で比較する（例: 0.8 = レンジの80%）")]
    [Range(0f, 1f)]
    public float thresholdEnter = 0.8f;
    /// <summary>
    /// Between thresholdExit and thresholdEnter the latch keeps its current state: with 0.5 and
    /// 0.8, a value of 0.6 leaves an applied preset in place and does not apply one that is off.
    /// </summary>
    [Tooltip("この値を下回ったら表情を解除して元に戻す。スライダー値を 0〜1 に正規化した値で比較する（例: 0.5 = レンジの50%）。thresholdEnter より小さくすること")]
    [Range(0f, 1f)]
    public float thresholdExit = 0.5f;
    /// <summary>
    /// Passed unchanged to SetExpression or ClearExpression.
    /// </summary>
    [Tooltip("表情遷移にかける秒数（負値でFacialExpressionControllerのデフォルトを使用）")]
    public float duration = -1f;
}

[System.Serializable]
public class CharacterExpressionControllerSetting
{
    /// <summary>
    /// Matched against BaseCharacterSwitcher.CurrentIndex and used as the key for threshold state,
    /// so it need not equal this entry's position in characterControllers.
    /// </summary>
    [Tooltip("対象キャラクターのインデックス（BaseCharacterSwitcherのインデックス）")]
    public int characterIndex;
    [Tooltip("対象キャラクターに対応するFacialExpressionController")]
    public FacialExpressionController expressionController;
    [Tooltip("このキャラクターでのスライダーと表情プリセットのペア設定")]
    public SliderExpressionPresetPair[] sliderPresetPairs;
}

/// <summary>
/// キャラクターごとに複数スライダー・表情プリセットのペアを設定し、
/// スライダー値がしきい値を超えたときに表情を適用する。
/// 現在表示中のキャラクターに対応する設定だけを自分で評価する
/// </summary>
public class ExpressionControllerMultiCharacter : MonoBehaviour, ISliderEvaluator
{
    [Header("必須参照")]
    [SerializeField] private BaseCharacterSwitcher baseCharacterSwitcher;

    [Header("キャラクター別設定（FacialExpressionController + スライダー・プリセットペア）")]
    [SerializeField] private CharacterExpressionControllerSetting[] characterControllers;

    [Header("デバッグ")]
    [Tooltip("trueでスライダー値変化や状態遷移をConsoleに出力する")]
    [SerializeField] private bool enableDebugLog = true;

    /// <summary>
    /// While true, slider changes are discarded before any state check, so flags keep their old
    /// values and a slider moved during suppression is judged against them on its next change.
    /// </summary>
    private bool isEvaluationSuppressed;

    /// <summary>
    /// One flag per entry of the character's sliderPresetPairs, true once preset has been applied
    /// and until a downward crossing follows; arrays are created lazily and kept per character, so
    /// switching characters preserves each one's latch.
    /// </summary>
    private readonly Dictionary<int, bool[]> characterThresholdStates = new Dictionary<int, bool[]>();

    /// <summary>
    /// Indexed first by position in characterControllers and then by pair position, holding the
    /// exact delegates added in Start; slots for skipped pairs stay null.
    /// </summary>
    private UnityAction<float>[][] registeredActions;

    private void Start()
    {
        // Only a warning: Start still registers listeners, but every later index lookup returns
        // -1.
        if (baseCharacterSwitcher == null)
        {
            Debug.LogWarning("[ExpressionControllerMultiCharacter] BaseCharacterSwitcherが設定されていません");
        }

        if (characterControllers == null || characterControllers.Length == 0)
        {
            return;
        }

        // Sized by array position, matching the bounds OnDestroy walks.
        registeredActions = new UnityAction<float>[characterControllers.Length][];

        for (int characterIndex = 0; characterIndex < characterControllers.Length; characterIndex++)
        {
            CharacterExpressionControllerSetting setting = characterControllers[characterIndex];
            if (setting == null || setting.sliderPresetPairs == null)
            {
                continue;
            }

            // The setting's own characterIndex, not the loop position, is captured, because
            // OnSliderValueChanged compares it with the switcher's CurrentIndex.
            int capturedIndex = setting.characterIndex;
            SliderExpressionPresetPair[] pairs = setting.sliderPresetPairs;
            FacialExpressionController expressionController = setting.expressionController;

            registeredActions[characterIndex] = new UnityAction<float>[pairs.Length];

            if (expressionController != null)
            {
                // Union of blend shape names from both presets of every non-null pair, including
                // pairs whose slider is missing; the HashSet collapses names shared between
                // presets.
                HashSet<string> managedNames = new HashSet<string>();
                for (int pairIndex = 0; pairIndex < pairs.Length; pairIndex++)
                {
                    SliderExpressionPresetPair pair = pairs[pairIndex];
                    if (pair == null) continue;
                    AddPresetBlendShapeNames(pair.preset, managedNames);
                    AddPresetBlendShapeNames(pair.presetBelow, managedNames);
                }
                // Called once per setting that has a controller, before any of its listeners can
                // fire.
                expressionController.RegisterManagedBlendShapes(managedNames);
            }

            for (int pairIndex = 0; pairIndex < pairs.Length; pairIndex++)
            {
                SliderExpressionPresetPair pair = pairs[pairIndex];
                // The slot in registeredActions stays null, which OnDestroy skips.
                if (pair == null || pair.slider == null)
                {
                    Debug.LogWarning("[ExpressionControllerMultiCharacter] スライダー未設定: character=" + capturedIndex + ", pairIndex=" + pairIndex);
                    continue;
                }

                // A for-loop variable is shared across iterations, so without this copy every
                // listener would see the final pairIndex.
                int capturedPairIndex = pairIndex;

                UnityAction<float> listener = (float value) =>
                {
                    OnSliderValueChanged(capturedIndex, capturedPairIndex, value);
                };
                registeredActions[characterIndex][pairIndex] = listener;
                // The listener receives the slider's new value directly from onValueChanged.
                pair.slider.onValueChanged.AddListener(listener);
            }
        }

        // 初回評価
        EvaluateCurrentCharacterImmediate();
    }

    /// <summary>
    /// preset が保持している BlendShape 名を Suppress 対象キーセットに集める
    /// </summary>
    private static void AddPresetBlendShapeNames(FacialExpressionPreset preset, HashSet<string> target)
    {
        // A null preset or deltas array contributes nothing.
        if (preset == null || preset.deltas == null) return;
        for (int i = 0; i < preset.deltas.Length; i++)
        {
            BlendShapeDelta delta = preset.deltas[i];
            // Null deltas and empty names are skipped so they never reach the controller.
            if (delta != null && !string.IsNullOrEmpty(delta.blendShapeName))
            {
                target.Add(delta.blendShapeName);
            }
        }
    }

    /// <summary>
    /// Replays each slider's present value through OnSliderValueChanged so the face matches the
    /// sliders at startup. With all flags starting false, a slider at 0.9 applies its preset, while
    /// one at 0.3 applies nothing, since presetBelow is used only on the way down.
    /// </summary>
    private void EvaluateCurrentCharacterImmediate()
    {
        int currentIndex = GetCurrentCharacterIndex();
        if (currentIndex < 0)
        {
            return;
        }

        CharacterExpressionControllerSetting setting = GetSetting(currentIndex);
        if (setting == null || setting.sliderPresetPairs == null)
        {
            return;
        }

        for (int pairIndex = 0; pairIndex < setting.sliderPresetPairs.Length; pairIndex++)
        {
            SliderExpressionPresetPair pair = setting.sliderPresetPairs[pairIndex];
            if (pair == null || pair.slider == null)
            {
                continue;
            }

            float value = pair.slider.value;
            OnSliderValueChanged(currentIndex, pairIndex, value);
        }
    }

    private void OnSliderValueChanged(int ownerCharacterIndex, int pairIndex, float value)
    {
        // Checked first, so suppressed changes are not even filtered by character.
        if (isEvaluationSuppressed)
        {
            if (enableDebugLog) Debug.Log($"[ExprMC] suppressed (owner={ownerCharacterIndex}, pair={pairIndex}, value={value:F3})");
            return;
        }

        int currentCharacterIndex = GetCurrentCharacterIndex();
        // Listeners for every character stay attached whichever character is shown; this check is
        // what limits reactions to the visible character's sliders.
        if (currentCharacterIndex != ownerCharacterIndex)
        {
            if (enableDebugLog) Debug.Log($"[ExprMC] skip: current={currentCharacterIndex} != owner={ownerCharacterIndex} (pair={pairIndex}, value={value:F3})");
            return;
        }

        CharacterExpressionControllerSetting setting = GetSetting(ownerCharacterIndex);
        if (setting == null || setting.sliderPresetPairs == null)
        {
            return;
        }

        // Guards against a pair index that the matched setting's array does not cover.
        if (pairIndex < 0 || pairIndex >= setting.sliderPresetPairs.Length)
        {
            return;
        }

        SliderExpressionPresetPair pair = setting.sliderPresetPairs[pairIndex];
        if (pair == null)
        {
            return;
        }

        // The checks above already ensure a setting exists, so this array is present and its
        // length equals the pair count.
        bool[] states = GetOrCreateThresholdStates(ownerCharacterIndex);
        if (states == null)
        {
            return;
        }

        // しきい値を超えたら preset、下回ったら presetBelow を適用
        bool isActive = states[pairIndex];
        // Example: minValue 10, maxValue 30 and value 25 give (25 - 10) / 20 = 0.75.
        float normalized = NormalizeSliderValue(pair.slider, value);

        if (enableDebugLog)
        {
            Debug.Log($"[ExprMC] slider changed: char={ownerCharacterIndex}, pair='{pair.pairName}'({pairIndex}), raw={value:F3}, norm={normalized:F3}, isActive={isActive}, enter={pair.thresholdEnter}, exit={pair.thresholdExit}, presetAssigned={pair.preset != null}, controllerAssigned={setting.expressionController != null}");
        }

        // いま「上がっていない」状態で、上限しきい値を超えたら上げる
        if (!isActive && normalized > pair.thresholdEnter)
        {
            // Upward crossing: the flag was off and the normalized value is strictly above
            // thresholdEnter.
            if (enableDebugLog) Debug.Log($"[ExprMC] -> ACTIVATE preset='{(pair.preset != null ? pair.preset.name : "NULL")}'");
            ApplyPreset(setting.expressionController, pair.preset, pair.duration);
            // Set even when the preset or controller is missing, so the same crossing is not
            // retried until the value first drops below thresholdExit.
            states[pairIndex] = true;
        }
        // いま「上がっている」状態で、下限しきい値を下回ったら解除する
        else if (isActive && normalized < pair.thresholdExit)
        {
            // Downward crossing from an applied state; a null presetBelow makes ApplyPreset clear
            // the expression instead.
            if (enableDebugLog) Debug.Log($"[ExprMC] -> DEACTIVATE preset='{(pair.presetBelow != null ? pair.presetBelow.name : "NULL(clear)")}'");
            ApplyPreset(setting.expressionController, pair.presetBelow, pair.duration);
            states[pairIndex] = false;
        }
    }

    private static float NormalizeSliderValue(Slider slider, float value)
    {
        if (slider == null) return 0f;
        float range = slider.maxValue - slider.minValue;
        // A zero or negative range yields 0, which can trigger the downward crossing but never the
        // upward one with a threshold of 0 or more.
        if (range <= Mathf.Epsilon) return 0f;
        // Values outside the slider's range are clamped, so a thresholdEnter of 1 can never be
        // exceeded.
        return Mathf.Clamp01((value - slider.minValue) / range);
    }

    /// <summary>
    /// -1 stands for no switcher; callers that check for a negative index stop there.
    /// </summary>
    private int GetCurrentCharacterIndex()
    {
        if (baseCharacterSwitcher == null)
        {
            return -1;
        }

        return baseCharacterSwitcher.CurrentIndex;
    }

    /// <summary>
    /// Linear search that returns the first entry whose characterIndex matches, or null when none
    /// does.
    /// </summary>
    private CharacterExpressionControllerSetting GetSetting(int characterIndex)
    {
        if (characterControllers == null)
        {
            return null;
        }

        for (int i = 0; i < characterControllers.Length; i++)
        {
            CharacterExpressionControllerSetting setting = characterControllers[i];
            if (setting != null && setting.characterIndex == characterIndex)
            {
                return setting;
            }
        }

        return null;
    }

    private bool[] GetOrCreateThresholdStates(int characterIndex)
    {
        CharacterExpressionControllerSetting setting = GetSetting(characterIndex);
        if (setting == null || setting.sliderPresetPairs == null)
        {
            return null;
        }

        bool[] states;
        // An existing array is reused only if its length still equals the pair count; otherwise a
        // fresh all-false array replaces it and earlier flags are lost.
        if (characterThresholdStates.TryGetValue(characterIndex, out states)
            && states != null && states.Length == setting.sliderPresetPairs.Length)
        {
            return states;
        }

        // New bool arrays already start false; the loop only makes the inactive start explicit.
        states = new bool[setting.sliderPresetPairs.Length];
        for (int i = 0; i < setting.sliderPresetPairs.Length; i++)
        {
            states[i] = false;
        }
        characterThresholdStates[characterIndex] = states;
        return states;
    }

    /// <summary>
    /// A null preset means clear rather than skip, with the same duration rule.
    /// </summary>
    private void ApplyPreset(FacialExpressionController controller, FacialExpressionPreset preset, float duration)
    {
        if (controller == null)
        {
            Debug.LogWarning("[ExpressionControllerMultiCharacter] FacialExpressionControllerが設定されていません");
            return;
        }

        if (preset != null)
        {
            controller.SetExpression(preset, duration);
        }
        else
        {
            controller.ClearExpression(duration);
        }
    }

    /// <summary>
    /// 現在表示中のキャラクターにプリセットを適用する（外部から直接呼び出し用）
    /// </summary>
    public void ApplyPresetForCurrentCharacter(FacialExpressionPreset preset, float duration = -1f)
    {
        // There is no negative-index check here; with no switcher, GetSetting(-1) finds a setting
        // only if one uses -1 as its index, and otherwise the warning runs.
        int currentIndex = GetCurrentCharacterIndex();
        CharacterExpressionControllerSetting setting = GetSetting(currentIndex);
        if (setting == null)
        {
            Debug.LogWarning("[ExpressionControllerMultiCharacter] 現在キャラクターの設定が見つかりません");
            return;
        }

        // Threshold flags are untouched, so the next slider crossing can replace this expression.
        ApplyPreset(setting.expressionController, preset, duration);
    }

    /// <summary>
    /// 現在表示中のキャラクターのトリガー状態を指定したペアのみリセットする
    /// </summary>
    public void ResetTriggerState(int pairIndex)
    {
        int currentIndex = GetCurrentCharacterIndex();
        if (currentIndex < 0)
        {
            return;
        }

        bool[] states = GetOrCreateThresholdStates(currentIndex);
        if (states != null && pairIndex >= 0 && pairIndex < states.Length)
        {
            // Only the flag changes, not the face; the next value above thresholdEnter applies
            // preset again.
            states[pairIndex] = false;
        }
    }

    /// <summary>
    /// 現在表示中のキャラクターのすべてのトリガー状態をリセットする
    /// </summary>
    public void ResetAllTriggerStates()
    {
        int currentIndex = GetCurrentCharacterIndex();
        if (currentIndex < 0)
        {
            return;
        }

        bool[] states = GetOrCreateThresholdStates(currentIndex);
        if (states == null)
        {
            return;
        }

        // Same effect as ResetTriggerState applied to every pair of the current character.
        for (int i = 0; i < states.Length; i++)
        {
            states[i] = false;
        }
    }

    /// <summary>
    /// 現在表示中のキャラクターの指定ペアのしきい値をランタイムで変更する
    /// </summary>
    public void SetThresholds(int pairIndex, float thresholdEnter, float thresholdExit)
    {
        // Thresholds are stored as given with no range or ordering check and take effect on the
        // next slider change; the current flag is not re-evaluated.
        CharacterExpressionControllerSetting setting = GetSetting(GetCurrentCharacterIndex());
        if (setting == null || setting.sliderPresetPairs == null)
        {
            return;
        }

        if (pairIndex < 0 || pairIndex >= setting.sliderPresetPairs.Length)
        {
            return;
        }

        setting.sliderPresetPairs[pairIndex].thresholdEnter = thresholdEnter;
        setting.sliderPresetPairs[pairIndex].thresholdExit = thresholdExit;
    }

    /// <summary>
    /// 現在表示中のキャラクターの指定ペアのトリガー状態を取得する
    /// </summary>
    public bool IsAboveThreshold(int pairIndex)
    {
        int currentIndex = GetCurrentCharacterIndex();
        if (currentIndex < 0)
        {
            return false;
        }

        bool[] states = GetOrCreateThresholdStates(currentIndex);
        if (states == null || pairIndex < 0 || pairIndex >= states.Length)
        {
            return false;
        }

        return states[pairIndex];
    }

    public void SetEvaluationSuppressed(bool suppress)
    {
        // Flags are not touched when suppression ends, and nothing is re-evaluated until a slider
        // changes.
        isEvaluationSuppressed = suppress;
    }

    public void ResetInternalState()
    {
        int currentIndex = GetCurrentCharacterIndex();
        if (currentIndex < 0)
        {
            return;
        }

        // Removes the entry and immediately builds a fresh all-false array for the current
        // character.
        characterThresholdStates.Remove(currentIndex);
        GetOrCreateThresholdStates(currentIndex);
    }

    private void OnDestroy()
    {
        // registeredActions is null when Start never ran or returned before allocating it.
        if (characterControllers == null || registeredActions == null)
        {
            return;
        }

        // Walks by array position bounded by both arrays, in case characterControllers was resized
        // after Start.
        for (int characterIndex = 0; characterIndex < characterControllers.Length && characterIndex < registeredActions.Length; characterIndex++)
        {
            CharacterExpressionControllerSetting setting = characterControllers[characterIndex];
            UnityAction<float>[] actions = registeredActions[characterIndex];

            if (setting == null || setting.sliderPresetPairs == null || actions == null)
            {
                continue;
            }

            for (int pairIndex = 0; pairIndex < setting.sliderPresetPairs.Length && pairIndex < actions.Length; pairIndex++)
            {
                SliderExpressionPresetPair pair = setting.sliderPresetPairs[pairIndex];
                UnityAction<float> action = actions[pairIndex];

                if (pair != null && pair.slider != null && action != null)
                {
                    // RemoveListener needs the same delegate instance that was added, which is why
                    // Start stored each one.
                    pair.slider.onValueChanged.RemoveListener(action);
                }
            }
        }
    }
}
