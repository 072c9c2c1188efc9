/*
 * Drives clothing bone transforms from UI sliders: each pair links one slider to per-character
 * lists of target Transforms, and every slider change rewrites the local position and Euler angles
 * of the active character's targets. Start caches each target's starting local position and angles
 * once, subscribes one listener per slider and applies the sliders' current values. Every
 * adjustment is built from those cached values, so axes without a setting stay at their starting
 * value and repeated changes never accumulate. A character switch first restores the outgoing
 * character's targets to their cached pose, then reapplies every slider to the incoming
 * character's targets.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 服補正の軸ごとの設定
/// </summary>
[Serializable]
public class ClothingAdjustAxisSetting
{
    /// <summary>
    /// Each setting maps the slider's 0..1 value linearly onto one axis; for rotation settings the
    /// result is written as a local Euler angle in degrees.
    /// </summary>
    [Tooltip("操作する軸")]
    public BoneAxis axis;
    [Tooltip("スライダー最小値（0）のときの値")]
    public float minValue;
    [Tooltip("スライダー最大値（1）のときの値")]
    public float maxValue;
}

[Serializable]
public class ClothingAdjustTarget
{
    [Tooltip("補正対象のTransform")]
    public Transform target;

    [Tooltip("位置の軸設定（設定しない軸は初期値を維持）")]
    public ClothingAdjustAxisSetting[] positionSettings;

    [Tooltip("角度の軸設定（設定しない軸は初期値を維持）")]
    public ClothingAdjustAxisSetting[] rotationSettings;

    [Tooltip("設定名（識別用）")]
    public string settingName = "服補正";
}

[Serializable]
public class CharacterClothingAdjustTargetSet
{
    [Tooltip("このキャラクターの補正対象リスト")]
    public ClothingAdjustTarget[] targets;
}

[Serializable]
public class ClothingBoneAdjustPair
{
    [Tooltip("連動するスライダー（CharacterBoneControllerと同じスライダーを指定）")]
    public Slider slider;

    /// <summary>
    /// Indexed by the character number given to OnBaseCharacterChanged; a character past the end of
    /// this array gets no adjustment from this pair.
    /// </summary>
    [Tooltip("キャラクター別の補正対象（インデックス=キャラクター番号）")]
    public CharacterClothingAdjustTargetSet[] characterTargets;

    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "服補正設定";
}

/// <summary>
/// スライダー値に連動して服のボーン角度・位置を補正するクラス
/// CharacterBoneControllerの骨角度連動システムと組み合わせて使用
/// </summary>
public class ClothingBoneAdjuster : MonoBehaviour
{
    [Header("補正ペア設定")]
    [SerializeField] private ClothingBoneAdjustPair[] adjustPairs;

    /// <summary>
    /// Selects which entry of each pair's characterTargets is adjusted; before Start finishes it
    /// only records the requested character.
    /// </summary>
    private int currentCharacterIndex = 0;
    private bool isInitialized = false;
    /// <summary>
    /// Starting local position and Euler angles per Transform, captured once in Start; adjustments
    /// and resets always write relative to these, not to the live values.
    /// </summary>
    private System.Collections.Generic.Dictionary<Transform, (Vector3 pos, Vector3 rot)> initialValues
        = new System.Collections.Generic.Dictionary<Transform, (Vector3, Vector3)>();
    /// <summary>
    /// Stored by pair index so OnDestroy can remove exactly the delegate instances that Start
    /// added.
    /// </summary>
    private UnityEngine.Events.UnityAction<float>[] registeredListeners;

    private void Start()
    {
        if (adjustPairs == null || adjustPairs.Length == 0)
            return;

        CacheAllInitialValues();

        registeredListeners = new UnityEngine.Events.UnityAction<float>[adjustPairs.Length];

        for (int i = 0; i < adjustPairs.Length; i++)
        {
            // Copies the loop index, because a lambda capturing i directly would see the loop
            // variable's final value when the slider fires.
            int pairIndex = i;
            ClothingBoneAdjustPair pair = adjustPairs[i];

            if (pair.slider != null)
            {
                UnityEngine.Events.UnityAction<float> listener = (float value) =>
                {
                    OnSliderChanged(pairIndex, value);
                };

                pair.slider.onValueChanged.AddListener(listener);
                registeredListeners[i] = listener;

                // Applies the slider's current value at once so the targets match the UI without
                // waiting for a change event.
                ApplyAdjustment(i, pair.slider.value);
            }
        }

        isInitialized = true;
    }

    /// <summary>
    /// 全キャラクターの補正対象のTransform初期値を登録する
    /// </summary>
    private void CacheAllInitialValues()
    {
        if (adjustPairs == null)
            return;

        for (int i = 0; i < adjustPairs.Length; i++)
        {
            ClothingBoneAdjustPair pair = adjustPairs[i];
            if (pair.characterTargets == null)
                continue;

            foreach (CharacterClothingAdjustTargetSet targetSet in pair.characterTargets)
            {
                if (targetSet?.targets == null)
                    continue;

                foreach (ClothingAdjustTarget target in targetSet.targets)
                {
                    // A Transform listed under several pairs or characters is cached only at its
                    // first occurrence, so all of them share one starting pose.
                    if (target?.target != null && !initialValues.ContainsKey(target.target))
                    {
                        initialValues[target.target] = (target.target.localPosition, target.target.localEulerAngles);
                    }
                }
            }
        }
    }

    private void OnSliderChanged(int pairIndex, float value)
    {
        ApplyAdjustment(pairIndex, value);
    }

    /// <summary>
    /// 指定ペアのスライダー値に基づいて補正を適用する
    /// </summary>
    private void ApplyAdjustment(int pairIndex, float sliderValue)
    {
        if (pairIndex < 0 || pairIndex >= adjustPairs.Length)
            return;

        ClothingBoneAdjustPair pair = adjustPairs[pairIndex];
        // Only the current character's targets are touched; other characters' Transforms keep
        // whatever was last written to them.
        ClothingAdjustTarget[] targets = GetCurrentTargets(pair);
        if (targets == null)
            return;

        foreach (ClothingAdjustTarget target in targets)
        {
            if (target?.target == null)
                continue;

            // Targets absent from the cache are skipped, since the cache is filled only in Start
            // and there is no base pose to build from.
            if (!initialValues.TryGetValue(target.target, out var initial))
                continue;

            // 位置補正
            Vector3 newPos = initial.pos;
            if (target.positionSettings != null)
            {
                foreach (ClothingAdjustAxisSetting setting in target.positionSettings)
                {
                    // Mathf.Lerp clamps the slider value to 0..1; for example minValue -10,
                    // maxValue 20 and slider 0.5 give 5, while slider 1 gives 20. If several
                    // settings name the same axis, the last one in the array wins.
                    float value = Mathf.Lerp(setting.minValue, setting.maxValue, sliderValue);
                    switch (setting.axis)
                    {
                        case BoneAxis.X:
                            newPos.x = value;
                            break;
                        case BoneAxis.Y:
                            newPos.y = value;
                            break;
                        case BoneAxis.Z:
                            newPos.z = value;
                            break;
                    }
                }
            }
            target.target.localPosition = newPos;

            // 角度補正
            Vector3 newRot = initial.rot;
            if (target.rotationSettings != null)
            {
                foreach (ClothingAdjustAxisSetting setting in target.rotationSettings)
                {
                    float value = Mathf.Lerp(setting.minValue, setting.maxValue, sliderValue);
                    switch (setting.axis)
                    {
                        case BoneAxis.X:
                            newRot.x = value;
                            break;
                        case BoneAxis.Y:
                            newRot.y = value;
                            break;
                        case BoneAxis.Z:
                            newRot.z = value;
                            break;
                    }
                }
            }
            // Angles are written as local Euler angles, so a rotation setting replaces that axis
            // outright instead of composing with the cached rotation.
            target.target.localEulerAngles = newRot;
        }
    }

    /// <summary>
    /// ペアの現在キャラクターに対応するターゲット配列を取得する
    /// </summary>
    private ClothingAdjustTarget[] GetCurrentTargets(ClothingBoneAdjustPair pair)
    {
        // Returns null when the current character has no entry in this pair, which turns
        // ApplyAdjustment into a no-op for that pair.
        if (pair.characterTargets == null || currentCharacterIndex >= pair.characterTargets.Length)
            return null;

        return pair.characterTargets[currentCharacterIndex]?.targets;
    }

    /// <summary>
    /// UIのベースキャラクターが変更された時に呼び出す外部公開メソッド
    /// </summary>
    public void OnBaseCharacterChanged(int characterIndex)
    {
        // Before Start has run there is no cache and nothing has been adjusted, so only the index
        // is stored and Start later applies the sliders for it.
        if (!isInitialized)
        {
            currentCharacterIndex = characterIndex;
            return;
        }

        // 旧キャラクターの補正対象をリセット
        ResetTargetsForCharacter(currentCharacterIndex);

        // The reset above must run while currentCharacterIndex still names the outgoing character;
        // swapping these steps would reset the incoming character's targets and leave the old ones
        // adjusted.
        currentCharacterIndex = characterIndex;

        // 新キャラクターの補正値を適用
        if (adjustPairs != null)
        {
            for (int i = 0; i < adjustPairs.Length; i++)
            {
                if (adjustPairs[i].slider != null)
                {
                    ApplyAdjustment(i, adjustPairs[i].slider.value);
                }
            }
        }
    }

    /// <summary>
    /// 指定キャラクターの補正対象をすべてリセットする
    /// </summary>
    private void ResetTargetsForCharacter(int characterIndex)
    {
        if (adjustPairs == null)
            return;

        foreach (ClothingBoneAdjustPair pair in adjustPairs)
        {
            // Checked per pair, so a character present in some pairs and absent from others is
            // still reset wherever it has targets.
            if (pair.characterTargets == null || characterIndex >= pair.characterTargets.Length)
                continue;

            ClothingAdjustTarget[] targets = pair.characterTargets[characterIndex]?.targets;
            if (targets == null)
                continue;

            foreach (ClothingAdjustTarget target in targets)
            {
                if (target?.target != null && initialValues.TryGetValue(target.target, out var initial))
                {
                    target.target.localPosition = initial.pos;
                    target.target.localEulerAngles = initial.rot;
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (adjustPairs == null || registeredListeners == null)
            return;

        for (int i = 0; i < adjustPairs.Length; i++)
        {
            // Pairs that had no slider at Start have a null slot here and are skipped.
            if (adjustPairs[i].slider != null && i < registeredListeners.Length && registeredListeners[i] != null)
            {
                adjustPairs[i].slider.onValueChanged.RemoveListener(registeredListeners[i]);
            }
        }
    }
}
