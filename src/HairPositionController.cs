/*
 * Shifts the hair objects of the character that HairSwitcher reports as current along a local
 * axis, driven by a UI slider. Start waits one frame, then caches the local position of every hair
 * root for every character and option, substituting Inspector overrides. It then subscribes to the
 * slider and applies its value. Each application writes the cached position plus the offset, so
 * shifts never accumulate, and queues a next-frame check that logs any transform another script
 * moved. Slider values are kept per character and restored on a character change without firing
 * the slider event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 髪オブジェクトの初期位置を手動で上書きする設定
/// </summary>
[System.Serializable]
public class HairInitialPositionOverride
{
    [Tooltip("初期位置を上書きしたい髪オブジェクト")]
    public GameObject hairObject;

    [Tooltip("このオブジェクトに適用する「初期ローカル位置」（エディタで見ている位置を手で記入）")]
    public Vector3 initialLocalPosition;
}

/// <summary>
/// スライダーの値（0〜1）を、現在のキャラクターの全髪オブジェクトのローカル座標に反映させる
/// </summary>
public class HairPositionController : MonoBehaviour
{
    [Header("参照設定")]
    [Tooltip("髪型切り替えコントローラー")]
    [SerializeField] private HairSwitcher hairSwitcher;

    [Header("スライダー設定")]
    [Tooltip("上下位置を制御するUIスライダー")]
    [SerializeField] private Slider positionSlider;

    [Header("移動設定")]
    [Tooltip("スライダー最小値（0）での移動量")]
    [SerializeField] private float minOffset = -0.05f;

    /// <summary>
    /// Slider 0 maps to minOffset and 1 to maxOffset. With the defaults, 0.5 gives 0 (the cached
    /// position) and 0.75 gives 0.025 along moveAxis.
    /// </summary>
    [Tooltip("スライダー最大値（1）での移動量")]
    [SerializeField] private float maxOffset = 0.05f;

    /// <summary>
    /// The axis is normalized before use, so only its direction counts; a zero vector normalizes to
    /// zero and disables movement.
    /// </summary>
    [Tooltip("移動軸（ローカル座標）")]
    [SerializeField] private Vector3 moveAxis = Vector3.up;

    [Header("初期位置オーバーライド")]
    [Tooltip("特定の髪オブジェクトの初期位置を手動で上書きするリスト。\nArmatureBinder などの影項で Start 時にすでに位置がずれてしまう髪だけ、\nエディタで見ている localPosition をここに手で入力する。")]
    [SerializeField] private HairInitialPositionOverride[] initialPositionOverrides;

    // [char_index][hair_option_index][renderer_index] → その髪オブジェクトの初期localPosition
    private Vector3[][][] initialPositions;
    private int currentCharacterIndex = 0;
    private Dictionary<GameObject, Vector3> overrideLookup;
    /// <summary>
    /// Holds slider values by character index; an index with no entry falls back to 0.5.
    /// </summary>
    private Dictionary<int, float> perCharacterPositionValue = new Dictionary<int, float>();

    private bool isInitialized = false;

    void Start()
    {
        if (hairSwitcher == null)
        {
            Debug.LogWarning("[HairPositionController] HairSwitcherが設定されていません");
            // Returning here leaves isInitialized false, so character changes then only record the
            // index.
            return;
        }

        // ArmatureBinder等がStartでlocalPositionを書き換える可能性があるため、
        // 1フレーム遅らせて全Componentが初期化された後に初期値をキャッシュする
        StartCoroutine(InitializeNextFrame());
    }

    private IEnumerator InitializeNextFrame()
    {
        // 1フレーム待つ。ArmatureBinder等がStartで初期位置を補正する時間を確保する
        yield return null;

        CacheInitialPositions();

        if (positionSlider != null)
        {
            positionSlider.onValueChanged.AddListener(OnSliderChanged);

            // 起動時のスライダー現在値で位置を初期反映
            ApplyOffset(positionSlider.value);
        }

        // The value is saved under the index recorded by any character change that arrived before
        // initialization.
        perCharacterPositionValue[currentCharacterIndex] = positionSlider != null ? positionSlider.value : 0.5f;

        isInitialized = true;
    }

    // 初期位置を全キャラクター分キャッシュする
    private void CacheInitialPositions()
    {
        // Inspectorで指定された上書き値を辞書に展開（オーバーライド対象オブジェクト→初期位置）
        BuildOverrideLookup();
        Debug.Log($"[HairPos][CACHE] override entries = {(overrideLookup != null ? overrideLookup.Count : 0)}");

        int optionCount    = hairSwitcher.OptionCount;
        // CharacterCount is the longest per-character array among the options, so shorter options
        // leave null rows; Max keeps at least one row when it is 0.
        int characterCount = Mathf.Max(1, hairSwitcher.CharacterCount);

        initialPositions = new Vector3[characterCount][][];

        for (int c = 0; c < characterCount; c++)
        {
            initialPositions[c] = new Vector3[optionCount][];

            for (int h = 0; h < optionCount; h++)
            {
                GameObject[] hairRoots = hairSwitcher.GetHairObjectsForCharacter(h, c);
                if (hairRoots == null) continue;

                // Sized like the roots array, so index i matches the same root in ApplyOffset and
                // VerifyAfterFrame.
                initialPositions[c][h] = new Vector3[hairRoots.Length];

                for (int i = 0; i < hairRoots.Length; i++)
                {
                    // A null root leaves Vector3.zero in its slot; both later loops skip null
                    // roots.
                    if (hairRoots[i] == null) continue;

                    Vector3 currentLocal = hairRoots[i].transform.localPosition;

                    // Inspectorで上書きが指定されているオブジェクトなら、
                    // Start時点のいじられた値ではなく「ユーザーが手で入れた初期位置」を採用する
                    Vector3 overrideValue;
                    // The lookup is by GameObject reference, so one override applies to every
                    // character and option slot that lists that object.
                    if (overrideLookup != null && overrideLookup.TryGetValue(hairRoots[i], out overrideValue))
                    {
                        initialPositions[c][h][i] = overrideValue;
                        Debug.Log($"[HairPos][CACHE] char[{c}] hair[{h}][{i}] '{hairRoots[i].name}' OVERRIDE -> {overrideValue}  (current localPos was {currentLocal})");
                    }
                    else
                    {
                        initialPositions[c][h][i] = currentLocal;
                        Debug.Log($"[HairPos][CACHE] char[{c}] hair[{h}][{i}] '{hairRoots[i].name}' use current localPos = {currentLocal}");
                    }
                }
            }
        }
    }

    // Inspector指定の上書き配列をDictionaryに展開する（オーバーライド対象オブジェクトが見つけやすいように）
    private void BuildOverrideLookup()
    {
        overrideLookup = new Dictionary<GameObject, Vector3>();
        if (initialPositionOverrides == null) return;

        for (int i = 0; i < initialPositionOverrides.Length; i++)
        {
            HairInitialPositionOverride entry = initialPositionOverrides[i];
            if (entry == null || entry.hairObject == null) continue;
            // An object listed more than once keeps the position of its last entry.
            overrideLookup[entry.hairObject] = entry.initialLocalPosition;
        }
    }

    // SliderのValue値が変わったら位置を更新する
    private void OnSliderChanged(float value)
    {
        ApplyOffset(value);
    }

    // 現在のキャラクターの全髪オブジェクトのローカル座標にオフセットを適用する
    private void ApplyOffset(float sliderValue)
    {
        if (initialPositions == null) return;

        // The target character comes from HairSwitcher, not from this component's
        // currentCharacterIndex, so the hair that moves depends on HairSwitcher having handled the
        // latest change.
        int currentChar = hairSwitcher.CurrentCharacterIndex;
        if (currentChar < 0 || currentChar >= initialPositions.Length) return;
        if (initialPositions[currentChar] == null) return;

        // Mathf.Lerp clamps the slider value to 0..1, so out-of-range values stop at minOffset or
        // maxOffset.
        float offset        = Mathf.Lerp(minOffset, maxOffset, sliderValue);
        Vector3 offsetVector = moveAxis.normalized * offset;

        // Every option of the character is moved, active or not, so a newly selected style already
        // sits at the offset.
        for (int h = 0; h < initialPositions[currentChar].Length; h++)
        {
            GameObject[] hairRoots = hairSwitcher.GetHairObjectsForCharacter(h, currentChar);
            if (hairRoots == null || initialPositions[currentChar][h] == null) continue;

            for (int i = 0; i < hairRoots.Length; i++)
            {
                if (hairRoots[i] == null) continue;

                Vector3 before = hairRoots[i].transform.localPosition;
                // The target is computed from the cached position, not the current one, so
                // repeated slider events produce the same result instead of adding up.
                Vector3 target = initialPositions[currentChar][h][i] + offsetVector;
                hairRoots[i].transform.localPosition = target;
                Vector3 readBack = hairRoots[i].transform.localPosition;
                Debug.Log($"[HairPos][APPLY] char[{currentChar}] hair[{h}][{i}] '{hairRoots[i].name}' initial={initialPositions[currentChar][h][i]} offset={offsetVector} before={before} wrote={target} read-back={readBack}");
            }
        }

        // One check coroutine starts per call, so a slider drag queues one check per changed
        // value.
        StartCoroutine(VerifyAfterFrame(offsetVector, currentChar));
    }

    // 値を書き込んだ次のフレームで「自分の書いた位置がまだそこにいるか」を確認する。
    // 別のスクリプトに上書きされていたら警告ログを出す。
    private IEnumerator VerifyAfterFrame(Vector3 offsetVector, int expectedChar)
    {
        yield return null;

        if (expectedChar < 0 || expectedChar >= initialPositions.Length) yield break;
        if (initialPositions[expectedChar] == null) yield break;

        for (int h = 0; h < initialPositions[expectedChar].Length; h++)
        {
            GameObject[] hairRoots = hairSwitcher.GetHairObjectsForCharacter(h, expectedChar);
            if (hairRoots == null || initialPositions[expectedChar][h] == null) continue;

            for (int i = 0; i < hairRoots.Length; i++)
            {
                if (hairRoots[i] == null) continue;

                Vector3 expected = initialPositions[expectedChar][h][i] + offsetVector;
                Vector3 actual   = hairRoots[i].transform.localPosition;

                // The threshold is on squared distance: 0.0000001 allows about 0.00032 units of
                // drift before a warning.
                if ((expected - actual).sqrMagnitude > 0.0000001f)
                {
                    Debug.LogWarning($"[HairPos][VERIFY] char[{expectedChar}] hair[{h}][{i}] '{hairRoots[i].name}' MISMATCH expected={expected} actual={actual}  ← something else is overwriting this transform!");
                }
            }
        }
    }

    // キャラクター切り替え時にスライダー値を保存・復元して位置を再反映する
    public void OnBaseCharacterChanged(int characterIndex)
    {
        if (!isInitialized)
        {
            currentCharacterIndex = characterIndex;
            return;
        }

        // The slider still holds the outgoing character's value, so it is stored under the old
        // index first.
        perCharacterPositionValue[currentCharacterIndex] = positionSlider != null ? positionSlider.value : 0.5f;
        currentCharacterIndex = characterIndex;
        float newCharSlider;
        if (!perCharacterPositionValue.TryGetValue(characterIndex, out newCharSlider)) newCharSlider = 0.5f;
        // SetValueWithoutNotify skips OnSliderChanged, so ApplyOffset runs once explicitly;
        // without a slider nothing is moved.
        if (positionSlider != null) { positionSlider.SetValueWithoutNotify(newCharSlider); ApplyOffset(newCharSlider); }
    }

    // 現在のスライダー値を取得する
    public float GetSliderValue()
    {
        // Returns 0.5 without a slider, matching the per-character default.
        return positionSlider != null ? positionSlider.value : 0.5f;
    }

    // スライダー値をセットして位置を反映する（シングルトン共有用）
    public void SetSliderValue(float value)
    {
        if (positionSlider != null)
        {
            // Unity's Slider raises onValueChanged when the value actually changes, so once
            // initialized this reaches ApplyOffset through OnSliderChanged; an equal value moves
            // nothing.
            positionSlider.value = value;
        }
    }

    void OnDestroy()
    {
        if (positionSlider != null)
        {
            positionSlider.onValueChanged.RemoveListener(OnSliderChanged);
        }
    }
}
