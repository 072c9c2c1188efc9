/*
 * Links named blend shapes on a character's SkinnedMeshRenderers to UI sliders, with slider values
 * 0–1 mapped to blend shape weights 0–100 in both directions. Start looks up, for each pair, that
 * blend shape's index on each renderer of the current character. It then reads the current weights
 * into the sliders and wires slider changes to write weights to every renderer, while sync buttons
 * re-read the weights. OnBaseCharacterChanged saves the outgoing character's slider values per
 * character index, looks up the indices again for the new character, and restores its saved
 * values, reading them from the meshes on first visit. GetCurrentBlendShapeBaseValues and
 * GetCurrentRenderersPublic hand the slider state and renderers to other components.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// BlendShape値をUI Sliderと双方向でリンクするコントローラー。
/// ペア登録方式: BlendShape名 + スライダー のペアを追加可能。
/// スライダー値(0-1) ↔ BlendShape値(0-100) を自動変換。
/// </summary>
public class FaceBlendShapeController : MonoBehaviour
{
    [Header("対象レンダラー設定")]
    [Tooltip("キャラクター別の表情BlendShapeを持つSkinnedMeshRenderer")]
    [SerializeField] private CharacterRendererSet[] characterRenderers;

    [Header("BlendShape・スライダー ペア設定")]
    [SerializeField] private FaceBlendShapeSliderPair[] sliderPairs;

    [Header("同期ボタン設定")]
    [Tooltip("押すとSkinnedMeshRendererの現在のBlendShape値をスライダーに反映するボタン（複数可）")]
    [SerializeField] private Button[] syncButtons;

    /// <summary>
    /// Starts at 0 and is the key into both characterRenderers and perCharacterSliderValues.
    /// </summary>
    private int currentCharacterIndex;
    /// <summary>
    /// Set only at the very end of Start. If Start returns early it stays false, and
    /// OnBaseCharacterChanged then just records the index.
    /// </summary>
    private bool isInitialized;
    /// <summary>
    /// Saved slider values per character index, each array ordered like sliderPairs.
    /// </summary>
    private Dictionary<int, float[]> perCharacterSliderValues = new Dictionary<int, float[]>();

    /// <summary>
    /// 現在のキャラクターインデックス
    /// </summary>
    public int CurrentCharacterIndex => currentCharacterIndex;

    /// <summary>
    /// Startで初期化（BlendShapeIndexキャッシュ、スライダーイベント登録、初期値同期）
    /// </summary>
    private void Start()
    {
        SkinnedMeshRenderer[] renderers;

        renderers = GetCurrentRenderers();
        // Returning here registers no listeners and leaves isInitialized false.
        if (renderers == null || renderers.Length == 0)
        {
            Debug.LogWarning("[FaceBlendShapeController] 対象レンダラーが設定されていません");
            return;
        }

        if (sliderPairs == null || sliderPairs.Length == 0)
        {
            return;
        }

        // 各ペアのBlendShapeIndexを全レンダラー分キャッシュ
        for (int i = 0; i < sliderPairs.Length; i++)
        {
            var pair = sliderPairs[i];
            // Must run before the sync below, because SyncSlidersFromBlendShape skips any pair
            // whose blendShapeIndices is still null.
            CacheBlendShapeIndices(pair);
        }

        // 初回のみSkinnedMeshRendererから現在値を読み取ってスライダーを初期化
        SyncSlidersFromBlendShape();

        // スライダーのイベントリスナー登録
        for (int i = 0; i < sliderPairs.Length; i++)
        {
            var pair = sliderPairs[i];
            if (pair.slider != null)
            {
                // A per-iteration copy, because every lambda would otherwise share the single loop
                // variable i and see its final value.
                int pairIndex = i;
                pair.slider.onValueChanged.AddListener((value) => OnSliderChanged(pairIndex, value));
            }
        }

        // 同期ボタンのリスナー登録
        if (syncButtons != null)
        {
            foreach (var btn in syncButtons)
            {
                if (btn != null)
                {
                    // The method group builds an equal delegate each time, which lets OnDestroy
                    // remove it with RemoveListener.
                    btn.onClick.AddListener(SyncSlidersFromBlendShape);
                }
            }
        }

        // 初期キャラクターの値を初期化時に保存
        perCharacterSliderValues[currentCharacterIndex] = GetSliderValues();

        isInitialized = true;
    }

    /// <summary>
    /// 現在のキャラクターのレンダラー配列を取得
    /// </summary>
    private SkinnedMeshRenderer[] GetCurrentRenderers()
    {
        // Returns null when no sets are assigned or the index is past the end. Every caller treats
        // null as nothing to do.
        if (characterRenderers == null || currentCharacterIndex >= characterRenderers.Length)
        {
            return null;
        }

        // The selected set's own renderers array may itself be null, and callers check for that
        // too.
        return characterRenderers[currentCharacterIndex].renderers;
    }

    /// <summary>
    /// 現在のレンダラー配列を取得（外部からアクセス用）
    /// </summary>
    public SkinnedMeshRenderer[] GetCurrentRenderersPublic()
    {
        // FacialExpressionController calls this each LateUpdate to get the renderers it writes to.
        return GetCurrentRenderers();
    }

    /// <summary>
    /// 現在のキャラクターのsliderPairsから名前付きbase辞書を生成
    /// キーは各ペアのblendShapeName、値はスライダー値 × 100
    /// 重複名がある場合後勝ち
    /// </summary>
    public Dictionary<string, float> GetCurrentBlendShapeBaseValues()
    {
        // A slider at 0.35 gives an entry of 35 under the pair's blend shape name.
        var result = new Dictionary<string, float>();
        if (sliderPairs == null) return result;
        foreach (var pair in sliderPairs)
        {
            // Pairs with an empty name or no slider are left out of the result entirely.
            if (!string.IsNullOrEmpty(pair.blendShapeName) && pair.slider != null)
            {
                result[pair.blendShapeName] = pair.slider.value * 100f;
            }
        }
        return result;
    }

    /// <summary>
    /// BlendShapeIndex キャッシュ
    /// </summary>
    private void CacheBlendShapeIndices(FaceBlendShapeSliderPair pair)
    {
        // An empty name returns before any lookup, so the pair's existing indices are left
        // untouched.
        if (string.IsNullOrEmpty(pair.blendShapeName))
        {
            return;
        }

        var rnds = GetCurrentRenderers();
        if (rnds == null)
        {
            return;
        }

        // Sized to the current renderer count so that index i refers to renderer i of the current
        // character.
        pair.blendShapeIndices = new int[rnds.Length];
        for (int i = 0; i < rnds.Length; i++)
        {
            if (rnds[i] != null && rnds[i].sharedMesh != null)
            {
                // GetBlendShapeIndex yields -1 when the mesh has no such shape. That -1 makes the
                // read and write loops skip this renderer.
                pair.blendShapeIndices[i] = rnds[i].sharedMesh.GetBlendShapeIndex(pair.blendShapeName);
                if (pair.blendShapeIndices[i] < 0)
                {
                    Debug.LogWarning($"[FaceBlendShapeController] BlendShape '{pair.blendShapeName}' が見つかりません: {rnds[i].name}");
                }
            }
            else
            {
                // A missing renderer or mesh is marked -1 so the loops skip it.
                pair.blendShapeIndices[i] = -1;
            }
        }
    }

    /// <summary>
    /// SkinnedMeshRendererの現在のBlendShape値をスライダーに同期
    /// </summary>
    public void SyncSlidersFromBlendShape()
    {
        var rnds = GetCurrentRenderers();
        if (sliderPairs == null || rnds == null || rnds.Length == 0)
        {
            return;
        }

        for (int i = 0; i < sliderPairs.Length; i++)
        {
            var pair = sliderPairs[i];
            // Pairs never cached, such as those with an empty name, have no indices to read
            // through.
            if (pair.slider == null || pair.blendShapeIndices == null)
            {
                continue;
            }

            // 最初に有効なレンダラーから値を読み取る
            for (int r = 0; r < rnds.Length; r++)
            {
                // Reads from the first renderer where the shape exists and ignores the others.
                if (rnds[r] != null && pair.blendShapeIndices[r] >= 0)
                {
                    float blendValue = rnds[r].GetBlendShapeWeight(pair.blendShapeIndices[r]);
                    // A weight of 40 becomes a slider value of 0.4.
                    float sliderValue = blendValue / 100f;
                    // SetValueWithoutNotify keeps onValueChanged silent, so reading the value does
                    // not write it straight back to the meshes.
                    pair.slider.SetValueWithoutNotify(sliderValue);
                    break; // 最初の有効なレンダラー値を採用
                }
            }
        }
    }

    /// <summary>
    /// スライダー値変更時のハンドラ
    /// </summary>
    private void OnSliderChanged(int pairIndex, float sliderValue)
    {
        // Reached through the listener added in Start.
        ApplyBlendShapeValue(pairIndex, sliderValue);
    }

    /// <summary>
    /// BlendShape値を適用（指定ペア、すべてのレンダラーに同じ値を適用）
    /// </summary>
    private void ApplyBlendShapeValue(int pairIndex, float sliderValue)
    {
        // Guards against an index outside the pair list.
        if (pairIndex < 0 || pairIndex >= sliderPairs.Length)
        {
            return;
        }

        var pair = sliderPairs[pairIndex];
        if (pair.blendShapeIndices == null)
        {
            return;
        }

        // A slider value of 0.4 becomes a weight of 40, applied identically to every renderer.
        float blendValue = sliderValue * 100f;
        var rnds = GetCurrentRenderers();
        if (rnds == null)
        {
            return;
        }

        for (int i = 0; i < rnds.Length; i++)
        {
            // The length check covers a renderer list that grew after the indices were cached.
            if (i < pair.blendShapeIndices.Length && rnds[i] != null && pair.blendShapeIndices[i] >= 0)
            {
                rnds[i].SetBlendShapeWeight(pair.blendShapeIndices[i], blendValue);
            }
        }
    }

    /// <summary>
    /// ベースキャラクター変更時のコールバック（BaseCharacterSwitcherから呼ばれる）
    /// </summary>
    public void OnBaseCharacterChanged(int characterIndex)
    {
        // Before Start there are no cached indices or saved values yet, so Start later uses this
        // index when it caches and saves.
        if (!isInitialized)
        {
            // Start前はインデックスだけ記録
            currentCharacterIndex = characterIndex;
            return;
        }

        // sliderPairsがnullの場合は処理をスキップ
        if (sliderPairs == null)
        {
            return;
        }

        // 現在のキャラクターのスライダー値を保存
        perCharacterSliderValues[currentCharacterIndex] = GetSliderValues();

        // キャラクターインデックス更新
        currentCharacterIndex = characterIndex;

        // 各ペアのBlendShapeIndexキャッシュを再計算
        for (int i = 0; i < sliderPairs.Length; i++)
        {
            // Indices depend on the new character's meshes and must be rebuilt before any read or
            // write.
            CacheBlendShapeIndices(sliderPairs[i]);
        }

        // 保存済みスライダー値がなければSkinnedMeshRendererから読み込んで保存
        if (!perCharacterSliderValues.TryGetValue(characterIndex, out var values))
        {
            // On first visit, the new character's current mesh weights become its starting slider
            // values and are saved.
            SyncSlidersFromBlendShape();
            values = GetSliderValues();
            perCharacterSliderValues[characterIndex] = values;
        }

        // スライダー値を適用 + BlendShape反映
        for (int i = 0; i < sliderPairs.Length; i++)
        {
            if (sliderPairs[i].slider != null)
            {
                // If the saved array is shorter than the pair list, the missing pairs get 0.
                var v = i < values.Length ? values[i] : 0f;
                sliderPairs[i].slider.SetValueWithoutNotify(v);
                // The slider was set without notify, so the weight is pushed to the meshes
                // explicitly here.
                ApplyBlendShapeValue(i, v);
            }
        }
    }

    /// <summary>
    /// 現在のスライダー値配列を取得
    /// </summary>
    public float[] GetSliderValues()
    {
        if (sliderPairs == null)
        {
            return new float[0];
        }

        // The result is ordered like sliderPairs, and a pair without a slider contributes 0.
        float[] values = new float[sliderPairs.Length];
        for (int i = 0; i < sliderPairs.Length; i++)
        {
            values[i] = sliderPairs[i].slider != null ? sliderPairs[i].slider.value : 0f;
        }
        return values;
    }

    /// <summary>
    /// スライダー値を配列で設定（セーブデータからの復元用）
    /// </summary>
    public void SetSliderValues(float[] values)
    {
        if (sliderPairs == null || values == null)
        {
            return;
        }

        int count = Mathf.Min(sliderPairs.Length, values.Length);
        for (int i = 0; i < count; i++)
        {
            if (sliderPairs[i].slider != null)
            {
                // Assigning value fires onValueChanged when the value differs, so the listener
                // also writes the new weight to the meshes.
                sliderPairs[i].slider.value = values[i];
            }
        }
    }

    /// <summary>
    /// 全ペアのスライダーを0にリセット
    /// </summary>
    public void ResetAll()
    {
        if (sliderPairs == null)
        {
            return;
        }

        for (int i = 0; i < sliderPairs.Length; i++)
        {
            if (sliderPairs[i].slider != null)
            {
                // Goes through the slider listener, so the meshes are set to weight 0 as well.
                sliderPairs[i].slider.value = 0f;
            }
        }
    }

    /// <summary>
    /// 指定ペアのスライダーを0にリセット
    /// </summary>
    public void ResetSlider(int pairIndex)
    {
        // Out-of-range indices are ignored.
        if (pairIndex < 0 || pairIndex >= sliderPairs.Length)
        {
            return;
        }

        if (sliderPairs[pairIndex].slider != null)
        {
            sliderPairs[pairIndex].slider.value = 0f;
        }
    }

    /// <summary>
    /// OnDestroyでリスナー解除
    /// </summary>
    private void OnDestroy()
    {
        // スライダーリスナー解除
        if (sliderPairs != null)
        {
            for (int i = 0; i < sliderPairs.Length; i++)
            {
                if (sliderPairs[i].slider != null)
                {
                    // Removes every runtime listener on the slider, including the ones added in
                    // Start.
                    sliderPairs[i].slider.onValueChanged.RemoveAllListeners();
                }
            }
        }

        // 同期ボタンリスナー解除
        if (syncButtons != null)
        {
            foreach (var btn in syncButtons)
            {
                if (btn != null)
                {
                    // Delegates made from the same method on the same instance compare equal, so
                    // this removes the listener added in Start.
                    btn.onClick.RemoveListener(SyncSlidersFromBlendShape);
                }
            }
        }

    }
}
