/*
 * Layers expression presets on top of the slider-driven blend shape weights of a
 * FaceBlendShapeController, once per LateUpdate. SetExpression moves the active preset into a
 * previous slot that fades out while the new preset fades in, and UpdateWeights moves each weight
 * at its own rate of 1/duration per second. Each frame it composes a value for every named base
 * value from the slider controller, then for any preset delta or registered managed name without a
 * base value. Each value is the base plus weighted additive deltas, blended toward weighted
 * override targets, clamped to 0–100 and written to every current renderer. Blend shape indices
 * are cached by name and dropped when the slider controller's character index changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 表情プリセットをFaceBlendShapeControllerのスライダー値・BlendShape値に
/// 加算適用する。キャラクター切替時にはBlendShapeキャッシュを再計算。
/// </summary>
public class FacialExpressionController : MonoBehaviour
{
    [Header("参照設定")]
    [Tooltip("キャラクリエイトの表情コントローラー（base値取得元）")]
    [SerializeField] private FaceBlendShapeController faceBlendShapeController;

    [Header("遷移設定")]
    [Tooltip("表情遷移のデフォルト所要時間（秒）")]
    [SerializeField] private float defaultTransitionDuration = 0.3f;

    /// <summary>
    /// The preset fading in or fully applied, with its weight running from 0 to 1.
    /// </summary>
    private FacialExpressionPreset currentPreset;
    /// <summary>
    /// The preset that is fading out. It is set to null once its weight reaches 0.
    /// </summary>
    private FacialExpressionPreset previousPreset;
    private float currentWeight;
    private float previousWeight;
    /// <summary>
    /// Units of weight per second. Zero means this weight is not moving.
    /// </summary>
    private float transitionSpeed;
    private float previousFadeSpeed;

    // BlendShapeIndexキャッシュ（キャラクター切替時にクリア）
    private Dictionary<string, int[]> blendShapeIndexCache = new Dictionary<string, int[]>();
    /// <summary>
    /// Names that are recomposed every frame even with no preset active, so they return to their
    /// base value, or to 0 when they have none.
    /// </summary>
    private readonly HashSet<string> managedBlendShapeNames = new HashSet<string>();
    /// <summary>
    /// Starts at -1 so the first EnsureCache always records the real index.
    /// </summary>
    private int cachedCharacterIndex = -1;

    public FacialExpressionPreset CurrentPreset => currentPreset;
    public float CurrentWeight => currentWeight;
    /// <summary>
    /// True while either fade is still running.
    /// </summary>
    public bool IsTransitioning => transitionSpeed > 0f || previousFadeSpeed > 0f;

    /// <summary>
    /// 表情を遷移付きで適用（duration &lt; 0 はデフォルト値）
    /// </summary>
    public void SetExpression(FacialExpressionPreset preset, float duration = -1f)
    {
        // Zero is allowed and later turns into an instant change through float.MaxValue.
        if (duration < 0f)
        {
            duration = defaultTransitionDuration;
        }

        // Selecting the active preset again does nothing, so the fade-in is not restarted.
        // Clearing while nothing is set also stops here.
        if (preset == currentPreset)
        {
            return;
        }

        // 現在表情を「前表情」へ退避してフェードアウト開始
        if (currentPreset != null && currentWeight > 0f)
        {
            // Overwrites the previous slot, so any older preset still fading is dropped at once.
            previousPreset = currentPreset;
            previousWeight = currentWeight;
            // The fade starts from the current weight. With duration 0.3 the speed is about 3.33
            // per second, so a weight of 0.6 reaches 0 in 0.18 s.
            previousFadeSpeed = duration > 0f ? 1f / duration : float.MaxValue;
        }

        currentPreset = preset;

        if (preset != null)
        {
            currentWeight = 0f; // フェードインで徐々に上げる
            // With float.MaxValue, MoveTowards reaches 1 in the next frame.
            transitionSpeed = duration > 0f ? 1f / duration : float.MaxValue;
        }
        else
        {
            // A cleared current slot contributes nothing, and the visible fade-out is carried by
            // the previous slot.
            currentWeight = 0f;
            transitionSpeed = 0f;
        }
    }

    /// <summary>
    /// 表情を遷移なしで即座に適用
    /// </summary>
    public void SetExpressionImmediate(FacialExpressionPreset preset)
    {
        // Drops any fade in progress, so the change shows up in the next LateUpdate with no
        // blending.
        previousPreset = null;
        previousWeight = 0f;
        previousFadeSpeed = 0f;
        currentPreset = preset;
        currentWeight = preset != null ? 1f : 0f;
        transitionSpeed = 0f;
    }

    /// <summary>
    /// 表情をクリア => null に遷移（遷移付き）
    /// </summary>
    public void ClearExpression(float duration = -1f)
    {
        SetExpression(null, duration);
    }

    /// <summary>
    /// 表情を即時クリア
    /// </summary>
    public void ClearExpressionImmediate()
    {
        SetExpressionImmediate(null);
    }

    /// <summary>
    /// 表情制御対象のBlendShape名を登録（表情解除後もbase値へ戻すため）
    /// </summary>
    public void RegisterManagedBlendShapes(IEnumerable<string> blendShapeNames)
    {
        // Names are only added. A set keeps duplicates out, and ClearManagedBlendShapes is the
        // only way to remove them.
        if (blendShapeNames == null) return;
        foreach (var name in blendShapeNames)
        {
            if (string.IsNullOrEmpty(name)) continue;
            managedBlendShapeNames.Add(name);
        }
    }

    /// <summary>
    /// 登録したBlendShape名のリストをクリアする
    /// </summary>
    public void ClearManagedBlendShapes()
    {
        managedBlendShapeNames.Clear();
    }

    /// <summary>
    /// 遷移中の重み更新＋合成値をSkinnedMeshRendererへ反映
    /// </summary>
    private void LateUpdate()
    {
        // With no slider controller there are no base values or renderers to work with.
        if (faceBlendShapeController == null)
        {
            return;
        }

        // Weights are advanced first so the flags below reflect this frame's values.
        UpdateWeights();

        bool hasCurrent = currentPreset != null && currentWeight > 0f;
        bool hasPrevious = previousPreset != null && previousWeight > 0f;  // 消失判定
        // Managed names keep the pass running after a fade ends, so those shapes get written back
        // to their base value.
        bool hasManagedTargets = managedBlendShapeNames.Count > 0;

        // 表情（現在・前表情）もリセット直後のクリア対象もない場合は何もしない
        if (!hasCurrent && !hasPrevious && !hasManagedTargets)
        {
            return;
        }

        // Must run before any write so that cached indices belong to the current character's
        // meshes.
        EnsureCache();

        var renderers = faceBlendShapeController.GetCurrentRenderersPublic();
        if (renderers == null || renderers.Length == 0)
        {
            return;
        }

        // キャラ固有スライダーのbase値辞書をCompositionに渡す
        var baseValues = faceBlendShapeController.GetCurrentBlendShapeBaseValues();

        // Composition: 全キー（キャラ固有スライダー分）に合成値を適用（クランプ含む）
        foreach (var kvp in baseValues)
        {
            // Every slider-backed shape is rewritten each frame, whether or not a preset touches
            // it.
            string blendShapeName = kvp.Key;
            float baseValue = kvp.Value;

            float finalValue = ComposeFinalValue(
                blendShapeName, baseValue, hasPrevious, hasCurrent);
            // Presets can push past the valid range, so the result is clamped to 0–100 before
            // writing.
            ApplyBlendShapeToRenderers(
                renderers, blendShapeName, Mathf.Clamp(finalValue, 0f, 100f));
        }

        // base値に存在しないDelta名（外部登録分含む）を補完
        ApplyNonBaseDeltas(renderers, baseValues, hasPrevious, hasCurrent);
    }

    /// <summary>
    /// 1つのBlendShapeに対する合成ロジック
    /// Pass1: Additive（前・現在、個別weight乗算）
    /// Pass2: Override（前・現在、weightで正規化した目標値へ線形補間）
    /// </summary>
    private float ComposeFinalValue(string blendShapeName, float baseValue,
        bool hasPrev, bool hasCurr)
    {
        // --- Pass 1: Additive処理 ---
        float deltaSum = 0f;
        // Additive worked example: base 20, a previous delta of +30 at weight 0.4 and a current
        // delta of +10 at weight 0.6 give 20 + 12 + 6 = 38.
        if (hasPrev)
        {
            deltaSum += GetDeltaForBlendShape(previousPreset, blendShapeName, BlendShapeBlendMode.Additive)
                       * previousWeight;
        }
        if (hasCurr)
        {
            deltaSum += GetDeltaForBlendShape(currentPreset, blendShapeName, BlendShapeBlendMode.Additive)
                       * currentWeight;
        }
        float addResult = baseValue + deltaSum;

        // --- Pass 2: Override処理 ---
        float prevOvTarget = 0f, currOvTarget = 0f;
        // Each preset is checked only for a delta in Override mode. The bool tells an override of
        // 0 apart from no override.
        bool prevOverride = hasPrev && TryGetDelta(
            previousPreset, blendShapeName, BlendShapeBlendMode.Override, out prevOvTarget);
        bool currOverride = hasCurr && TryGetDelta(
            currentPreset, blendShapeName, BlendShapeBlendMode.Override, out currOvTarget);

        if (!prevOverride && !currOverride)
        {
            // Override非関連 → Pass1結果のみ
            return addResult;
        }

        // 分母正規化
        float prevW = prevOverride ? previousWeight : 0f;
        // A slot contributes override weight only when it actually overrides this name.
        float currW = currOverride ? currentWeight : 0f;
        float totalOvWeight = prevW + currW;

        if (totalOvWeight <= 0f)
        {
            return addResult;
        }

        float overrideSum = 0f;
        if (prevOverride)
        {
            overrideSum += prevOvTarget * prevW;
        }
        if (currOverride)
        {
            overrideSum += currOvTarget * currW;
        }
        // A weighted mean of the targets. An 80 at 0.4 and a 20 at 0.6 give (32 + 12) / 1.0 = 44.
        float overrideTarget = overrideSum / totalOvWeight;
        // During a crossfade the two weights can sum past 1, so Clamp01 caps the blend factor.
        // With only a current target of 50 at weight 0.5 and an additive result of 10, the result
        // is 30.
        float lerpWeight = Mathf.Clamp01(totalOvWeight);

        float finalResult = Mathf.Lerp(addResult, overrideTarget, lerpWeight);

        return finalResult;
    }

    /// <summary>
    /// base値辞書に存在しないDelta名（外部登録分含む）を補完してSetBlendShapeWeight
    /// </summary>
    private void ApplyNonBaseDeltas(SkinnedMeshRenderer[] renderers,
        Dictionary<string, float> baseValues,
        bool hasPrev, bool hasCurr)
    {
        // Makes sure each name is written at most once per frame across the previous, current and
        // managed passes.
        var deltaAppliedSet = new HashSet<string>();
        if (hasPrev && previousPreset != null && previousPreset.deltas != null)
        {
            for (int i = 0; i < previousPreset.deltas.Length; i++)
            {
                var d = previousPreset.deltas[i];
                if (d == null || string.IsNullOrEmpty(d.blendShapeName)) continue;
                // Names with a base value were already written in LateUpdate's first loop.
                if (baseValues.ContainsKey(d.blendShapeName)) continue;
                if (!deltaAppliedSet.Add(d.blendShapeName)) continue;

                // Shapes without a slider compose from a base of 0.
                float finalValue = ComposeFinalValue(d.blendShapeName, 0f,
                    hasPrev, hasCurr);
                ApplyBlendShapeToRenderers(renderers, d.blendShapeName,
                    Mathf.Clamp(finalValue, 0f, 100f));
            }
        }
        if (hasCurr && currentPreset != null && currentPreset.deltas != null)
        {
            for (int i = 0; i < currentPreset.deltas.Length; i++)
            {
                var d = currentPreset.deltas[i];
                if (d == null || string.IsNullOrEmpty(d.blendShapeName)) continue;
                if (baseValues.ContainsKey(d.blendShapeName)) continue;
                if (!deltaAppliedSet.Add(d.blendShapeName)) continue;

                float finalValue = ComposeFinalValue(d.blendShapeName, 0f,
                    hasPrev, hasCurr);
                ApplyBlendShapeToRenderers(renderers, d.blendShapeName,
                    Mathf.Clamp(finalValue, 0f, 100f));
            }
        }

        // 表情リセット直後のフレームにも、base値に存在しない管理対象BlendShapeは0クリアする
        // （deltaセットはクリア済みpresetを含まないため、登録名ベースで適用）
        if (managedBlendShapeNames.Count > 0)
        {
            // After a preset is cleared, its names are in neither slot, so this pass is what
            // brings them back down.
            foreach (var name in managedBlendShapeNames)
            {
                if (string.IsNullOrEmpty(name)) continue;
                if (baseValues.ContainsKey(name)) continue;
                if (!deltaAppliedSet.Add(name)) continue;

                // With no preset active the composition returns 0, so the shape is set to 0.
                float finalValue = ComposeFinalValue(name, 0f, hasPrev, hasCurr);
                ApplyBlendShapeToRenderers(renderers, name,
                    Mathf.Clamp(finalValue, 0f, 100f));
            }
        }
    }

    /// <summary>
    /// 重み更新（前・現在を個別に進行。previousフェード完了でnull化）
    /// </summary>
    private void UpdateWeights()
    {
        float dt = Time.deltaTime;

        // MoveTowards stops exactly at 1. With duration 0.3 and a 0.016 s frame, each step is
        // about 0.053.
        if (transitionSpeed > 0f && currentWeight < 1f)
        {
            currentWeight = Mathf.MoveTowards(currentWeight, 1f, transitionSpeed * dt);
            if (currentWeight >= 1f)
            {
                // Stopping the speed makes IsTransitioning false once the fade-in completes.
                transitionSpeed = 0f;
            }
        }

        if (previousFadeSpeed > 0f && previousWeight > 0f)
        {
            previousWeight = Mathf.MoveTowards(previousWeight, 0f, previousFadeSpeed * dt);
            if (previousWeight <= 0f)
            {
                // Releasing the preset makes hasPrevious false in later frames.
                previousPreset = null;
                previousFadeSpeed = 0f;
            }
        }
    }

    /// <summary>
    /// キャラクター切替チェック → キャッシュクリア
    /// </summary>
    private void EnsureCache()
    {
        // The cache is keyed only by name, so it must be emptied whenever the character, and with
        // it the renderer set, changes.
        int charIndex = faceBlendShapeController.CurrentCharacterIndex;
        if (charIndex != cachedCharacterIndex)
        {
            blendShapeIndexCache.Clear();
            cachedCharacterIndex = charIndex;
        }
    }

    /// <summary>
    /// プリセットから指定BlendShapeの指定modeのdeltaValueを返す（見つからなければ0）
    /// </summary>
    private float GetDeltaForBlendShape(
        FacialExpressionPreset preset, string blendShapeName, BlendShapeBlendMode mode)
    {
        // Returns the first delta that matches both name and mode, so one name can carry separate
        // Additive and Override entries.
        if (preset == null || preset.deltas == null)
        {
            return 0f;
        }
        for (int i = 0; i < preset.deltas.Length; i++)
        {
            var d = preset.deltas[i];
            if (d != null && d.mode == mode && d.blendShapeName == blendShapeName)
            {
                return d.deltaValue;
            }
        }
        return 0f;
    }

    private bool TryGetDelta(FacialExpressionPreset preset, string blendShapeName,
        BlendShapeBlendMode mode, out float value)
    {
        value = 0f;
        if (preset == null || preset.deltas == null)
        {
            return false;
        }
        for (int i = 0; i < preset.deltas.Length; i++)
        {
            var d = preset.deltas[i];
            if (d != null && d.mode == mode && d.blendShapeName == blendShapeName)
            {
                value = d.deltaValue;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// BlendShapeIndexをキャッシュから取得（なければ作る）して全レンダラーに適用
    /// </summary>
    private void ApplyBlendShapeToRenderers(SkinnedMeshRenderer[] renderers, string blendShapeName, float value)
    {
        // A cache miss looks up the index on each renderer once. Later frames reuse the stored
        // array until EnsureCache clears it.
        if (!blendShapeIndexCache.TryGetValue(blendShapeName, out int[] indices))
        {
            indices = new int[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] != null && renderers[i].sharedMesh != null)
                {
                    indices[i] = renderers[i].sharedMesh.GetBlendShapeIndex(blendShapeName);
                }
                else
                {
                    indices[i] = -1; // null: 無効indexでスキップ
                }
            }
            blendShapeIndexCache[blendShapeName] = indices;
        }

        for (int i = 0; i < renderers.Length; i++)
        {
            // The length check covers a renderer list that grew after this name was cached.
            if (i < indices.Length && indices[i] >= 0 && renderers[i] != null)
            {
                renderers[i].SetBlendShapeWeight(indices[i], value);
            }
        }
    }
}
