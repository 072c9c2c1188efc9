/*
 * Colors the eye by writing the picker's color into the _Color2nd property of the material
 * instances owned by EyeTextureSwitcher, and remembers one color per character index. Start pushes
 * the initial color to the picker and the materials, then subscribes, after which every picker
 * change goes straight to the materials. On a character switch the picker's current color is
 * stored for the outgoing character, and the incoming one gets its stored color or the initial
 * color.
 */
using System.Collections.Generic;
using UnityEngine;
using HSVPicker;

/// <summary>
/// 目の色をマテリアルの_Color2ndで変更するクラス
/// HSV Color PickerのColorPickerからの色変更に連動してマテリアルの色を変更する
/// EyeTextureSwitcherのマテリアルインスタンスを共有して動作するため、
/// EyeTextureSwitcherと同じレンダラーが対象となる
/// </summary>
public class EyeColorChanger : MonoBehaviour
{
    [Header("カラーピッカー設定")]
    [Tooltip("HSV Color PickerのColorPickerコンポーネント")]
    [SerializeField] private ColorPicker colorPicker;

    [Header("マテリアル共有設定")]
    [Tooltip("マテリアルインスタンスを共有するEyeTextureSwitcher")]
    [SerializeField] private EyeTextureSwitcher eyeTextureSwitcher;

    [Header("初期色設定")]
    [Tooltip("初期の目の色")]
    [SerializeField] private Color initialColor = Color.white;

    private const string Color2ndProperty = "_Color2nd";
    private Dictionary<int, Color> perCharacterColor = new Dictionary<int, Color>();
    private int currentCharacterIndex = 0;
    /// <summary>
    /// Stays false when Start returns early for a missing picker or switcher, so later character
    /// changes only record the index.
    /// </summary>
    private bool isInitialized = false;

    private void Start()
    {
        if (colorPicker == null)
        {
            Debug.LogWarning("[EyeColorChanger] ColorPickerが設定されていません");
            return;
        }

        if (eyeTextureSwitcher == null)
        {
            Debug.LogWarning("[EyeColorChanger] EyeTextureSwitcherが設定されていません");
            return;
        }

        // カラーピッカーに初期色を設定
        colorPicker.CurrentColor = initialColor;

        // カラーピッカーの色変更イベントを購読
        colorPicker.onValueChanged.AddListener(OnColorChanged);

        // 初期色を適用
        ApplyColor(initialColor);

        // 初期キャラクターの色を記録
        perCharacterColor[currentCharacterIndex] = initialColor;

        isInitialized = true;
    }

    /// <summary>
    /// カラーピッカーの色変更に連動して目の色を変更する
    /// </summary>
    private void OnColorChanged(Color color)
    {
        ApplyColor(color);
    }

    /// <summary>
    /// 色をマテリアルの_Color2ndプロパティに適用する
    /// </summary>
    private void ApplyColor(Color color)
    {
        if (eyeTextureSwitcher == null)
            return;

        // Nothing is written while the switcher holds no instances, for example before its own
        // Start has run; the color can be pushed later through ReapplyColor.
        Material[] materials = eyeTextureSwitcher.MaterialInstances;
        if (materials == null)
            return;

        foreach (Material mat in materials)
        {
            if (mat != null)
            {
                mat.SetColor(Color2ndProperty, color);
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

        // 現在の色を保存
        perCharacterColor[currentCharacterIndex] = GetCurrentColor();

        // キャラクターを切り替え
        currentCharacterIndex = characterIndex;

        // 新キャラクターの色を適用
        Color targetColor;
        // TryGetValue fills targetColor when found; a character never visited gets initialColor,
        // so switching from 0 to 2 for the first time shows initialColor while character 0's
        // picked color is kept.
        if (perCharacterColor.TryGetValue(characterIndex, out targetColor))
        {
            // 保存済み → そのキャラクターの色を使う
        }
        else
        {
            // 未保存 → 初期色を使う
            targetColor = initialColor;
        }

        if (colorPicker != null)
        {
            colorPicker.CurrentColor = targetColor;
        }

        // The color goes to the switcher's instances as they exist now; if the switcher rebuilds
        // its materials for the new character after this call, ReapplyColor must run to carry the
        // color over.
        ApplyColor(targetColor);
    }

    /// <summary>
    /// マテリアルインスタンスが再生成された時に再適用する
    /// （EyeTextureSwitcherがマテリアルを再作成した場合に呼び出される）
    /// </summary>
    public void ReapplyColor()
    {
        if (colorPicker != null)
        {
            ApplyColor(colorPicker.CurrentColor);
        }
    }

    /// <summary>
    /// 外部から色を設定する（カラーピッカー経由で適用される）
    /// </summary>
    public void SetColor(Color color)
    {
        if (colorPicker != null)
        {
            // With a picker present, the color reaches the materials only through the picker's
            // change event, not through a direct ApplyColor call.
            colorPicker.CurrentColor = color;
        }
        else
        {
            ApplyColor(color);
        }
    }

    /// <summary>
    /// 現在の色を取得する
    /// </summary>
    public Color GetCurrentColor()
    {
        return colorPicker != null ? colorPicker.CurrentColor : initialColor;
    }

    private void OnDestroy()
    {
        if (colorPicker != null)
        {
            colorPicker.onValueChanged.RemoveListener(OnColorChanged);
        }
    }
}
