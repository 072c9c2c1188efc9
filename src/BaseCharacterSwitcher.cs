/*
 * Lets UI buttons pick one of several base characters. The chosen option's objects are shown and
 * every other option's objects are hidden, then each assigned controller is told the new index in
 * a fixed order, and then the option's default preset may be applied. Start wires the buttons and
 * selects the clamped default index, but the preset for that first selection waits one frame in a
 * coroutine so the other controllers have run their own Start first; controllersReady gates this.
 * presetAppliedCharacters lets each character's preset apply at most once while this component
 * lives, so switching back to a character does not reapply its defaults.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ベースキャラクターの選択肢データ（ボタン1つにつき1キャラクター）
/// </summary>
[System.Serializable]
public class BaseCharacterOption
{
    /// <summary>
    /// When left empty, the option can still be chosen through SetCharacter, but Start wires no
    /// click listener for it.
    /// </summary>
    [Tooltip("このキャラクターを選択するUIボタン")]
    public Button button;

    /// <summary>
    /// Each object here is active only while this option is the current one; null entries are
    /// skipped.
    /// </summary>
    [Tooltip("このキャラクターを構成するオブジェクト（選択時のみ表示）")]
    public GameObject[] characterObjects;

    /// <summary>
    /// Left null, ApplyDefaultPreset returns without touching any controller for this option.
    /// </summary>
    [Tooltip("初めて選択された時に適用するデフォルトプリセット（任意）")]
    public CharacterDefaultPreset defaultPreset;

    /// <summary>
    /// Returned by GetCurrentOptionName for the current option.
    /// </summary>
    [Tooltip("キャラクターの名前（識別用）")]
    public string optionName = "キャラクター";
}

/// <summary>
/// ベースキャラクターを切り替えるスイッチャー
/// ボタンでキャラクターを選択し、他のコントローラーにも通知する
/// </summary>
public class BaseCharacterSwitcher : MonoBehaviour
{
    [Header("キャラクター設定")]
    [Tooltip("選択可能なベースキャラクターリスト")]
    [SerializeField] private BaseCharacterOption[] characterOptions;

    [Header("初期設定")]
    [Tooltip("初期選択するキャラクターのインデックス")]
    [SerializeField] private int defaultIndex;

    /// <summary>
    /// Controllers are notified in the order written in NotifyControllers, not in field order, and
    /// any field left unassigned is skipped.
    /// </summary>
    [Header("コントローラー参照（通知順序を保証するため明示的に参照）")]
    [SerializeField] private EyeTextureSwitcher eyeTextureSwitcher;
    [SerializeField] private EyeColorChanger eyeColorChanger;
    [SerializeField] private EyebrowColorChanger eyebrowColorChanger;
    [SerializeField] private HairSwitcher hairSwitcher;
    [SerializeField] private HairColorChanger hairColorChanger;
    [SerializeField] private HairPositionController hairPositionController;
    [SerializeField] private BodyBlendShapeController bodyBlendShapeController;
    [SerializeField] private FaceBlendShapeController faceBlendShapeController;
    [SerializeField] private CharacterBoneController characterBoneController;
    [SerializeField] private ClothingSwitcher clothingSwitcher;
    [SerializeField] private ObjectToggler objectToggler;
    [SerializeField] private ClothingBoneAdjuster clothingBoneAdjuster;
    [SerializeField] private CameraPositionController cameraPositionController;

    /// <summary>
    /// Stays -1 until the first valid SetCharacter call; until then GetCurrentOptionName returns an
    /// empty name.
    /// </summary>
    private int currentIndex = -1;
    /// <summary>
    /// False until one frame after Start; while false, SetCharacter switches and notifies but
    /// applies no preset.
    /// </summary>
    private bool controllersReady = false;
    /// <summary>
    /// Indices of characters whose preset has already been applied, checked before each application
    /// so it happens only once per character.
    /// </summary>
    private HashSet<int> presetAppliedCharacters = new HashSet<int>();

    /// <summary>
    /// 現在選択中のインデックス
    /// </summary>
    public int CurrentIndex => currentIndex;

    /// <summary>
    /// 設定されているオプション数
    /// </summary>
    public int OptionCount => characterOptions != null ? characterOptions.Length : 0;

    /// <summary>
    /// With no options configured it only logs a warning, so no button is wired, nothing is
    /// selected and CurrentIndex stays -1.
    /// </summary>
    private void Start()
    {
        if (characterOptions == null || characterOptions.Length == 0)
        {
            Debug.LogWarning("[BaseCharacterSwitcher] キャラクターが設定されていません");
            return;
        }

        // ボタンイベント登録
        for (int i = 0; i < characterOptions.Length; i++)
        {
            // Copied per iteration because the lambda captures the variable, and the loop's i is
            // shared by all iterations, so capturing it would give every button the value left
            // after the loop ends.
            int index = i;
            BaseCharacterOption option = characterOptions[i];
            if (option.button != null)
            {
                option.button.onClick.AddListener(() => SetCharacter(index));
            }
        }

        // 初期キャラクター設定
        int initialIndex = Mathf.Clamp(defaultIndex, 0, characterOptions.Length - 1);
        // The index is clamped into range, so with 3 options a defaultIndex of 5 selects 2 and a
        // negative one selects 0.
        SetCharacter(initialIndex);

        // 全コントローラーのStart()完了後にプリセットを適用（フレーム遅延）
        StartCoroutine(ApplyInitialPresetDelayed(initialIndex));
    }

    /// <summary>
    /// Yielding null resumes on the next frame, after other components' Start calls have run, and
    /// only then is the initial preset applied.
    /// </summary>
    private System.Collections.IEnumerator ApplyInitialPresetDelayed(int characterIndex)
    {
        yield return null;
        controllersReady = true;
        ApplyDefaultPreset(characterIndex);
    }

    /// <summary>
    /// キャラクターを切り替える
    /// </summary>
    /// <param name="index">キャラクターインデックス</param>
    public void SetCharacter(int index)
    {
        // Out-of-range indices are ignored with no visible change and no notification.
        if (characterOptions == null || index < 0 || index >= characterOptions.Length)
        {
            return;
        }

        // 全キャラクターオブジェクトの表示を切り替え
        for (int i = 0; i < characterOptions.Length; i++)
        {
            // Every option is visited, so the new character's objects are switched on and all
            // others off in one pass.
            SetOptionActive(i, i == index);
        }

        currentIndex = index;

        // 各コントローラーに通知
        NotifyControllers(index);

        // 2回目以降のキャラクター切替でプリセットを適用
        if (controllersReady)
        {
            // Runs after NotifyControllers, so on a character's first visit the preset overwrites
            // whatever the controllers restored or defaulted to during the switch.
            ApplyDefaultPreset(index);
        }
    }

    /// <summary>
    /// 各コントローラーにキャラクター変更を通知
    /// </summary>
    private void NotifyControllers(int characterIndex)
    {
        // 目テクスチャ（BlendShape適用 → テクスチャ設定の順を保証するため最初に通知）
        if (eyeTextureSwitcher != null)
        {
            eyeTextureSwitcher.OnBaseCharacterChanged(characterIndex);
        }

        // 髪型
        if (hairSwitcher != null)
        {
            hairSwitcher.OnBaseCharacterChanged(characterIndex);
        }

        // 目の色
        if (eyeColorChanger != null)
        {
            eyeColorChanger.OnBaseCharacterChanged(characterIndex);
        }

        // 眉の色
        if (eyebrowColorChanger != null)
        {
            eyebrowColorChanger.OnBaseCharacterChanged(characterIndex);
        }

        // 髪色
        if (hairColorChanger != null)
        {
            hairColorChanger.OnBaseCharacterChanged(characterIndex);
        }

        // 髪位置
        if (hairPositionController != null)
        {
            hairPositionController.OnBaseCharacterChanged(characterIndex);
        }

        // BlendShape（体型）
        if (bodyBlendShapeController != null)
        {
            bodyBlendShapeController.OnBaseCharacterChanged(characterIndex);
        }

        // BlendShape（表情）
        if (faceBlendShapeController != null)
        {
            faceBlendShapeController.OnBaseCharacterChanged(characterIndex);
        }

        // ボーン
        if (characterBoneController != null)
        {
            characterBoneController.OnBaseCharacterChanged(characterIndex);
        }

        // ボーンアジャスター（SwitchBone）
        if (clothingBoneAdjuster != null)
        {
            clothingBoneAdjuster.OnBaseCharacterChanged(characterIndex);
        }

        // 衣装（Prefab）
        if (clothingSwitcher != null)
        {
            clothingSwitcher.OnBaseCharacterChanged(characterIndex);
        }

        // オブジェクトトグル
        if (objectToggler != null)
        {
            objectToggler.OnBaseCharacterChanged(characterIndex);
        }

        // カメラ位置
        if (cameraPositionController != null)
        {
            cameraPositionController.OnBaseCharacterChanged(characterIndex);
        }
    }

    /// <summary>
    /// キャラクター切替時にデフォルトプリセットを適用
    /// </summary>
    private void ApplyDefaultPreset(int characterIndex)
    {
        // Same range check as SetCharacter, because the coroutine also calls this directly.
        if (characterOptions == null || characterIndex < 0 ||
            characterIndex >= characterOptions.Length)
        {
            return;
        }

        CharacterDefaultPreset preset = characterOptions[characterIndex].defaultPreset;
        if (preset == null)
        {
            return;
        }

        // この キャラクターで既にプリセット適用済みならスキップ
        if (presetAppliedCharacters.Contains(characterIndex))
        {
            return;
        }
        // The index is recorded before any value is applied, so the preset counts as applied even
        // if some controllers are unassigned.
        presetAppliedCharacters.Add(characterIndex);

        // 髪型（ボタンクリックイベントを発火）
        if (hairSwitcher != null)
        {
            hairSwitcher.SetHair(preset.hairIndex);
        }

        // 目テクスチャ（ボタンクリックイベントを発火）
        if (eyeTextureSwitcher != null)
        {
            eyeTextureSwitcher.SetTexture(preset.eyeTextureIndex);
        }

        // BlendShape
        if (bodyBlendShapeController != null && preset.bodyBlendShapeValues != null)
        {
            // SetSliderValues assigns each slider's value, so the controllers' own slider
            // listeners carry the values on to the blend shapes and bones.
            bodyBlendShapeController.SetSliderValues(preset.bodyBlendShapeValues);
        }

        // ボーン
        if (characterBoneController != null && preset.boneValues != null)
        {
            characterBoneController.SetSliderValues(preset.boneValues);
        }

        // 表情 BlendShape
        if (faceBlendShapeController != null && preset.faceBlendShapeValues != null)
        {
            faceBlendShapeController.SetSliderValues(preset.faceBlendShapeValues);
        }

        // 髪位置
        if (hairPositionController != null)
        {
            hairPositionController.SetSliderValue(preset.hairPositionValue);
        }

        // 瞳の色
        if (eyeColorChanger != null)
        {
            eyeColorChanger.SetColor(preset.eyeColor);
        }

        // 眉の色
        if (eyebrowColorChanger != null)
        {
            eyebrowColorChanger.SetColor(preset.eyebrowColor);
        }

        // 髪色
        if (hairColorChanger != null)
        {
            hairColorChanger.SetColor(preset.hairColor);
        }
    }

    /// <summary>
    /// Expects a valid index; a null object array or null entries are skipped.
    /// </summary>
    private void SetOptionActive(int index, bool active)
    {
        GameObject[] objects = characterOptions[index].characterObjects;
        if (objects == null) return;
        foreach (GameObject obj in objects)
        {
            if (obj != null) obj.SetActive(active);
        }
    }

    /// <summary>
    /// 現在のキャラクター名を取得
    /// </summary>
    public string GetCurrentOptionName()
    {
        if (characterOptions == null || currentIndex < 0 ||
            currentIndex >= characterOptions.Length)
        {
            return "";
        }
        return characterOptions[currentIndex].optionName;
    }

    /// <summary>
    /// RemoveAllListeners clears every listener added at runtime to each option's button, not only
    /// the ones Start added.
    /// </summary>
    private void OnDestroy()
    {
        if (characterOptions == null) return;
        foreach (BaseCharacterOption option in characterOptions)
        {
            if (option.button != null)
            {
                option.button.onClick.RemoveAllListeners();
            }
        }
    }
}
