/*
 * Drives blend shape weights on SkinnedMeshRenderers from UI sliders, one slider per pair, where
 * each pair keeps a separate renderer list for each base character. Start caches the blend shape
 * index on every renderer of the current character, wires the sliders and applies their current
 * values. OnBaseCharacterChanged stores the outgoing character's slider values, recaches indices
 * for the new character and restores its stored values, or zeros on a first visit. Calls that
 * arrive before Start only record the index, so Start builds its cache for that character.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// キャラクター別のレンダラー設定
/// </summary>
[System.Serializable]
public class CharacterRendererSet
{
    /// <summary>
    /// Null entries are skipped both when caching indices and when applying weights.
    /// </summary>
    [Tooltip("対象のSkinnedMeshRenderer（複数可）")]
    public SkinnedMeshRenderer[] renderers;
}

/// <summary>
/// スライダーとBlendShapeのペア
/// </summary>
[System.Serializable]
public class BlendShapeSliderPair
{
    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "BlendShape設定";

    [Tooltip("制御するUIスライダー")]
    public Slider slider;

    /// <summary>
    /// Looked up by name on each renderer's sharedMesh; an empty name means no indices are cached
    /// for the pair.
    /// </summary>
    [Tooltip("操作するBlendShape名")]
    public string blendShapeName;

    /// <summary>
    /// A character index at or past this array's length leaves the pair doing nothing for that
    /// character.
    /// </summary>
    [Tooltip("キャラクター別の対象レンダラー（インデックス=キャラクター番号）")]
    public CharacterRendererSet[] characterRenderers;

    /// <summary>
    /// キャッシュ用のBlendShapeインデックス（characterRendererと同じインデックス順）
    /// </summary>
    [System.NonSerialized]
    public int[] blendShapeIndices;
}

/// <summary>
/// スライダーでBlendShapeをリアルタイムに操作するコントローラー
/// </summary>
public class BodyBlendShapeController : MonoBehaviour
{
    [Header("BlendShape・スライダー ペア設定")]
    [SerializeField] private BlendShapeSliderPair[] sliderPairs;

    // キャラクター別のスライダー値を保持
    private Dictionary<int, float[]> perCharacterSliderValues = new Dictionary<int, float[]>();
    /// <summary>
    /// Set by OnBaseCharacterChanged; it selects which renderer set every cache and apply step
    /// uses.
    /// </summary>
    private int currentCharacterIndex = 0;
    /// <summary>
    /// Becomes true at the end of Start; before that, character changes only record the index.
    /// </summary>
    private bool isInitialized = false;

    private void Start()
    {
        if (sliderPairs == null || sliderPairs.Length == 0)
        {
            return;
        }

        // 各ペアのBlendShapeインデックスをキャッシュ
        for (int i = 0; i < sliderPairs.Length; i++)
        {
            BlendShapeSliderPair pair = sliderPairs[i];
            // Indices are cached before the first apply, because ApplyBlendShapeValue returns when
            // blendShapeIndices is null.
            CacheBlendShapeIndices(pair);

            // スライダーのイベント登録
            if (pair.slider != null)
            {
                int pairIndex = i;
                pair.slider.onValueChanged.AddListener(value => OnSliderChanged(pairIndex, value));

                // 初期値を適用
                ApplyBlendShapeValue(pairIndex, pair.slider.value);
            }
        }

        // 初期キャラクターのスライダー値を保存
        perCharacterSliderValues[currentCharacterIndex] = GetSliderValues();
        // From here on, OnBaseCharacterChanged saves and restores values instead of only recording
        // the index.
        isInitialized = true;
    }

    /// <summary>
    /// BlendShapeのインデックスをキャッシュ
    /// </summary>
    private void CacheBlendShapeIndices(BlendShapeSliderPair pair)
    {
        // When the current character has no renderer set, no new indices are cached and applying
        // values for this pair does nothing.
        if (pair.characterRenderers == null ||
            currentCharacterIndex >= pair.characterRenderers.Length)
        {
            return;
        }

        SkinnedMeshRenderer[] renderers = pair.characterRenderers[currentCharacterIndex].renderers;
        if (renderers == null || string.IsNullOrEmpty(pair.blendShapeName)) return;

        // One index per renderer in the same order; -1 marks a null renderer or mesh, or a name
        // the mesh does not contain, and is skipped when applying.
        pair.blendShapeIndices = new int[renderers.Length];
        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i] != null && renderers[i].sharedMesh != null)
            {
                pair.blendShapeIndices[i] = renderers[i].sharedMesh.GetBlendShapeIndex(pair.blendShapeName);
                if (pair.blendShapeIndices[i] < 0)
                {
                    Debug.LogWarning($"[BodyBlendShapeController] BlendShape '{pair.blendShapeName}' が見つかりません: {renderers[i].name}");
                }
            }
            else
            {
                pair.blendShapeIndices[i] = -1;
            }
        }
    }

    /// <summary>
    /// スライダー値変更時のコールバック
    /// </summary>
    private void OnSliderChanged(int pairIndex, float sliderValue)
    {
        ApplyBlendShapeValue(pairIndex, sliderValue);
    }

    /// <summary>
    /// スライダー値をBlendShape weightに変換して適用
    /// 0〜1 のスライダー値を 0〜100 の weight に変換
    /// </summary>
    private void ApplyBlendShapeValue(int pairIndex, float sliderValue)
    {
        // Guards against indices outside the pair array.
        if (pairIndex < 0 || pairIndex >= sliderPairs.Length) return;

        BlendShapeSliderPair pair = sliderPairs[pairIndex];

        if (pair.characterRenderers == null ||
            currentCharacterIndex >= pair.characterRenderers.Length)
        {
            return;
        }

        SkinnedMeshRenderer[] renderers = pair.characterRenderers[currentCharacterIndex].renderers;
        if (renderers == null || pair.blendShapeIndices == null) return;

        // 0〜1 → 0〜100 に変換
        float weight = sliderValue * 100f;

        for (int i = 0; i < renderers.Length; i++)
        {
            // Also checks i against the cached length, in case the renderer array holds more
            // entries than were cached; for example, a slider value of 0.35 sets weight 35 on
            // every valid renderer.
            if (i < pair.blendShapeIndices.Length && renderers[i] != null && pair.blendShapeIndices[i] >= 0)
            {
                renderers[i].SetBlendShapeWeight(pair.blendShapeIndices[i], weight);
            }
        }
    }

    /// <summary>
    /// ベースキャラクター切替時にスライダー状態を切り替え
    /// </summary>
    public void OnBaseCharacterChanged(int characterIndex)
    {
        // Before Start only the index is stored, so Start caches and saves against the character
        // chosen first.
        if (!isInitialized)
        {
            currentCharacterIndex = characterIndex;
            return;
        }

        if (sliderPairs == null) return;

        // 現在のキャラクターのスライダー値を保存
        perCharacterSliderValues[currentCharacterIndex] = GetSliderValues();

        // 新キャラクターに切替
        currentCharacterIndex = characterIndex;

        // 全ペアのBlendShapeインデックスを再キャッシュ
        for (int i = 0; i < sliderPairs.Length; i++)
        {
            CacheBlendShapeIndices(sliderPairs[i]);
        }

        // 保存済みの値があれば復元、なければゼロ初期化
        float[] savedValues;
        // A character seen for the first time gets all zeros, e.g. [0, 0, 0] for three pairs.
        if (!perCharacterSliderValues.TryGetValue(characterIndex, out savedValues))
        {
            savedValues = new float[sliderPairs.Length];
        }

        for (int i = 0; i < sliderPairs.Length; i++)
        {
            if (sliderPairs[i].slider != null)
            {
                float val = i < savedValues.Length ? savedValues[i] : 0f;
                // SetValueWithoutNotify keeps the listener from firing, so the weight is applied
                // once, explicitly, with the freshly cached indices.
                sliderPairs[i].slider.SetValueWithoutNotify(val);
                ApplyBlendShapeValue(i, val);
            }
        }
    }

    /// <summary>
    /// 全スライダーの現在値を取得（リセット用）
    /// </summary>
    public float[] GetSliderValues()
    {
        // Used both for per-character saving and by callers that want a snapshot.
        if (sliderPairs == null) return new float[0];

        float[] values = new float[sliderPairs.Length];
        for (int i = 0; i < sliderPairs.Length; i++)
        {
            // A pair without a slider is reported as 0.
            values[i] = sliderPairs[i].slider != null ? sliderPairs[i].slider.value : 0f;
        }
        return values;
    }

    /// <summary>
    /// スライダー値をプログラムから設定
    /// </summary>
    public void SetSliderValues(float[] values)
    {
        if (sliderPairs == null || values == null) return;

        // Only the shorter length is used: extra values are ignored and extra pairs keep their
        // sliders; assigning slider.value fires the slider's listener, which applies the weight
        // when the value changes.
        int count = Mathf.Min(sliderPairs.Length, values.Length);
        for (int i = 0; i < count; i++)
        {
            if (sliderPairs[i].slider != null)
            {
                sliderPairs[i].slider.value = values[i];
            }
        }
    }

    /// <summary>
    /// 全スライダーをデフォルト値にリセット
    /// </summary>
    public void ResetAll()
    {
        if (sliderPairs == null) return;

        foreach (BlendShapeSliderPair pair in sliderPairs)
        {
            if (pair.slider != null)
            {
                // Goes through the slider, so the listener sets each weight to 0.
                pair.slider.value = 0f;
            }
        }
    }

    /// <summary>
    /// 特定のペアのスライダーをデフォルト値にリセット
    /// </summary>
    public void ResetSlider(int pairIndex)
    {
        // Same route as ResetAll, for one pair only.
        if (pairIndex < 0 || pairIndex >= sliderPairs.Length) return;

        if (sliderPairs[pairIndex].slider != null)
        {
            sliderPairs[pairIndex].slider.value = 0f;
        }
    }

    /// <summary>
    /// Removes all runtime listeners from each pair's slider when this component is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (sliderPairs == null) return;

        foreach (BlendShapeSliderPair pair in sliderPairs)
        {
            if (pair.slider != null)
            {
                pair.slider.onValueChanged.RemoveAllListeners();
            }
        }
    }
}
