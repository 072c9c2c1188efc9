/*
 * Keeps one outfit shown for the current base character: each pair holds a button and, per
 * character index, a list of objects, and selecting a pair hides that character's objects across
 * all pairs and then activates the chosen pair's list. A dictionary remembers the last outfit per
 * character, so OnBaseCharacterChanged can hide the old character's clothes and restore the new
 * one's saved choice, falling back to initialSelectionIndex. SelectClothing and
 * ResetToInitialSelection pass the chosen index, or -1, to ObjectToggler. ClothingMenuUIController
 * polls CurrentSelectionIndex while its individual view is open, so selection changes made here
 * reach the menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// キャラクターの服の着せ替え・部分乗せ替えを管理するクラス
/// 
/// 【使用方法】
/// 1. インスペクターでボタンと服オブジェクトのペアを設定
/// 2. 各ボタンをClothingSwitcherのSelectClothing関数にリンク
/// 3. ボタンが押されると対応する服が表示され、他は非表示になる
/// 
/// 【設定】
/// - 初期選択で1つも服を表示しない場合はinitialSelectionIndexを-1に設定
/// - 例: initialSelectionIndex = -1
/// 
/// 【キャラクター別設定】
/// - 各服ペアに複数のキャラクター用オプションを設定可能
/// - 基本キャラクターナンバー変更時に自動で対応する服に切り替わる
/// - インデックスはdialogueManagerSender.csのバリエーション番号を使用
/// </summary>
[System.Serializable]
public class CharacterClothingObjectSet
{
    /// <summary>
    /// Objects for one character wearing one outfit; all of them are switched on or off together.
    /// </summary>
    [Tooltip("このキャラクターに対応する服のゲームオブジェクト（複数可）")]
    public List<GameObject> clothingObjects = new List<GameObject>();
}

[System.Serializable]
public class ClothingButtonPair
{
    [Tooltip("この服を選択するボタン")]
    public Button selectButton;

    /// <summary>
    /// The array index is the character index given to OnBaseCharacterChanged; a character past the
    /// end of this array simply has no objects for this pair.
    /// </summary>
    [Tooltip("キャラクター別の服オブジェクト（インデックス=キャラクター番号）")]
    public CharacterClothingObjectSet[] characterClothingObjects;

    /// <summary>
    /// SelectClothingByName compares this string exactly; with duplicate names the first pair in
    /// the list is chosen.
    /// </summary>
    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "服セット";
}

public class ClothingSwitcher : MonoBehaviour
{
    [Header("ボタンと服のペア設定")]
    [SerializeField] private List<ClothingButtonPair> clothingPairs = new List<ClothingButtonPair>();

    [Header("初期設定")]
    [Tooltip("開始時に選択する服のインデックス（-1で何も選択しない）")]
    [SerializeField] private int initialSelectionIndex;

    [Header("参照設定")]
    [Tooltip("服装ごとのパーツトグル（服装切替時に連動通知）")]
    [SerializeField] private ObjectToggler objectToggler;

    // 現在選択中の服のインデックス
    private int currentSelectionIndex = -1;

    // 現在の基本キャラクターインデックス
    private int currentCharacterIndex;

    // 初期化済みフラグ
    private bool isInitialized;

    // キャラクター別の服インデックス記憶（キャラクターインデックス → 服インデックス）
    private Dictionary<int, int> perCharacterClothingIndex = new Dictionary<int, int>();

    // =========================
    // Public Properties
    // =========================

    /// <summary>現在選択中の服インデックス（-1 = 未選択）</summary>
    public int CurrentSelectionIndex => currentSelectionIndex;

    /// <summary>登録されている服ペアの数</summary>
    public int PairCount => clothingPairs?.Count ?? 0;

    /// <summary>初期状態を再適用する（巻き戻し時に使用）</summary>
    public void ResetToInitialSelection()
    {
        // Reset to nothing hides only the current character's objects and overwrites only its
        // memory entry; other characters keep their saved outfits.
        if (initialSelectionIndex == -1)
        {
            HideAllClothingForCharacter(currentCharacterIndex);
            currentSelectionIndex = -1;
            perCharacterClothingIndex[currentCharacterIndex] = -1;

            // ObjectTogglerに服未選択を通知（トグル対象を非表示に）
            if (objectToggler != null)
            {
                objectToggler.OnOutfitChanged(-1);
            }
            return;
        }

        // An initial index that is out of range but not -1 leaves the current outfit and memory
        // unchanged.
        if (clothingPairs == null || initialSelectionIndex < 0 || initialSelectionIndex >= clothingPairs.Count)
        {
            return;
        }

        SelectClothing(initialSelectionIndex);
    }

    private void Start()
    {
        // 各ボタンにイベントを設定
        if (clothingPairs != null)
        {
            for (int i = 0; i < clothingPairs.Count; i++)
            {
                // Capturing i itself would give every button the loop's final value, the pair
                // count, which SelectClothing rejects as out of range.
                int pairIndex = i; // クロージャのために変数をキャプチャ
                ClothingButtonPair pair = clothingPairs[i];

                if (pair.selectButton != null)
                {
                    pair.selectButton.onClick.AddListener(() => SelectClothing(pairIndex));
                }
                else
                {
                    Debug.LogWarning($"[ClothingSwitcher] ボタンが設定されていません: {pair.pairName}");
                }
            }
        }

        // 初期選択の設定
        if (initialSelectionIndex >= 0 && clothingPairs != null && initialSelectionIndex < clothingPairs.Count)
        {
            SelectClothing(initialSelectionIndex);
        }
        else if (initialSelectionIndex == -1)
        {
            // 何も選択しない場合は全ての服を非表示
            HideAllClothing();
        }

        // キャラクター記憶を初期化
        perCharacterClothingIndex[currentCharacterIndex] = currentSelectionIndex;
        // The memory entry written just before this seeds the starting character's outfit, so
        // switching away and back restores it even if no button was pressed; setting the flag
        // afterwards lets OnBaseCharacterChanged begin swapping.
        isInitialized = true;
    }

    /// <summary>
    /// 指定したインデックスの服を選択して表示
    /// ボタンから呼び出される関数
    /// </summary>
    /// <param name="pairIndex">服のペアのインデックス</param>
    public void SelectClothing(int pairIndex)
    {
        // Invalid indexes return before anything is hidden, so a bad call leaves the current
        // outfit on screen.
        if (clothingPairs == null || pairIndex < 0 || pairIndex >= clothingPairs.Count)
        {
            return;
        }

        // 現在のキャラクターの全ての服を非表示
        HideAllClothingForCharacter(currentCharacterIndex);

        // 選択された服の対応オブジェクトを表示
        ClothingButtonPair selectedPair = clothingPairs[pairIndex];
        // Because every pair is hidden for this character first, an object listed in several pairs
        // ends up visible whenever the chosen pair lists it.
        List<GameObject> objectsToShow = GetClothingObjects(selectedPair, currentCharacterIndex);

        if (objectsToShow != null)
        {
            foreach (GameObject obj in objectsToShow)
            {
                if (obj != null)
                {
                    obj.SetActive(true);
                }
            }
        }

        currentSelectionIndex = pairIndex;
        // Stored per character so OnBaseCharacterChanged can bring this outfit back later.
        perCharacterClothingIndex[currentCharacterIndex] = pairIndex;

        // ObjectTogglerにoutfit変更を通知（トグル方式のオブジェクトに反映）
        if (objectToggler != null)
        {
            // Sent on every call, including reselecting the pair that is already shown.
            objectToggler.OnOutfitChanged(pairIndex);
        }
    }

    /// <summary>
    /// 指定したキャラクターの全ての服を非表示
    /// </summary>
    /// <param name="characterIndex">キャラクターインデックス</param>
    private void HideAllClothingForCharacter(int characterIndex)
    {
        if (clothingPairs == null)
        {
            return;
        }

        foreach (ClothingButtonPair pair in clothingPairs)
        {
            // Only this character's slice of each pair is touched; other characters' objects keep
            // their current state.
            List<GameObject> objectsToHide = GetClothingObjects(pair, characterIndex);

            if (objectsToHide != null)
            {
                foreach (GameObject obj in objectsToHide)
                {
                    if (obj != null)
                    {
                        obj.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 全ての服を非表示（全キャラクター分）
    /// </summary>
    public void HideAllClothing()
    {
        if (clothingPairs == null)
        {
            return;
        }

        // Unlike HideAllClothingForCharacter, this walks every character set of every pair; it
        // resets the selection but leaves the per-character memory and ObjectToggler as they are.
        foreach (ClothingButtonPair pair in clothingPairs)
        {
            if (pair.characterClothingObjects != null)
            {
                foreach (CharacterClothingObjectSet charSet in pair.characterClothingObjects)
                {
                    if (charSet?.clothingObjects != null)
                    {
                        foreach (GameObject obj in charSet.clothingObjects)
                        {
                            if (obj != null)
                            {
                                obj.SetActive(false);
                            }
                        }
                    }
                }
            }
        }

        currentSelectionIndex = -1;
    }

    /// <summary>
    /// 服ペアからキャラクターインデックスに対応する服リストを取得する
    /// </summary>
    /// <param name="pair">服の設定</param>
    /// <param name="characterIndex">キャラクターインデックス</param>
    /// <returns>対応する服リスト（未設定の場合はnull）</returns>
    private List<GameObject> GetClothingObjects(ClothingButtonPair pair, int characterIndex)
    {
        // Returns null, not an empty list, for a missing array, a character index past its end or
        // an empty slot; every caller skips null.
        if (pair.characterClothingObjects == null || characterIndex >= pair.characterClothingObjects.Length)
        {
            return null;
        }

        CharacterClothingObjectSet charSet = pair.characterClothingObjects[characterIndex];
        return charSet?.clothingObjects;
    }

    /// <summary>
    /// 基本キャラクター変更時の処理（外部から呼び出し用）
    /// 前のキャラクターの記憶を保存し、新しいキャラクターに対応する服に切り替える
    /// </summary>
    /// <param name="characterIndex">新しい基本キャラクターのインデックス</param>
    public void OnBaseCharacterChanged(int characterIndex)
    {
        // Before Start the index is only recorded, so Start's initial selection is then applied to
        // this character.
        if (!isInitialized)
        {
            currentCharacterIndex = characterIndex;
            return;
        }

        // 現在のキャラクターの服選択を記憶
        perCharacterClothingIndex[currentCharacterIndex] = currentSelectionIndex;

        // 現在のキャラクターの服を全て非表示
        HideAllClothingForCharacter(currentCharacterIndex);

        // 新しいキャラクターに切り替え
        currentCharacterIndex = characterIndex;
        // The old character is saved and hidden, then the new character's objects are hidden as
        // well, so only the restored outfit is active afterwards. Example: character 0 wore pair 2
        // and character 1 was last on pair 0; switching from 0 to 1 stores 2 for character 0 and
        // shows pair 0 for character 1.
        HideAllClothingForCharacter(currentCharacterIndex);

        // 新しいキャラクターの記憶から服選択を復元
        if (perCharacterClothingIndex.TryGetValue(characterIndex, out int savedIndex))
        {
            currentSelectionIndex = savedIndex;
        }
        else
        {
            // For a character not seen yet, an initialSelectionIndex of -1 or out of range shows
            // nothing, yet that value still becomes CurrentSelectionIndex.
            currentSelectionIndex = initialSelectionIndex;
        }

        // 選択中の服を新しいキャラクター用で表示
        if (currentSelectionIndex >= 0 && clothingPairs != null && currentSelectionIndex < clothingPairs.Count)
        {
            // Objects are activated directly rather than through SelectClothing, so the memory
            // entry is not rewritten here.
            List<GameObject> objectsToShow = GetClothingObjects(
                clothingPairs[currentSelectionIndex], currentCharacterIndex);

            if (objectsToShow != null)
            {
                foreach (GameObject obj in objectsToShow)
                {
                    if (obj != null)
                    {
                        obj.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 現在選択中の服を次の服に切り替える（ループ）
    /// </summary>
    public void SelectNextClothing()
    {
        if (clothingPairs == null || clothingPairs.Count == 0)
        {
            return;
        }

        // Wraps forward: with 3 pairs, 2 gives 0, and -1 (nothing selected) also gives 0.
        int nextIndex = (currentSelectionIndex + 1) % clothingPairs.Count;
        SelectClothing(nextIndex);
    }

    /// <summary>
    /// 現在選択中の服を前の服に切り替える（ループ）
    /// </summary>
    public void SelectPreviousClothing()
    {
        if (clothingPairs == null || clothingPairs.Count == 0)
        {
            return;
        }

        int previousIndex = currentSelectionIndex - 1;
        if (previousIndex < 0)
        {
            // Wraps backward: with 3 pairs, both 0 and -1 lead to 2.
            previousIndex = clothingPairs.Count - 1;
        }

        SelectClothing(previousIndex);
    }

    /// <summary>
    /// 名前で服を選択する
    /// </summary>
    /// <param name="pairName">服ペアの名前</param>
    /// <returns>選択に成功した場合true</returns>
    public bool SelectClothingByName(string pairName)
    {
        if (clothingPairs == null || string.IsNullOrEmpty(pairName))
        {
            return false;
        }

        for (int i = 0; i < clothingPairs.Count; i++)
        {
            if (clothingPairs[i].pairName == pairName)
            {
                SelectClothing(i);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 現在選択中の服の名前を取得
    /// </summary>
    /// <returns>現在選択中の服の名前（選択されていない場合は空文字列）</returns>
    public string GetCurrentClothingName()
    {
        // -1, or an index beyond the list, returns an empty string.
        if (currentSelectionIndex < 0 || currentSelectionIndex >= clothingPairs.Count)
        {
            return string.Empty;
        }

        return clothingPairs[currentSelectionIndex].pairName;
    }

    /// <summary>
    /// 指定したインデックスの服の名前を取得
    /// </summary>
    /// <param name="pairIndex">服のペアのインデックス</param>
    /// <returns>服の名前（無効なインデックスの場合は空文字列）</returns>
    public string GetClothingName(int pairIndex)
    {
        if (pairIndex < 0 || pairIndex >= clothingPairs.Count)
        {
            return string.Empty;
        }

        return clothingPairs[pairIndex].pairName;
    }

    /// <summary>
    /// ボタンイベントのクリーンアップ（メモリリーク防止）
    /// </summary>
    private void OnDestroy()
    {
        if (clothingPairs != null)
        {
            foreach (ClothingButtonPair pair in clothingPairs)
            {
                if (pair.selectButton != null)
                {
                    // RemoveAllListeners clears every runtime listener on these buttons, not only
                    // the ones added in Start.
                    pair.selectButton.onClick.RemoveAllListeners();
                }
            }
        }
    }
}
