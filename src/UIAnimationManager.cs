/*
 * Fires triggers and sets parameters on a single Animator from UI buttons or from external
 * callers. Start binds each configured button to OnButtonClicked with its pair index. The handler
 * checks the index and the trigger name before passing the name to TriggerAnimation, which also
 * checks for a missing Animator. The parameter setters do nothing when no Animator is assigned,
 * and SetTargetAnimator swaps the target used by all later calls.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ボタンとアニメータートリガーのペア設定
/// 複数のボタンに対して、それぞれ異なるトリガーを設定できる
/// </summary>
[System.Serializable]
public class ButtonAnimationPair
{
    [Tooltip("操作するボタン")]
    public Button button;

    [Tooltip("発火させるトリガー名")]
    public string triggerName;

    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "アニメーション設定";
}

/// <summary>
/// Animatorのアニメーションを複数のUIボタンから制御するクラス
/// </summary>
public class UIAnimationManager : MonoBehaviour
{
    [Header("アニメーター設定")]
    [SerializeField] private Animator targetAnimator;

    [Header("ボタンとトリガーのペア設定")]
    [SerializeField] private ButtonAnimationPair[] buttonAnimationPairs;

    void Start()
    {
        // 各ペアのボタンにイベントリスナーを登録
        if (buttonAnimationPairs != null)
        {
            for (int i = 0; i < buttonAnimationPairs.Length; i++)
            {
                int pairIndex = i; // クロージャ用にローカル変数へコピー
                if (buttonAnimationPairs[i].button != null)
                {
                    buttonAnimationPairs[i].button.onClick.AddListener(() => OnButtonClicked(pairIndex));
                }
            }
        }
    }

    /// <summary>
    /// ボタンがクリックされた時の処理
    /// </summary>
    private void OnButtonClicked(int pairIndex)
    {
        // Guards the captured index against the array's current length.
        if (pairIndex < 0 || pairIndex >= buttonAnimationPairs.Length)
        {
            return;
        }

        ButtonAnimationPair pair = buttonAnimationPairs[pairIndex];
        if (string.IsNullOrEmpty(pair.triggerName))
        {
            Debug.LogWarning($"[UIAnimationManager] トリガー名が設定されていません: {pair.pairName}");
            return;
        }

        TriggerAnimation(pair.triggerName);
    }

    /// <summary>
    /// アニメータートリガーを発火する（外部からも呼び出し可能）
    /// </summary>
    public void TriggerAnimation(string triggerName)
    {
        if (targetAnimator == null)
        {
            Debug.LogWarning("[UIAnimationManager] Animatorが設定されていません");
            return;
        }

        if (string.IsNullOrEmpty(triggerName))
        {
            Debug.LogWarning("[UIAnimationManager] トリガー名が空です");
            return;
        }

        // The trigger stays set until a transition consumes it or ResetTrigger clears it.
        targetAnimator.SetTrigger(triggerName);
    }

    /// <summary>
    /// Boolパラメータを設定する
    /// </summary>
    public void SetBool(string paramName, bool value)
    {
        if (targetAnimator == null)
        {
            return;
        }

        targetAnimator.SetBool(paramName, value);
    }

    /// <summary>
    /// Intパラメータを設定する
    /// </summary>
    public void SetInt(string paramName, int value)
    {
        if (targetAnimator == null)
        {
            return;
        }

        targetAnimator.SetInteger(paramName, value);
    }

    /// <summary>
    /// Floatパラメータを設定する
    /// </summary>
    public void SetFloat(string paramName, float value)
    {
        if (targetAnimator == null)
        {
            return;
        }

        targetAnimator.SetFloat(paramName, value);
    }

    /// <summary>
    /// トリガーをリセットする
    /// </summary>
    public void ResetTrigger(string triggerName)
    {
        if (targetAnimator == null)
        {
            return;
        }

        targetAnimator.ResetTrigger(triggerName);
    }

    /// <summary>
    /// アニメータターゲットを切り替える
    /// </summary>
    public void SetTargetAnimator(Animator animator)
    {
        // Clicks read targetAnimator when they happen, so the swap applies to later clicks without
        // rebinding; passing null makes every call return early until a new Animator is set.
        targetAnimator = animator;
    }

    /// <summary>
    /// 現在のアニメータターゲットを取得する
    /// </summary>
    public Animator GetTargetAnimator()
    {
        return targetAnimator;
    }

    private void OnDestroy()
    {
        // イベントリスナーを解除
        if (buttonAnimationPairs != null)
        {
            foreach (ButtonAnimationPair pair in buttonAnimationPairs)
            {
                if (pair.button != null)
                {
                    // RemoveAllListeners clears every onClick listener on these buttons, not only
                    // the ones added in Start.
                    pair.button.onClick.RemoveAllListeners();
                }
            }
        }
    }
}
