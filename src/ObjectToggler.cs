/*
 * Keeps an on/off state for each toggle pair, stored per character and per outfit, and applies
 * that state to the pair's target GameObjects and to the tint of its button. Start caches each
 * button's Image color, wires the button's click to ToggleVisibility, and then seeds state for the
 * current character. The nested visibility dictionary holds the authoritative state. SetVisibility
 * always writes to it, but it changes objects only for the outfit that ClothingSwitcher currently
 * reports. The two change callbacks hide objects and then replay the stored state, and they do
 * almost nothing until Start has set isInitialized.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// 服装ごとに独立した表示/非表示ボタングループを管理するコントローラー。
/// 服装切り替え時にグループが入れ替わり、
/// 各服装の表示状態はキャラクターごとに独立して記憶する。
/// ClothingSwitcherのOnSelectionChangedに登録して服装連動を実現。
/// </summary>
public class ObjectToggler : MonoBehaviour
{
    /// <summary>
    /// When this is unassigned, CurrentOutfitIndex falls back to 0, so outfit 0 is treated as the
    /// showing outfit.
    /// </summary>
    [Header("参照設定")]
    [Tooltip("服装切替コントローラー（現在の服装インデックスの取得に使用）")]
    [SerializeField] private ClothingSwitcher clothingSwitcher;

    /// <summary>
    /// A group's position in this list is the outfit index, and a pair's position in togglePairs is
    /// the pair index. Both index the stored state and the cached button colors, so reordering
    /// entries changes which saved state belongs to which pair.
    /// </summary>
    [Header("服装グループ設定")]
    [Tooltip("服装ごとのトグルペアグループ（インデックス=ClothingSwitcherのペアインデックスと対応）")]
    [SerializeField] private List<OutfitToggleGroup> outfitGroups = new List<OutfitToggleGroup>();

    /// <summary>
    /// When this is false, UpdateButtonColor returns at once, so button colors are never touched,
    /// not even to restore the original.
    /// </summary>
    [Header("ボタン色設定")]
    [Tooltip("非表示時にボタンの色を暗くする")]
    [SerializeField] private bool dimButtonWhenHidden = true;
    /// <summary>
    /// Multiplies the cached RGB and keeps alpha. With 0.5, an original of (1, 0.8, 0.6, 1) becomes
    /// (0.5, 0.4, 0.3, 1).
    /// </summary>
    [Tooltip("非表示時の暗さ（0.0〜1.0、小さいほど暗い）")]
    [Range(0f, 1f)]
    [SerializeField] private float dimBrightness = 0.5f;

    // キャラクターインデックス → 服装インデックス → ペア表示状態
    private Dictionary<int, Dictionary<int, Dictionary<int, bool>>> perCharacterVisibility
        = new Dictionary<int, Dictionary<int, Dictionary<int, bool>>>();

    // ボタン元の色を保存（outfitIndex + pairIndex をキーに）
    private Dictionary<(int outfit, int pair), Color> originalButtonColors
        = new Dictionary<(int, int), Color>();

    /// <summary>
    /// Starts at 0, but OnBaseCharacterChanged can overwrite it before Start runs. In that case
    /// Start seeds that character instead.
    /// </summary>
    private int currentCharacterIndex = 0;
    /// <summary>
    /// Set only at the end of Start. Until then, OnOutfitChanged does nothing and
    /// OnBaseCharacterChanged only records the index.
    /// </summary>
    private bool isInitialized = false;

    /// <summary>現在の服装インデックスを ClothingSwitcher から取得する。</summary>
    private int CurrentOutfitIndex =>
        clothingSwitcher != null ? clothingSwitcher.CurrentSelectionIndex : 0;

    /// <summary>
    /// An empty or null list returns before isInitialized is set, so both change callbacks stay
    /// inert for the life of this component.
    /// </summary>
    private void Start()
    {
        if (outfitGroups == null || outfitGroups.Count == 0) return;

        for (int o = 0; o < outfitGroups.Count; o++)
        {
            OutfitToggleGroup group = outfitGroups[o];
            if (group.togglePairs == null) continue;

            for (int p = 0; p < group.togglePairs.Count; p++)
            {
                // Copies are needed because a for-loop variable is shared across iterations.
                // Capturing o or p directly would make every listener see the final values.
                int capturedOutfit = o;
                int capturedPair = p;
                ObjectTogglePair pair = group.togglePairs[p];

                if (pair.toggleButton != null)
                {
                    // The color is read here, before any dimming, so UpdateButtonColor always
                    // scales from the undimmed original. A button without an Image gets no cached
                    // entry and is never tinted.
                    Image img = pair.toggleButton.GetComponent<Image>();
                    if (img != null)
                        originalButtonColors[(capturedOutfit, capturedPair)] = img.color;
                }

                if (pair.toggleButton != null)
                {
                    pair.toggleButton.onClick.AddListener(
                        () => ToggleVisibility(capturedOutfit, capturedPair));
                }
            }
        }

        // 初期キャラクター(0)の状態を設定
        InitializeVisibility(currentCharacterIndex);
        isInitialized = true;
    }

    /// <summary>指定キャラクターの初期状態を設定する</summary>
    private void InitializeVisibility(int characterIndex)
    {
        // The outfit is read once. Every pair of every outfit gets a stored value from
        // initialVisibility, overwriting earlier values, but only the current outfit's objects and
        // buttons are changed.
        int currentOutfit = CurrentOutfitIndex;

        for (int o = 0; o < outfitGroups.Count; o++)
        {
            OutfitToggleGroup group = outfitGroups[o];
            if (group.togglePairs == null) continue;

            for (int p = 0; p < group.togglePairs.Count; p++)
            {
                bool initVis = group.togglePairs[p].initialVisibility;
                SetStoredVisibility(characterIndex, o, p, initVis);

                // 現在の服装だけオブジェクトを操作
                if (o == currentOutfit)
                {
                    ApplyObjectVisibility(o, p, characterIndex, initVis);
                    UpdateButtonColor(o, p, initVis);
                }
            }
        }
    }

    /// <summary>外部から特定ペアの表示状態を切り替える</summary>
    public void ToggleVisibility(int outfitIndex, int pairIndex)
    {
        // With no stored value, this falls back to initialVisibility. So the first click on a pair
        // whose initialVisibility is true stores false.
        bool current = GetStoredVisibility(currentCharacterIndex, outfitIndex, pairIndex);
        SetVisibility(outfitIndex, pairIndex, !current);
    }

    /// <summary>外部から特定ペアの表示状態を直接設定する</summary>
    public void SetVisibility(int outfitIndex, int pairIndex, bool visible)
    {
        // Invalid indices change nothing, not even the stored state.
        if (!ValidateIndices(outfitIndex, pairIndex)) return;

        // State is stored even for an outfit that is not showing. It takes effect when
        // RefreshOutfit later runs for that outfit.
        SetStoredVisibility(currentCharacterIndex, outfitIndex, pairIndex, visible);

        // 現在の服装と一致する場合のみ即座にオブジェクトを操作
        if (outfitIndex == CurrentOutfitIndex)
        {
            ApplyObjectVisibility(outfitIndex, pairIndex, currentCharacterIndex, visible);
            UpdateButtonColor(outfitIndex, pairIndex, visible);
        }
    }

    #region Event Handlers

    /// <summary>ベースキャラクター切替時のコールバック</summary>
    public void OnBaseCharacterChanged(int characterIndex)
    {
        // Before Start, only the index is kept, so that Start seeds this character.
        if (!isInitialized)
        {
            currentCharacterIndex = characterIndex;
            return;
        }

        // 前のキャラクターの表示を全て非表示にする
        HideAllForCharacter(currentCharacterIndex);

        // The index changes only after hiding, because HideAllForCharacter must reach the old
        // character's target objects, and each character index has its own set.
        currentCharacterIndex = characterIndex;

        // 新しいキャラクターの記憶がなければ初期状態を設定
        if (!perCharacterVisibility.ContainsKey(characterIndex))
            InitializeVisibility(characterIndex);

        // 新しいキャラクターの現在服装の状態を適用
        RefreshCurrentOutfit();
    }

    /// <summary>服装切替時のコールバック（ClothingSwitcherのOnSelectionChangedに登録）</summary>
    public void OnOutfitChanged(int newOutfitIndex)
    {
        if (!isInitialized) return;

        // Seeds a character that has no stored state yet. InitializeVisibility applies objects for
        // CurrentOutfitIndex, not for newOutfitIndex.
        if (!perCharacterVisibility.ContainsKey(currentCharacterIndex))
            InitializeVisibility(currentCharacterIndex);

        // The previous outfit's objects are hidden, then the new outfit's stored state is applied.
        HideAllForCharacter(currentCharacterIndex);
        // Uses the index passed in rather than reading CurrentOutfitIndex.
        RefreshOutfit(newOutfitIndex);
    }

    #endregion

    #region Refresh

    /// <summary>現在服装のボタン色・オブジェクト表示をリフレッシュする</summary>
    private void RefreshCurrentOutfit()
    {
        RefreshOutfit(CurrentOutfitIndex);
    }

    /// <summary>指定服装のボタン色・オブジェクト表示をリフレッシュする</summary>
    private void RefreshOutfit(int outfitIndex)
    {
        // An outfit index that is negative or past the list does nothing.
        if (outfitGroups == null || outfitIndex < 0 || outfitIndex >= outfitGroups.Count) return;

        OutfitToggleGroup group = outfitGroups[outfitIndex];
        if (group.togglePairs == null) return;

        for (int p = 0; p < group.togglePairs.Count; p++)
        {
            // Takes the stored value or, failing that, initialVisibility. Both the objects and the
            // button tint are set from it.
            bool visible = GetStoredVisibility(currentCharacterIndex, outfitIndex, p);
            ApplyObjectVisibility(outfitIndex, p, currentCharacterIndex, visible);
            UpdateButtonColor(outfitIndex, p, visible);
        }
    }

    #endregion

    #region Internal: Storage & Apply

    /// <summary>指定キャラの全服装の表示対象を非表示にする</summary>
    private void HideAllForCharacter(int characterIndex)
    {
        // Deactivates the targets of every outfit for the given character. Stored state and button
        // colors are left unchanged.
        if (outfitGroups == null) return;
        for (int o = 0; o < outfitGroups.Count; o++)
        {
            OutfitToggleGroup group = outfitGroups[o];
            if (group.togglePairs == null) continue;
            for (int p = 0; p < group.togglePairs.Count; p++)
            {
                ApplyObjectVisibility(o, p, characterIndex, false);
            }
        }
    }

    /// <summary>キャラクター・服装別オブジェクトの表示状態をGameObjectに適用する</summary>
    private void ApplyObjectVisibility(int outfitIndex, int pairIndex, int characterIndex, bool visible)
    {
        if (!ValidateIndices(outfitIndex, pairIndex)) return;

        ObjectTogglePair pair = outfitGroups[outfitIndex].togglePairs[pairIndex];
        // characterTargetObjects is indexed by character. An index at or past its length, a null
        // entry or a null list means the pair has no objects for that character, and nothing
        // happens.
        if (pair.characterTargetObjects == null || characterIndex >= pair.characterTargetObjects.Length)
            return;

        List<GameObject> targets = pair.characterTargetObjects[characterIndex]?.targetObjects;
        if (targets == null) return;

        foreach (GameObject obj in targets)
        {
            // Unassigned or destroyed entries in the list are skipped.
            if (obj != null)
                obj.SetActive(visible);
        }
    }

    /// <summary>ボタンの画像色を表示状態に応じて変更する</summary>
    private void UpdateButtonColor(int outfitIndex, int pairIndex, bool visible)
    {
        // Returns without change when dimming is off, the indices are invalid, there is no button
        // or Image, or Start cached no color for this key.
        if (!dimButtonWhenHidden || !ValidateIndices(outfitIndex, pairIndex)) return;

        ObjectTogglePair pair = outfitGroups[outfitIndex].togglePairs[pairIndex];
        if (pair.toggleButton == null) return;

        Image image = pair.toggleButton.GetComponent<Image>();
        if (image == null) return;

        var key = (outfitIndex, pairIndex);
        if (!originalButtonColors.TryGetValue(key, out Color origColor)) return;

        if (visible)
        {
            image.color = origColor;
        }
        else
        {
            image.color = new Color(
                origColor.r * dimBrightness,
                origColor.g * dimBrightness,
                origColor.b * dimBrightness,
                origColor.a
            );
        }
    }

    // ==================== 状態ストレージ ====================

    /// <summary>キャラクター・服装別の表示状態を取得する</summary>
    private bool GetStoredVisibility(int characterIndex, int outfitIndex, int pairIndex)
    {
        // Walks the three dictionary levels. A missing level at any depth drops through to the
        // fallback below.
        if (perCharacterVisibility.TryGetValue(characterIndex, out var outfitDict) &&
            outfitDict.TryGetValue(outfitIndex, out var pairDict) &&
            pairDict.TryGetValue(pairIndex, out bool visible))
        {
            return visible;
        }

        // The fallback is the pair's initialVisibility for valid indices and true for anything out
        // of range.
        return ValidateIndices(outfitIndex, pairIndex)
            ? outfitGroups[outfitIndex].togglePairs[pairIndex].initialVisibility
            : true;
    }

    /// <summary>キャラクター・服装別の表示状態を保存する</summary>
    private void SetStoredVisibility(int characterIndex, int outfitIndex, int pairIndex, bool visible)
    {
        // Missing inner dictionaries are created on demand, so any character or outfit index can
        // be written without setup. A repeated write overwrites the previous value.
        if (!perCharacterVisibility.TryGetValue(characterIndex, out var outfitDict))
        {
            outfitDict = new Dictionary<int, Dictionary<int, bool>>();
            perCharacterVisibility[characterIndex] = outfitDict;
        }

        if (!outfitDict.TryGetValue(outfitIndex, out var pairDict))
        {
            pairDict = new Dictionary<int, bool>();
            outfitDict[outfitIndex] = pairDict;
        }

        pairDict[pairIndex] = visible;
    }

    // ==================== バリデーション ====================

    private bool ValidateIndices(int outfitIndex, int pairIndex)
    {
        // Both indices must be in range and the group must have a togglePairs list. This is the
        // common gate for every per-pair operation.
        if (outfitGroups == null || outfitIndex < 0 || outfitIndex >= outfitGroups.Count) return false;

        OutfitToggleGroup group = outfitGroups[outfitIndex];
        if (group.togglePairs == null || pairIndex < 0 || pairIndex >= group.togglePairs.Count) return false;

        return true;
    }

    /// <summary>指定ペアの現在の表示状態を取得する</summary>
    public bool IsVisible(int outfitIndex, int pairIndex)
    {
        // Reports the stored state for the current character. For an outfit that is not showing,
        // this can be true while its objects are inactive.
        return GetStoredVisibility(currentCharacterIndex, outfitIndex, pairIndex);
    }

    #endregion

    /// <summary>全ペアの表示状態を強制的に表に戻す。画面を複数回遷移して戻った場合にオブジェクトが見えた状態に回復するために使用。</summary>
    public void ResetVisibilityForCurrentCharacter()
    {
        if (outfitGroups == null)
        {
            Debug.LogWarning("[ObjectToggler] ResetVisibilityForCurrentCharacter: outfitGroups が null");
            return;
        }
        Debug.Log($"[ObjectToggler] ResetVisibilityForCurrentCharacter char={currentCharacterIndex} outfit={CurrentOutfitIndex}");
        // First pass: marks every pair of every outfit as visible, in the current character's
        // stored state only.
        for (int o = 0; o < outfitGroups.Count; o++)
        {
            OutfitToggleGroup group = outfitGroups[o];
            if (group == null || group.togglePairs == null) continue;
            for (int p = 0; p < group.togglePairs.Count; p++)
                SetStoredVisibility(currentCharacterIndex, o, p, true);
        }
        // 全ペアの表示状態をオブジェクトとボタン色に適用
        for (int o = 0; o < outfitGroups.Count; o++)
        {
            OutfitToggleGroup group = outfitGroups[o];
            if (group == null || group.togglePairs == null) continue;
            for (int p = 0; p < group.togglePairs.Count; p++)
            {
                // Second pass: activates the targets of all outfits and restores the original
                // button colors. The next pass turns the non-current outfits off again, so only
                // the current outfit ends up visible.
                ApplyObjectVisibility(o, p, currentCharacterIndex, true);
                UpdateButtonColor(o, p, true);
            }
        }
        // 他服装のオブジェクトを非表示に戻す
        int current = CurrentOutfitIndex;
        for (int o = 0; o < outfitGroups.Count; o++)
        {
            // If CurrentOutfitIndex is out of range, it matches no o, and every outfit's objects
            // end up hidden.
            if (o == current) continue;
            OutfitToggleGroup group = outfitGroups[o];
            if (group == null || group.togglePairs == null) continue;
            for (int p = 0; p < group.togglePairs.Count; p++)
                ApplyObjectVisibility(o, p, currentCharacterIndex, false);
        }
    }

    #region Public Convenience

    /// <summary>現在の服装グループ内で指定名のペアを切り替える</summary>
    public bool ToggleByName(string pairName)
    {
        // Searches only the current outfit's group and toggles the first pair whose pairName
        // equals the argument exactly. Returns false when the outfit index is invalid, the group
        // has no pairs, or no name matches.
        int outfit = CurrentOutfitIndex;
        if (outfitGroups == null || outfit < 0 || outfit >= outfitGroups.Count) return false;

        OutfitToggleGroup group = outfitGroups[outfit];
        if (group.togglePairs == null) return false;

        for (int p = 0; p < group.togglePairs.Count; p++)
        {
            if (group.togglePairs[p].pairName == pairName)
            {
                ToggleVisibility(outfit, p);
                return true;
            }
        }
        return false;
    }

    /// <summary>現在の服装グループ内で指定名のペアを表示/非表示に設定する</summary>
    public bool SetVisibilityByName(string pairName, bool visible)
    {
        // Uses the same lookup as ToggleByName, but sets the given value instead of flipping the
        // current one.
        int outfit = CurrentOutfitIndex;
        if (outfitGroups == null || outfit < 0 || outfit >= outfitGroups.Count) return false;

        OutfitToggleGroup group = outfitGroups[outfit];
        if (group.togglePairs == null) return false;

        for (int p = 0; p < group.togglePairs.Count; p++)
        {
            if (group.togglePairs[p].pairName == pairName)
            {
                SetVisibility(outfit, p, visible);
                return true;
            }
        }
        return false;
    }

    #endregion

    private void OnDestroy()
    {
        // ボタンリスナーのクリーンアップ
        if (outfitGroups == null) return;
        // RemoveAllListeners clears every listener on each button, including any added elsewhere,
        // not only the ones added in Start.
        foreach (var group in outfitGroups)
        {
            if (group.togglePairs == null) continue;
            foreach (var pair in group.togglePairs)
            {
                if (pair.toggleButton != null)
                    pair.toggleButton.onClick.RemoveAllListeners();
            }
        }
    }
}
