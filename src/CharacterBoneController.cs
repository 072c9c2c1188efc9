/*
 * Maps UI sliders onto bone transforms. Each pair holds per-character lists of bones, and each
 * bone setting writes chosen axes of localScale or localPosition by interpolating between per-axis
 * min and max from the slider's 0–1 value. Bones being scaled can counter-scale their direct
 * children so the children keep their recorded size. Start records the current character's child
 * scales, wires listeners and applies the current slider values. OnBaseCharacterChanged saves the
 * outgoing values, records again for the new character and restores its saved values or 0.5 each.
 * childScalesBeforeCounterScale keeps the first scale seen for each child, so a later recording
 * does not pick up a counter-scale already applied.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 軸ごとのボーン設定
/// </summary>
[System.Serializable]
public class BoneAxisSetting
{
    /// <summary>
    /// Only this component of the vector is overwritten; components with no axis setting keep their
    /// current value.
    /// </summary>
    [Tooltip("操作する軸")]
    public BoneAxis axis;

    /// <summary>
    /// Swaps minValue and maxValue in CalculateAxisValue, so slider 0 gives maxValue.
    /// </summary>
    [Tooltip("値を反転する（左右対称のPosition操作用）")]
    public bool invert;

    /// <summary>
    /// With the defaults 0.8 and 1.2, a slider at 0.5 gives 1.0 and a slider at 0.25 gives 0.9.
    /// </summary>
    [Tooltip("スライダー最小値（0）のときの値")]
    public float minValue = 0.8f;

    [Tooltip("スライダー最大値（1）のときの値")]
    public float maxValue = 1.2f;
}

/// <summary>
/// ボーン設定データ
/// </summary>
[System.Serializable]
public class BoneSettingData
{
    [Tooltip("設定名（識別用）")]
    public string settingName = "ボーン設定";

    /// <summary>
    /// A null bone is skipped both when recording and when applying.
    /// </summary>
    [Tooltip("操作するボーンのTransform")]
    public Transform bone;

    [Tooltip("操作タイプ（Scale / Position）")]
    public BoneOperationType operationType;

    [Tooltip("軸ごとの設定（複数軸設定可能）")]
    public BoneAxisSetting[] axisSettings;

    /// <summary>
    /// Only read in the Scale branch of ApplySliderValue and when recording child scales, so it has
    /// no effect for Position.
    /// </summary>
    [Tooltip("子ボーンに逆スケールを適用して影響を打ち消す\n（Scale操作時のみ有効）")]
    public bool compensateChildren = false;

    /// <summary>
    /// Listed children are left untouched by the counter-scale; every other direct child is
    /// adjusted.
    /// </summary>
    [Tooltip("逆スケールから除外する子ボーン\n（空の場合は全ての直接の子に適用）")]
    public Transform[] excludeChildren;
}

/// <summary>
/// キャラクター別のボーン設定
/// </summary>
[System.Serializable]
public class CharacterBoneSettingsSet
{
    [Tooltip("このキャラクターのボーン設定（複数可）")]
    public BoneSettingData[] boneSettings;
}

/// <summary>
/// スライダーとボーンのペア設定
/// </summary>
[System.Serializable]
public class CustomizeSliderPair
{
    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "カスタマイズ設定";

    [Tooltip("制御するUIスライダー")]
    public Slider slider;

    /// <summary>
    /// As with the blend shape controller, a character index past this array's length makes the
    /// pair do nothing.
    /// </summary>
    [Tooltip("キャラクター別のボーン設定（インデックス=キャラクター番号）")]
    public CharacterBoneSettingsSet[] characterBoneSettings;
}

/// <summary>
/// スライダーでボーンをリアルタイムに操作するコントローラー
/// </summary>
public class CharacterBoneController : MonoBehaviour
{
    [Header("スライダー・ボーン ペア設定")]
    [SerializeField] private CustomizeSliderPair[] sliderPairs;

    // キャラクター別のスライダー値を保持
    private Dictionary<int, float[]> perCharacterSliderValues = new Dictionary<int, float[]>();
    /// <summary>
    /// Selects which entry of characterBoneSettings every step uses.
    /// </summary>
    private int currentCharacterIndex = 0;
    /// <summary>
    /// Set at the end of Start; before that, character changes only record the index.
    /// </summary>
    private bool isInitialized = false;

    // 初期値（リセット用）
    private Vector3[][] initialBoneValues;

    // 子ボーンの初期localScale（逆スケール用）
    private Vector3[][][] initialChildScales;

    // 子ボーンの逆スケール適用前のlocalScale（キャラクター切替で再記録しても累積しないように保持）
    private Dictionary<Transform, Vector3> childScalesBeforeCounterScale = new Dictionary<Transform, Vector3>();

    /// <summary>
    /// The initial values are recorded before any slider value is applied, so the child scales are
    /// taken before the first counter-scale.
    /// </summary>
    private void Start()
    {
        if (sliderPairs == null || sliderPairs.Length == 0)
        {
            return;
        }

        // 初期値を記録（現在のキャラクターの設定で）
        CacheInitialValues();

        // 各ペアのスライダーイベント登録
        for (int i = 0; i < sliderPairs.Length; i++)
        {
            CustomizeSliderPair pair = sliderPairs[i];

            if (pair.slider != null)
            {
                int pairIndex = i;
                pair.slider.onValueChanged.AddListener(value => OnSliderChanged(pairIndex, value));

                // 初期値を適用
                ApplySliderValue(i, pair.slider.value);
            }
        }

        // 初期キャラクターのスライダー値を保存
        perCharacterSliderValues[currentCharacterIndex] = GetSliderValues();
        isInitialized = true;
    }

    /// <summary>
    /// 現在のキャラクターのボーン設定を取得
    /// </summary>
    private BoneSettingData[] GetCurrentBoneSettings(CustomizeSliderPair pair)
    {
        // Returns null when the pair has no entry for the current character, which makes
        // ApplySliderValue return without changes.
        if (pair.characterBoneSettings == null ||
            currentCharacterIndex >= pair.characterBoneSettings.Length)
        {
            return null;
        }
        return pair.characterBoneSettings[currentCharacterIndex].boneSettings;
    }

    /// <summary>
    /// 初期値を記録
    /// </summary>
    private void CacheInitialValues()
    {
        // Both arrays are rebuilt on every call; pairs without settings keep null entries, which
        // ApplyCounterScale checks before indexing.
        initialBoneValues = new Vector3[sliderPairs.Length][];
        initialChildScales = new Vector3[sliderPairs.Length][][];

        for (int i = 0; i < sliderPairs.Length; i++)
        {
            BoneSettingData[] settings = GetCurrentBoneSettings(sliderPairs[i]);
            if (settings != null)
            {
                initialBoneValues[i] = new Vector3[settings.Length];
                initialChildScales[i] = new Vector3[settings.Length][];

                for (int j = 0; j < settings.Length; j++)
                {
                    BoneSettingData setting = settings[j];
                    if (setting.bone != null)
                    {
                        initialBoneValues[i][j] = setting.operationType == BoneOperationType.Scale
                            ? setting.bone.localScale
                            : setting.bone.localPosition;

                        // 子ボーンの初期スケールを記録（逆スケール用）
                        if (setting.compensateChildren && setting.operationType == BoneOperationType.Scale)
                        {
                            // Child scales are stored by child position, and ApplyCounterScale
                            // matches them up by the same GetChild index.
                            int childCount = setting.bone.childCount;
                            initialChildScales[i][j] = new Vector3[childCount];
                            for (int c = 0; c < childCount; c++)
                            {
                                // 最初に記録した（逆スケール適用前の）値を使い回す
                                Transform child = setting.bone.GetChild(c);
                                // TryAdd keeps the first value seen: a child recorded at scale 1
                                // whose parent is then scaled to 2 shows 0.5, but recording again
                                // still yields 1.
                                childScalesBeforeCounterScale.TryAdd(child, child.localScale);
                                initialChildScales[i][j][c] = childScalesBeforeCounterScale[child];
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// スライダー値変更時のコールバック
    /// </summary>
    private void OnSliderChanged(int pairIndex, float sliderValue)
    {
        ApplySliderValue(pairIndex, sliderValue);
    }

    /// <summary>
    /// スライダー値をボーンに適用
    /// 0〜1 のスライダー値を各軸の設定範囲にマッピング
    /// </summary>
    private void ApplySliderValue(int pairIndex, float sliderValue)
    {
        // Bounds check for callers passing a pair index.
        if (pairIndex < 0 || pairIndex >= sliderPairs.Length) return;

        CustomizeSliderPair pair = sliderPairs[pairIndex];

        BoneSettingData[] boneSettings = GetCurrentBoneSettings(pair);
        if (boneSettings == null) return;

        for (int i = 0; i < boneSettings.Length; i++)
        {
            BoneSettingData boneSetting = boneSettings[i];
            // Bones with no axis settings are left alone.
            if (boneSetting.bone == null || boneSetting.axisSettings == null) continue;

            // 現在の値を取得
            Vector3 currentValue = boneSetting.operationType == BoneOperationType.Scale
                ? boneSetting.bone.localScale
                : boneSetting.bone.localPosition;

            // 各軸の設定を適用
            foreach (BoneAxisSetting axisSetting in boneSetting.axisSettings)
            {
                // Each axis gets its own interpolation, so one slider can move X and Z over
                // different ranges.
                float axisValue = CalculateAxisValue(sliderValue, axisSetting);

                switch (axisSetting.axis)
                {
                    case BoneAxis.X:
                        currentValue.x = axisValue;
                        break;
                    case BoneAxis.Y:
                        currentValue.y = axisValue;
                        break;
                    case BoneAxis.Z:
                        currentValue.z = axisValue;
                        break;
                }
            }

            // 値を適用
            if (boneSetting.operationType == BoneOperationType.Scale)
            {
                // The parent is scaled first, because ApplyCounterScale reads this new localScale.
                boneSetting.bone.localScale = currentValue;

                // 子ボーンの逆スケールを適用
                if (boneSetting.compensateChildren)
                {
                    // pairIndex and i line up with the indices used when CacheInitialValues filled
                    // initialChildScales.
                    ApplyCounterScale(pairIndex, i, boneSetting);
                }
            }
            else
            {
                boneSetting.bone.localPosition = currentValue;
            }
        }
    }

    /// <summary>
    /// 子ボーンに逆スケールを適用
    /// 親の localScale に (1/x, 1/y, 1/z) を初期値と掛け合わせて子に適用
    /// </summary>
    private void ApplyCounterScale(int pairIndex, int boneIndex, BoneSettingData boneSetting)
    {
        // The inverse of each parent component is taken, and a component that is about 0 uses 1
        // instead to avoid dividing by zero; for example, a parent scale of 1.25 gives 0.8.
        if (boneSetting.bone == null) return;

        Vector3 parentScale = boneSetting.bone.localScale;

        // 逆スケール計算
        Vector3 inverseScale = new Vector3(
            Mathf.Approximately(parentScale.x, 0f) ? 1f : 1f / parentScale.x,
            Mathf.Approximately(parentScale.y, 0f) ? 1f : 1f / parentScale.y,
            Mathf.Approximately(parentScale.z, 0f) ? 1f : 1f / parentScale.z
        );

        // Only direct children are visited; deeper descendants inherit through their own parents.
        for (int c = 0; c < boneSetting.bone.childCount; c++)
        {
            Transform child = boneSetting.bone.GetChild(c);

            // 除外リストに含まれているかチェック
            if (IsExcludedChild(boneSetting, child)) continue;

            // 子の初期スケールに逆スケールを掛け合わせ
            if (initialChildScales[pairIndex] != null
                && initialChildScales[pairIndex][boneIndex] != null
                && c < initialChildScales[pairIndex][boneIndex].Length)
            {
                // The recorded scale times the inverse cancels the parent's change: a child
                // recorded at 1 under a parent at 1.2 becomes about 0.833, so its world size stays
                // the same.
                Vector3 initialChildScale = initialChildScales[pairIndex][boneIndex][c];
                child.localScale = new Vector3(
                    initialChildScale.x * inverseScale.x,
                    initialChildScale.y * inverseScale.y,
                    initialChildScale.z * inverseScale.z
                );
            }
            else
            {
                // 初期値記録がない場合は単純に逆スケール
                child.localScale = inverseScale;
            }
        }
    }

    /// <summary>
    /// 子ボーンが除外リストに含まれているか
    /// </summary>
    private bool IsExcludedChild(BoneSettingData boneSetting, Transform child)
    {
        // An empty or missing list excludes no child.
        if (boneSetting.excludeChildren == null || boneSetting.excludeChildren.Length == 0)
        {
            return false;
        }

        foreach (Transform excluded in boneSetting.excludeChildren)
        {
            // Compares Transform references, so only the exact listed objects match.
            if (excluded == child)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// ベースキャラクター切替時にボーン設定を切り替え
    /// </summary>
    public void OnBaseCharacterChanged(int characterIndex)
    {
        // Before Start only the index is stored, so Start records and saves for the character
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

        // 新キャラクターの初期値を記録
        CacheInitialValues();

        // 保存済みの値があれば復元、なければデフォルト値(0.5)
        float[] savedValues;
        // A character seen for the first time gets 0.5 per pair, which maps each axis to the
        // midpoint of its range.
        if (!perCharacterSliderValues.TryGetValue(characterIndex, out savedValues))
        {
            savedValues = new float[sliderPairs.Length];
            for (int i = 0; i < savedValues.Length; i++)
            {
                savedValues[i] = 0.5f;
            }
        }

        for (int i = 0; i < sliderPairs.Length; i++)
        {
            if (sliderPairs[i].slider != null)
            {
                float val = i < savedValues.Length ? savedValues[i] : 0.5f;
                // SetValueWithoutNotify prevents the listener from firing; the value is applied
                // explicitly after the new child scales have been recorded.
                sliderPairs[i].slider.SetValueWithoutNotify(val);
                ApplySliderValue(i, val);
            }
        }
    }

    /// <summary>
    /// 軸の設定に基づいて値を計算
    /// sliderValue: 0〜1
    /// axisSetting.invert が false の場合:
    ///   0 → minValue, 1 → maxValue
    /// axisSetting.invert が true の場合:
    ///   0 → maxValue, 1 → minValue
    /// </summary>
    private float CalculateAxisValue(float sliderValue, BoneAxisSetting axisSetting)
    {
        // Mathf.Lerp clamps its third argument to 0–1; for example, min 0.8, max 1.2 and slider
        // 0.25 give 0.9, or 1.1 with invert set.
        float min = axisSetting.minValue;
        float max = axisSetting.maxValue;

        if (axisSetting.invert)
        {
            float temp = min;
            min = max;
            max = temp;
        }

        return Mathf.Lerp(min, max, sliderValue);
    }

    /// <summary>
    /// 全スライダーの現在値を取得（リセット用）
    /// </summary>
    public float[] GetSliderValues()
    {
        if (sliderPairs == null) return new float[0];

        float[] values = new float[sliderPairs.Length];
        for (int i = 0; i < sliderPairs.Length; i++)
        {
            // A pair without a slider is reported as 0.5, the same as the default used on a first
            // visit.
            values[i] = sliderPairs[i].slider != null ? sliderPairs[i].slider.value : 0.5f;
        }
        return values;
    }

    /// <summary>
    /// スライダー値をプログラムから設定
    /// </summary>
    public void SetSliderValues(float[] values)
    {
        if (sliderPairs == null || values == null) return;

        // Extra values are ignored and extra pairs are untouched; each assignment goes through the
        // slider's listener.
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

        foreach (CustomizeSliderPair pair in sliderPairs)
        {
            if (pair.slider != null)
            {
                // 0.5 is the midpoint default for this controller, unlike the 0 used for blend
                // shapes.
                pair.slider.value = 0.5f;
            }
        }
    }

    /// <summary>
    /// 特定のペアのスライダーをデフォルト値にリセット
    /// </summary>
    public void ResetSlider(int pairIndex)
    {
        // Resets one pair through its slider so the listener applies the bone values.
        if (pairIndex < 0 || pairIndex >= sliderPairs.Length) return;

        if (sliderPairs[pairIndex].slider != null)
        {
            sliderPairs[pairIndex].slider.value = 0.5f;
        }
    }

    /// <summary>
    /// Removes all runtime listeners from each pair's slider when this component is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (sliderPairs == null) return;

        foreach (CustomizeSliderPair pair in sliderPairs)
        {
            if (pair.slider != null)
            {
                pair.slider.onValueChanged.RemoveAllListeners();
            }
        }
    }
}
