/*
 * Asset holding default values for one base character; BaseCharacterSwitcher applies them the
 * first time that character is selected, and the arrays map by position onto the slider pairs of
 * the body, face and bone controllers.
 */
using UnityEngine;

/// <summary>
/// キャラクターのデフォルト値プリセット（ScriptableObject）
/// ベースキャラクター別に、髪型・目テクスチャ・ボーン値・BlendShape値・色のデフォルトを定義
/// </summary>
[CreateAssetMenu(fileName = "NewCharacterDefaultPreset", menuName = "Character/Default Preset")]
public class CharacterDefaultPreset : ScriptableObject
{
    [Header("プリセット表示設定（開発者プリセット用）")]
    [Tooltip("ロードメニューに表示するキャラクター名")]
    public string characterName;

    [Tooltip("ロードメニューに表示するアイコン画像")]
    public Sprite icon;

    [Tooltip("このプリセットが対応するベースキャラクターのインデックス")]
    public int baseCharacterIndex;

    [Header("体型 BlendShape")]
    [Tooltip("BodyBlendShapeController のスライダー値")]
    public float[] bodyBlendShapeValues;

    [Header("表情 BlendShape")]
    [Tooltip("FaceBlendShapeController のスライダー値")]
    public float[] faceBlendShapeValues;

    /// <summary>
    /// Element i goes to pair i; a shorter array leaves the remaining sliders unchanged and a
    /// longer one has its extras ignored.
    /// </summary>
    [Header("ボーン")]
    [Tooltip("CharacterBoneController のスライダー値")]
    public float[] boneValues;

    [Header("髪型")]
    [Tooltip("HairSwitcher の選択インデックス")]
    public int hairIndex;

    [Header("目")]
    [Tooltip("EyeTextureSwitcher の選択インデックス")]
    public int eyeTextureIndex;

    [Tooltip("HairColorChanger の色")]
    public Color hairColor = Color.white;

    /// <summary>
    /// Passed to HairPositionController.SetSliderValue when the preset is applied.
    /// </summary>
    [Tooltip("HairPositionController のスライダー値")]
    public float hairPositionValue = 0.5f;

    [Tooltip("EyeColorChanger の色")]
    public Color eyeColor = Color.white;

    [Tooltip("EyebrowColorChanger の色")]
    public Color eyebrowColor = Color.white;
}
