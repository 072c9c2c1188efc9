/*
 * Holds hair styles as options, each pairing a UI button with per-character object sets, and keeps
 * only the selected option's objects active for the current character. Start wires every button to
 * SetHair and selects the clamped default. A character change remembers the outgoing selection and
 * switches off all of that character's hair. It then restores the incoming character's saved
 * choice or the default. Getters expose option and character data to the color and position
 * scripts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// キャラクターごと・髪型ごとのオブジェクトセット
/// </summary>
[System.Serializable]
public class CharacterHairObjectSet
{
    [Tooltip("この髪型に対応するオブジェクト（複数可）")]
    public GameObject[] hairObjects;
}

/// <summary>
/// 髪型の選択肢データ（ボタン1つにつき1セット）
/// </summary>
[System.Serializable]
public class HairOption
{
    [Tooltip("この髪型を選択するUIボタン")]
    public Button button;

    [Tooltip("キャラクター別の髪オブジェクト（インデックス=キャラクター番号）")]
    public CharacterHairObjectSet[] characterHairObjects;

    [Tooltip("髪型の名前（識別用）")]
    public string optionName = "髪型";
}

/// <summary>
/// UIボタンの押下でキャラクターの髪型を切り替えるスクリプト
/// キャラクターごとに選択中の髪型を記憶する
/// </summary>
public class HairSwitcher : MonoBehaviour
{
    [Header("髪型設定")]
    [Tooltip("選択可能な髪型リスト（ボタンとオブジェクトのペア）")]
    [SerializeField] private HairOption[] hairOptions;

    [Header("初期設定")]
    [Tooltip("初期選択する髪型のインデックス")]
    [SerializeField] private int defaultIndex = 0;

    /// <summary>
    /// This is -1 until the first SetHair, and GetCurrentOptionName returns an empty string in that
    /// state.
    /// </summary>
    private int currentIndex = -1;
    private int currentCharacterIndex = 0;
    /// <summary>
    /// Stores the selected option per character index, written when leaving a character and after
    /// Start.
    /// </summary>
    private Dictionary<int, int> perCharacterHairIndex = new Dictionary<int, int>();
    private bool isInitialized = false;

    public int CurrentIndex { get { return currentIndex; } }
    public int OptionCount  { get { return hairOptions != null ? hairOptions.Length : 0; } }

    void Start()
    {
        if (hairOptions == null || hairOptions.Length == 0)
        {
            Debug.LogWarning("[HairSwitcher] 髪型が設定されていません");
            // Returning here leaves isInitialized false, so character changes only record the
            // index.
            return;
        }

        // 各ボタンにクリックイベントを登録
        for (int i = 0; i < hairOptions.Length; i++)
        {
            // ループ変数をキャプチャするためにローカル変数にコピー
            int index = i;
            HairOption option = hairOptions[i];

            if (option.button != null)
            {
                option.button.onClick.AddListener(() => SetHair(index));
            }
        }

        // 初期状態をセット
        int safeDefault = Mathf.Clamp(defaultIndex, 0, hairOptions.Length - 1);
        SetHair(safeDefault);
        perCharacterHairIndex[currentCharacterIndex] = currentIndex;
        isInitialized = true;
    }

    // 指定したインデックスの髪型をアクティブにする
    public void SetHair(int index)
    {
        // Out-of-range requests are ignored, and currentIndex keeps its value.
        if (hairOptions == null || index < 0 || index >= hairOptions.Length)
        {
            return;
        }

        // Only the current character's objects are touched. An object listed in several options
        // ends in the state set by the highest-index option that lists it.
        for (int i = 0; i < hairOptions.Length; i++)
        {
            SetOptionActive(i, i == index);
        }

        currentIndex = index;
    }

    private void SetOptionActive(int index, bool active)
    {
        SetOptionActiveForCharacter(index, active, currentCharacterIndex);
    }

    // 特定の髪型オプションの特定キャラクターのオブジェクトをON/OFF
    private void SetOptionActiveForCharacter(int optionIndex, bool active, int characterIndex)
    {
        if (hairOptions == null || optionIndex >= hairOptions.Length) return;

        CharacterHairObjectSet[] charSets = hairOptions[optionIndex].characterHairObjects;
        // A character with no set in this option is silently skipped.
        if (charSets == null || characterIndex >= charSets.Length) return;

        GameObject[] objs = charSets[characterIndex].hairObjects;
        if (objs == null) return;

        foreach (GameObject obj in objs)
        {
            if (obj != null)
            {
                obj.SetActive(active);
            }
        }
    }

    // 指定した髪型の現在キャラクターのオブジェクト配列を取得（HairColorChanger等が使用）
    public GameObject[] GetHairObjects(int index)
    {
        // This reads the component's current character, so the result changes once
        // OnBaseCharacterChanged has run.
        if (hairOptions == null || index < 0 || index >= hairOptions.Length) return null;
        CharacterHairObjectSet[] charSets = hairOptions[index].characterHairObjects;
        if (charSets == null || currentCharacterIndex >= charSets.Length) return null;
        return charSets[currentCharacterIndex].hairObjects;
    }

    // 指定した髪型・キャラクターのオブジェクト配列を取得（PositionController等が使用）
    public GameObject[] GetHairObjectsForCharacter(int hairIndex, int characterIndex)
    {
        if (hairOptions == null || hairIndex < 0 || hairIndex >= hairOptions.Length) return null;
        CharacterHairObjectSet[] charSets = hairOptions[hairIndex].characterHairObjects;
        if (charSets == null || characterIndex < 0 || characterIndex >= charSets.Length) return null;
        return charSets[characterIndex].hairObjects;
    }

    /// <summary>
    /// Returns the largest characterHairObjects length over all options; for example, options with
    /// 2 and 3 sets give 3.
    /// </summary>
    public int CharacterCount
    {
        get
        {
            if (hairOptions == null) return 0;
            int max = 0;
            for (int i = 0; i < hairOptions.Length; i++)
            {
                CharacterHairObjectSet[] cs = hairOptions[i].characterHairObjects;
                if (cs != null && cs.Length > max) max = cs.Length;
            }
            return max;
        }
    }

    public int CurrentCharacterIndex { get { return currentCharacterIndex; } }

    // OnCharacterChanged通知を受けてオブジェクト参照を更新する
    public void OnBaseCharacterChanged(int characterIndex)
    {
        if (!isInitialized)
        {
            currentCharacterIndex = characterIndex;
            return;
        }

        // Saved before currentCharacterIndex changes, so it lands under the outgoing character.
        perCharacterHairIndex[currentCharacterIndex] = currentIndex;

        if (hairOptions != null)
        {
            int oldChar = currentCharacterIndex;
            // All of the outgoing character's objects are switched off, since SetOptionActive
            // below only reaches the new character.
            for (int i = 0; i < hairOptions.Length; i++)
                SetOptionActiveForCharacter(i, false, oldChar);
        }

        currentCharacterIndex = characterIndex;

        int savedIndex;
        // A character seen before gets its saved option back; otherwise the clamped default is
        // used.
        if (perCharacterHairIndex.TryGetValue(characterIndex, out savedIndex))
            currentIndex = savedIndex;
        else
            currentIndex = Mathf.Clamp(defaultIndex, 0, hairOptions != null ? hairOptions.Length - 1 : 0);

        if (hairOptions != null && currentIndex >= 0)
            for (int i = 0; i < hairOptions.Length; i++)
                SetOptionActive(i, i == currentIndex);
    }

    // 現在アクティブな髪型の名前を取得
    public string GetCurrentOptionName()
    {
        if (hairOptions == null || currentIndex < 0 || currentIndex >= hairOptions.Length)
        {
            return "";
        }
        return hairOptions[currentIndex].optionName;
    }

    void OnDestroy()
    {
        // イベントの解除
        if (hairOptions == null) return;

        foreach (HairOption option in hairOptions)
        {
            if (option.button != null)
            {
                // Removes every listener added from code on these buttons, including any not
                // registered in Start.
                option.button.onClick.RemoveAllListeners();
            }
        }
    }
}
