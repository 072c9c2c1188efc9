/*
 * Keeps, per base character index, a facial expression controller and a default preset. Start
 * registers each default preset's blend shape names with its controller. Later,
 * ApplyDefaultExpressionForCharacter applies the preset of the matching entry at once, or clears
 * the expression if that entry has no preset. An index with no matching entry changes nothing.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// キャラクター別のデフォルト表情設定
/// </summary>
[System.Serializable]
public class CharacterDefaultExpressionSetting
{
    [Tooltip("対象キャラクターのインデックス（BaseCharacterSwitcherのインデックス）")]
    public int characterIndex;

    [Tooltip("このキャラクター用の表情コントローラー")]
    public FacialExpressionController expressionController;

    [Tooltip("デフォルトの表情プリセット（Noneで表情解除）")]
    public FacialExpressionPreset defaultPreset;
}

/// <summary>
/// ベースキャラクターごとのデフォルト表情を適用するコントローラー
/// プリセットのロード時にCharacterPresetManagerから呼ばれる
/// </summary>
public class BaseCharacterDefaultExpressionController : MonoBehaviour
{
    [Header("キャラクター別設定")]
    [Tooltip("キャラクターごとの表情コントローラーとデフォルト表情")]
    [SerializeField] private CharacterDefaultExpressionSetting[] characterSettings;

    private void Start()
    {
        if (characterSettings == null) return;

        // デフォルト表情のBlendShape名を登録（表情解除・切替後もbase値へ戻すため）
        foreach (var setting in characterSettings)
        {
            // Skips entries with no controller, no preset or no delta list. Null deltas inside the
            // list are filtered out before their names are taken.
            if (setting?.expressionController == null || setting.defaultPreset?.deltas == null) continue;
            setting.expressionController.RegisterManagedBlendShapes(setting.defaultPreset.deltas.Where(d => d != null).Select(d => d.blendShapeName));
        }
    }

    /// <summary>
    /// 指定キャラクターのデフォルト表情を適用する（未設定なら表情を解除）
    /// </summary>
    public void ApplyDefaultExpressionForCharacter(int characterIndex)
    {
        if (characterSettings == null) return;

        // Only the first entry with this characterIndex is used. A duplicate later in the array is
        // never reached, because every path inside returns.
        foreach (var setting in characterSettings)
        {
            if (setting == null || setting.characterIndex != characterIndex) continue;

            // A missing controller ends the search, so later entries with the same index are not
            // tried.
            if (setting.expressionController == null)
            {
                Debug.LogWarning($"[BaseCharacterDefaultExpressionController] FacialExpressionController 未設定: character={characterIndex}");
                return;
            }

            if (setting.defaultPreset != null)
            {
                setting.expressionController.SetExpressionImmediate(setting.defaultPreset);
            }
            else
            {
                setting.expressionController.ClearExpressionImmediate();
            }
            return;
        }
    }
}
