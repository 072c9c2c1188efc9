/*
 * Swaps the texture in the _Main2ndTex slot of a character's eye materials, with one UI button per
 * texture option. Start gives each renderer of the current character its own material copy,
 * keeping the shared originals, wires each button to SetTexture and applies the clamped default
 * option. The copies are exposed through MaterialInstances so the color changers write into the
 * same materials. On a character switch the selected index is saved, the old copies are destroyed
 * after the shared materials are restored, new copies are built for the incoming character's
 * renderers and its saved or default texture is applied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 目のテクスチャ選択肢の設定
/// </summary>
[System.Serializable]
public class EyeTextureOption
{
    [Tooltip("このテクスチャに切り替えるUIボタン")]
    public Button button;

    [Tooltip("目のテクスチャ")]
    public Texture2D texture;

    [Tooltip("表示名（識別用）")]
    public string optionName = "目テクスチャ";
}

/// <summary>
/// キャラクター別の目のレンダラーセット
/// </summary>
[System.Serializable]
public class CharacterEyeRendererSet
{
    [Tooltip("目のテクスチャを持つRenderer（複数可）")]
    public Renderer[] renderers;
}

/// <summary>
/// 目のテクスチャを切り替えるクラス
/// 2枚目のテクスチャを上書きして目の見た目を変更する
/// </summary>
public class EyeTextureSwitcher : MonoBehaviour
{
    [Header("対象レンダラー設定")]
    [Tooltip("キャラクター別の目のテクスチャを持つRenderer")]
    [SerializeField] private CharacterEyeRendererSet[] characterRenderers;

    [Header("テクスチャ設定")]
    [Tooltip("選択可能な目のテクスチャリスト（ボタンとペア）")]
    [SerializeField] private EyeTextureOption[] eyeTextureOptions;

    [Header("初期設定")]
    [Tooltip("初期選択するテクスチャのインデックス")]
    [SerializeField] private int defaultIndex = 0;

    private const string Main2ndTexProperty = "_Main2ndTex";

    private int currentIndex = 0;
    private int currentCharacterIndex = 0;
    private Dictionary<int, int> perCharacterTextureIndex = new Dictionary<int, int>();
    /// <summary>
    /// Created by CreateMaterialInstances and owned here; other components only read them and must
    /// not hold on to them across a character switch, because they are destroyed then.
    /// </summary>
    private Material[] materialInstances;
    /// <summary>
    /// Shared materials saved per renderer index so DestroyMaterialInstances can put them back
    /// before destroying the copies.
    /// </summary>
    private Material[] originalSharedMaterials;
    private bool isInitialized = false;

    /// <summary>
    /// マテリアルインスタンスを共有する他のコンポーネント用
    /// </summary>
    public Material[] MaterialInstances
    {
        get { return materialInstances; }
    }

    /// <summary>
    /// 現在のテクスチャインデックスを取得する
    /// </summary>
    public int CurrentIndex
    {
        get { return currentIndex; }
    }

    /// <summary>
    /// テクスチャ選択肢の数を取得する
    /// </summary>
    public int OptionCount
    {
        get { return eyeTextureOptions != null ? eyeTextureOptions.Length : 0; }
    }

    private void Start()
    {
        Renderer[] renderers = GetCurrentRenderers();
        // Without renderers for the starting character, Start returns before wiring any button,
        // and isInitialized stays false.
        if (renderers == null || renderers.Length == 0)
        {
            Debug.LogWarning("[EyeTextureSwitcher] 対象レンダラーが設定されていません");
            return;
        }

        // マテリアルインスタンスを作成
        CreateMaterialInstances();

        // 各ボタンにリスナーを追加
        if (eyeTextureOptions != null)
        {
            for (int i = 0; i < eyeTextureOptions.Length; i++)
            {
                int index = i; // ローカル変数にキャプチャ
                EyeTextureOption option = eyeTextureOptions[i];

                if (option.button != null)
                {
                    option.button.onClick.AddListener(() => SetTexture(index));
                }
            }
        }

        // 初期テクスチャを適用
        if (eyeTextureOptions != null && eyeTextureOptions.Length > 0)
        {
            // Clamping keeps an out-of-range default usable: with 4 options, defaultIndex 7
            // becomes 3 and -2 becomes 0.
            currentIndex = Mathf.Clamp(defaultIndex, 0, eyeTextureOptions.Length - 1);
            ApplyTexture(currentIndex);
        }

        perCharacterTextureIndex[currentCharacterIndex] = currentIndex;
        isInitialized = true;
    }

    /// <summary>
    /// 現在のキャラクターに対応するレンダラー配列を取得する
    /// </summary>
    private Renderer[] GetCurrentRenderers()
    {
        if (characterRenderers == null || currentCharacterIndex >= characterRenderers.Length)
            return null;

        return characterRenderers[currentCharacterIndex].renderers;
    }

    /// <summary>
    /// 対象レンダラーのマテリアルインスタンスを作成する
    /// </summary>
    private void CreateMaterialInstances()
    {
        // Instances are built only once; DestroyMaterialInstances must run first before building
        // them for other renderers.
        if (materialInstances != null)
            return;

        Renderer[] renderers = GetCurrentRenderers();
        if (renderers == null)
        {
            materialInstances = null;
            originalSharedMaterials = null;
            return;
        }

        materialInstances = new Material[renderers.Length];
        originalSharedMaterials = new Material[renderers.Length];

        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i] != null)
            {
                originalSharedMaterials[i] = renderers[i].sharedMaterial;
                // Reading Renderer.material gives the renderer its own copy of its first material,
                // so texture and color changes affect only this renderer and not the shared asset.
                materialInstances[i] = renderers[i].material;
            }
        }
    }

    /// <summary>
    /// マテリアルインスタンスを破棄する
    /// </summary>
    private void DestroyMaterialInstances()
    {
        if (materialInstances == null)
            return;

        // Restoration uses the current character's renderers, so this must run before
        // currentCharacterIndex changes, as OnBaseCharacterChanged does.
        Renderer[] renderers = GetCurrentRenderers();
        if (renderers != null && originalSharedMaterials != null)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                if (i < originalSharedMaterials.Length && renderers[i] != null && originalSharedMaterials[i] != null)
                {
                    renderers[i].sharedMaterial = originalSharedMaterials[i];
                }
            }
        }

        foreach (Material mat in materialInstances)
        {
            if (mat != null)
            {
                // Each copy is a separate Material object created at runtime, so it is destroyed
                // here once the shared materials are back in place.
                Destroy(mat);
            }
        }

        materialInstances = null;
        originalSharedMaterials = null;
    }

    /// <summary>
    /// 指定したインデックスのテクスチャに切り替える
    /// </summary>
    public void SetTexture(int index)
    {
        if (eyeTextureOptions == null || eyeTextureOptions.Length == 0)
            return;

        if (index < 0 || index >= eyeTextureOptions.Length)
            return;

        currentIndex = index;
        ApplyTexture(currentIndex);
    }

    /// <summary>
    /// 指定したインデックスのテクスチャを適用する
    /// </summary>
    private void ApplyTexture(int index)
    {
        if (materialInstances == null)
            return;

        // Callers validate the index before this: SetTexture range-checks it and Start clamps it.
        Texture2D texture = eyeTextureOptions[index].texture;

        for (int i = 0; i < materialInstances.Length; i++)
        {
            if (materialInstances[i] != null)
            {
                materialInstances[i].SetTexture(Main2ndTexProperty, texture);
            }
        }
    }

    /// <summary>
    /// UIのベースキャラクターが変更された時に呼び出す外部公開メソッド
    /// </summary>
    /// <param name="characterIndex">新しいキャラクターのインデックス</param>
    public void OnBaseCharacterChanged(int characterIndex)
    {
        if (!isInitialized)
        {
            currentCharacterIndex = characterIndex;
            return;
        }

        // 現在のテクスチャインデックスを保存
        perCharacterTextureIndex[currentCharacterIndex] = currentIndex;

        // マテリアルインスタンスを破棄（旧キャラクターの分）
        DestroyMaterialInstances();

        // キャラクターを切り替え
        currentCharacterIndex = characterIndex;

        // 新キャラクターのマテリアルインスタンスを作成
        CreateMaterialInstances();

        // 新キャラクターのテクスチャを適用
        int targetIndex;
        // A character seen before gets its last selected texture; a new one falls back to the
        // clamped default, so defaultIndex 2 with 5 options gives 2, and with no options array the
        // clamp gives 0.
        if (perCharacterTextureIndex.TryGetValue(characterIndex, out targetIndex))
        {
            currentIndex = targetIndex;
        }
        else
        {
            currentIndex = Mathf.Clamp(defaultIndex, 0, eyeTextureOptions != null ? eyeTextureOptions.Length - 1 : 0);
        }

        // Skips applying when no valid option exists, such as an empty options array.
        if (eyeTextureOptions != null && currentIndex >= 0 && currentIndex < eyeTextureOptions.Length)
        {
            ApplyTexture(currentIndex);
        }
    }

    /// <summary>
    /// 現在選択中のテクスチャ名を取得する
    /// </summary>
    public string GetCurrentOptionName()
    {
        if (eyeTextureOptions == null || eyeTextureOptions.Length == 0)
            return "";

        return eyeTextureOptions[currentIndex].optionName;
    }

    private void OnDestroy()
    {
        // ボタンリスナーのクリーンアップ
        if (eyeTextureOptions != null)
        {
            foreach (EyeTextureOption option in eyeTextureOptions)
            {
                if (option.button != null)
                {
                    // RemoveAllListeners clears every onClick listener on these buttons, including
                    // any added by other components.
                    option.button.onClick.RemoveAllListeners();
                }
            }
        }

        // マテリアルインスタンスの破棄
        DestroyMaterialInstances();
    }
}
