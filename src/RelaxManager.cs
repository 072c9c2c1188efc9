/*
 * Tracks a relax value that rises every frame while a massage is active and mirrors it on a
 * slider. Each configured button starts a massage at its own base rate times a speed multiplier
 * taken from its slider. Pressing the active button again stops the massage, and stop and reset
 * buttons are wired in Start. The first time the value reaches its maximum, a set of objects is
 * shown; only a reset clears that latch and hides them again. activeButtonIndex, isMassaging and
 * currentIncreaseRate together decide which slider changes reach the running rate.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class MassageButtonData
{
    public Button button;
    public string buttonName = "マッサージ";
    public float baseIncreaseRate = 5f;
    public Slider speedSlider;
    [HideInInspector]
    public float speedMultiplier = 1f;
    
    // スライダー変更時に使用（プロパティ）
    public float EffectiveIncreaseRate => baseIncreaseRate * speedMultiplier;
}

public class RelaxManager : MonoBehaviour
{
    [Header("UI参照")]
    [SerializeField] private Slider relaxSlider;

    [Header("マッサージボタン設定")]
    [SerializeField] private MassageButtonData[] massageButtons;

    [Header("マッサージ停止ボタン設定")]
    [Tooltip("マッサージ（値の上昇）を停止するボタン（複数設定可能）")]
    [SerializeField] private Button[] stopButtons;

    [Header("リラックス度リセットボタン設定")]
    [Tooltip("リラックス度を0にリセットするボタン（複数設定可能）")]
    [SerializeField] private Button[] resetButtons;

    [Header("リラックス度設定")]
    [SerializeField] private float maxRelaxValue = 100f;

    [Header("リラックス度最大時の表示オブジェクト")]
    [SerializeField] private GameObject[] objectsToShowOnMaxRelax;

    private float currentRelaxValue = 0f;
    private float currentIncreaseRate = 0f;
    private bool isMassaging = false;
    private int activeButtonIndex = -1; // 現在アクティブなボタンのインデックス（-1は非アクティブ）
    /// <summary>
    /// A latch that keeps the max objects from being shown again on every frame while the value
    /// sits at the maximum.
    /// </summary>
    private bool hasReachedMaxRelax = false;

    // 外部からアクセス可能なプロパティ
    public float CurrentRelaxValue => currentRelaxValue;
    public float MaxRelaxValue => maxRelaxValue;
    public bool IsMassaging => isMassaging;
    public float CurrentIncreaseRate => currentIncreaseRate;
    public bool HasReachedMaxRelax => hasReachedMaxRelax;

    private void Start()
    {
        // スライダーの初期化
        if (relaxSlider != null)
        {
            relaxSlider.minValue = 0f;
            relaxSlider.maxValue = maxRelaxValue;
            // Set without notify so setup fires no onValueChanged listener; Update then writes the
            // value every frame.
            relaxSlider.SetValueWithoutNotify(currentRelaxValue);
        }

        // マッサージボタンの初期化
        if (massageButtons != null)
        {
            for (int i = 0; i < massageButtons.Length; i++)
            {
                int buttonIndex = i; // キャプチャ用にローカル変数を作成
                if (massageButtons[i].button != null)
                {
                    massageButtons[i].button.onClick.AddListener(() => OnMassageButtonClicked(buttonIndex));
                }
                
                // 速度スライダーの初期化
                if (massageButtons[i].speedSlider != null)
                {
                    massageButtons[i].speedSlider.minValue = 0.5f; // 0.5倍速
                    massageButtons[i].speedSlider.maxValue = 1.5f; // 1.5倍速
                    massageButtons[i].speedSlider.SetValueWithoutNotify(1f); // 通常速度
                    massageButtons[i].speedMultiplier = 1f;
                    // The listener always stores the multiplier but changes the running rate only
                    // when this button is the active one and a massage is running.
                    massageButtons[i].speedSlider.onValueChanged.AddListener((value) => OnSpeedSliderChanged(buttonIndex, value));
                }
            }
        }

        // マッサージ停止ボタンの初期化
        if (stopButtons != null)
        {
            foreach (var stopButton in stopButtons)
            {
                if (stopButton != null)
                {
                    stopButton.onClick.AddListener(StopMassage);
                }
            }
        }

        // リラックス度リセットボタンの初期化
        if (resetButtons != null)
        {
            foreach (var resetButton in resetButtons)
            {
                if (resetButton != null)
                {
                    resetButton.onClick.AddListener(ResetRelaxValue);
                }
            }
        }
    }

    private void OnSpeedSliderChanged(int buttonIndex, float value)
    {
        if (buttonIndex < 0 || buttonIndex >= massageButtons.Length)
            return;

        massageButtons[buttonIndex].speedMultiplier = value;
        
        // このボタンがアクティブな場合は、現在の上昇率も更新
        if (activeButtonIndex == buttonIndex && isMassaging)
        {
            currentIncreaseRate = massageButtons[buttonIndex].EffectiveIncreaseRate;
        }
    }

    private void Update()
    {
        // マッサージ中はリラックス度を上昇
        if (isMassaging)
        {
            // The amount per frame is rate times scaled frame time; for example, 5 per second at
            // 0.02 seconds adds 0.1. A timeScale of 0 stops the rise.
            IncreaseRelaxValue(currentIncreaseRate * Time.deltaTime);
        }

        // スライダーを更新
        UpdateSlider();
    }

    private void OnMassageButtonClicked(int buttonIndex)
    {
        if (buttonIndex < 0 || buttonIndex >= massageButtons.Length)
            return;

        // Pressing the active button while massaging stops it. StopMassage clears the index, so
        // the next press of that button goes through the start branch below. Any other button
        // switches to its own rate without stopping first.
        if (activeButtonIndex == buttonIndex)
        {
            // 同じボタンを再度押した場合、マッサージを停止
            if (isMassaging)
            {
                StopMassage();
            }
            else
            {
                // 停止中の場合、再開（そのボタンのデータを使用）
                StartMassageWithRate(massageButtons[buttonIndex].EffectiveIncreaseRate);
                activeButtonIndex = buttonIndex;
            }
        }
        else
        {
            // 異なるボタンを押した場合、そのボタンのデータでマッサージを開始
            StartMassageWithRate(massageButtons[buttonIndex].EffectiveIncreaseRate);
            // The index is set after the start call because StartMassageWithRate leaves it
            // untouched. A direct StartMassageWithRate call therefore keeps the previous index,
            // and that button's slider can still replace the rate.
            activeButtonIndex = buttonIndex;
        }
    }

    /// <summary>
    /// 指定された増加率でマッサージを開始
    /// </summary>
    public void StartMassageWithRate(float rate)
    {
        currentIncreaseRate = rate;
        isMassaging = true;
    }

    /// <summary>
    /// マッサージを開始（現在の上昇率を使用）
    /// </summary>
    public void StartMassage()
    {
        // Reuses currentIncreaseRate as it stands. That rate is 0 after ResetRelaxValue, so the
        // value will not rise until a rate is set.
        isMassaging = true;
    }

    /// <summary>
    /// マッサージを停止
    /// </summary>
    public void StopMassage()
    {
        isMassaging = false;
        activeButtonIndex = -1; // アクティブなボタンなしにリセット
    }

    /// <summary>
    /// リラックス度を増加
    /// </summary>
    public void IncreaseRelaxValue(float amount)
    {
        // The clamp keeps the value within 0 to maxRelaxValue, so a negative amount also lowers it
        // without going below 0.
        currentRelaxValue = Mathf.Clamp(currentRelaxValue + amount, 0f, maxRelaxValue);
        
        // リラックス度が最大値に到達したかチェック
        if (!hasReachedMaxRelax && currentRelaxValue >= maxRelaxValue)
        {
            hasReachedMaxRelax = true;
            ShowMaxRelaxObjects();
        }
    }

    /// <summary>
    /// リラックス度最大時のオブジェクトを表示
    /// </summary>
    private void ShowMaxRelaxObjects()
    {
        if (objectsToShowOnMaxRelax != null)
        {
            foreach (var obj in objectsToShowOnMaxRelax)
            {
                if (obj != null)
                {
                    obj.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// リラックス度最大時のオブジェクトを非表示
    /// </summary>
    private void HideMaxRelaxObjects()
    {
        if (objectsToShowOnMaxRelax != null)
        {
            foreach (var obj in objectsToShowOnMaxRelax)
            {
                if (obj != null)
                {
                    obj.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// リラックス度を減少
    /// </summary>
    public void DecreaseRelaxValue(float amount)
    {
        // Does not clear hasReachedMaxRelax or hide the max objects. After dropping below the
        // maximum this way, they stay shown and are not shown again on the next rise.
        currentRelaxValue = Mathf.Clamp(currentRelaxValue - amount, 0f, maxRelaxValue);
    }

    /// <summary>
    /// リラックス度をリセット
    /// </summary>
    public void ResetRelaxValue()
    {
        currentRelaxValue = 0f;
        isMassaging = false;
        activeButtonIndex = -1;
        currentIncreaseRate = 0f;
        hasReachedMaxRelax = false;
        
        // 最大時の表示オブジェクトを非表示
        HideMaxRelaxObjects();
    }

    /// <summary>
    /// リラックス度の増加率を設定
    /// </summary>
    public void SetRelaxIncreaseRate(float rate)
    {
        // Changes only the rate. It neither starts nor stops a massage, and the next button press
        // or active slider change replaces it.
        currentIncreaseRate = rate;
    }

    /// <summary>
    /// スライダーの表示を更新
    /// </summary>
    private void UpdateSlider()
    {
        if (relaxSlider != null)
        {
            // Overwrites the slider on every frame, so a manual drag on the relax slider is undone
            // on the next frame.
            relaxSlider.value = currentRelaxValue;
        }
    }

    private void OnDestroy()
    {
        // ボタンのリスナーをクリーンアップ
        if (massageButtons != null)
        {
            foreach (var buttonData in massageButtons)
            {
                if (buttonData.button != null)
                {
                    buttonData.button.onClick.RemoveAllListeners();
                }
                if (buttonData.speedSlider != null)
                {
                    buttonData.speedSlider.onValueChanged.RemoveAllListeners();
                }
            }
        }

        // マッサージ停止ボタンのリスナーをクリーンアップ
        if (stopButtons != null)
        {
            foreach (var stopButton in stopButtons)
            {
                if (stopButton != null)
                {
                    stopButton.onClick.RemoveAllListeners();
                }
            }
        }

        // リラックス度リセットボタンのリスナーをクリーンアップ
        if (resetButtons != null)
        {
            foreach (var resetButton in resetButtons)
            {
                if (resetButton != null)
                {
                    // Only the ResetRelaxValue listener is removed here, while the massage and
                    // stop buttons drop all of their listeners.
                    resetButton.onClick.RemoveListener(ResetRelaxValue);
                }
            }
        }
    }
}
