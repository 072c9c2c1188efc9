/*
 * Drives a UI Slider upward at a fixed rate while a flag is set, with groups of buttons wired in
 * Start to start, stop or reset it. Update adds increasePerSecond times the frame time, and when
 * the value first meets maxValue, OnSliderReachedMax clears the flag, latches hasReachedMax and
 * shows the configured objects. The latch blocks StartIncreasing until ResetSlider clears it.
 * ResetSlider also sets the value to 0, can hide the objects again and schedules a restart one
 * second later through a coroutine that StopIncreasing can cancel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SliderController : MonoBehaviour
{
    [Header("対象のUIスライダー")]
    [SerializeField] private Slider targetSlider;

    [Header("1秒あたりの上昇量")]
    [SerializeField] private float increasePerSecond = 10f;

    [Header("上昇のきっかけとなるボタン群(スタート)")]
    [SerializeField] private Button[] triggerButtons;

    [Header("上昇を停止するボタン群(ストップ)")]
    [SerializeField] private Button[] stopButtons;

    [Header("値を0に戻すボタン群(リセット)")]
    [SerializeField] private Button[] resetButtons;

    [Header("最大値到達時に表示するオブジェクト群")]
    [SerializeField] private GameObject[] objectsToEnableOnMax;

    [Header("リセット時に表示したオブジェクトを再び非表示にするか")]
    [SerializeField] private bool hideObjectsOnReset = true;

    // 状態管理用の変数
    private bool isIncreasing = false;
    /// <summary>
    /// Set once the value reaches maxValue and cleared only by ResetSlider, so until then start
    /// clicks and the delayed restart do nothing.
    /// </summary>
    private bool hasReachedMax = false;
    /// <summary>
    /// Handle of the pending one-second restart started by ResetSlider, kept so StopIncreasing and
    /// a later reset can cancel it before it fires.
    /// </summary>
    private Coroutine restartCoroutine;

    void Start()
    {
        // スタートボタン群にイベントを登録
        foreach (Button btn in triggerButtons)
        {
            if (btn != null)
            {
                btn.onClick.AddListener(StartIncreasing);
            }
        }

        // ストップボタン群にイベントを登録
        foreach (Button btn in stopButtons)
        {
            if (btn != null)
            {
                btn.onClick.AddListener(StopIncreasing);
            }
        }

        // リセットボタン群にイベントを登録
        foreach (Button btn in resetButtons)
        {
            if (btn != null)
            {
                btn.onClick.AddListener(ResetSlider);
            }
        }
    }

    void Update()
    {
        // 上昇中の場合
        if (isIncreasing && targetSlider != null)
        {
            // 値を加算
            targetSlider.value += increasePerSecond * Time.deltaTime;

            // 最大値に達したかチェック
            if (!hasReachedMax && targetSlider.value >= targetSlider.maxValue)
            {
                // Slider clamps its value to maxValue, so the >= test catches the frame that would
                // overshoot; hasReachedMax keeps this from running again on later frames.
                OnSliderReachedMax();
            }
        }
    }

    /// <summary>
    /// スライダーの上昇を開始する
    /// </summary>
    public void StartIncreasing()
    {
        // 最大値に達している場合は再開しない
        if (hasReachedMax)
        {
            return;
        }

        isIncreasing = true;
    }

    /// <summary>
    /// スライダーの上昇を停止する
    /// </summary>
    public void StopIncreasing()
    {
        // Stopping also cancels a restart still pending from ResetSlider, so a stop pressed within
        // the one-second delay keeps the slider still.
        isIncreasing = false;

        // 待機中のコルーチンがあれば停止
        if (restartCoroutine != null)
        {
            StopCoroutine(restartCoroutine);
            restartCoroutine = null;
        }
    }

    /// <summary>
    /// スライダーを0に戻して再スタートする
    /// </summary>
    public void ResetSlider()
    {
        // 既存のコルーチンを停止
        if (restartCoroutine != null)
        {
            // The handle is replaced at the end of this method, so a second reset within the delay
            // restarts the one-second wait instead of queuing a second restart.
            StopCoroutine(restartCoroutine);
        }

        // 状態をリセット
        isIncreasing = false;
        hasReachedMax = false;

        if (targetSlider != null)
        {
            targetSlider.value = 0;
        }

        // オブジェクト群を再び非表示にする場合
        if (hideObjectsOnReset)
        {
            foreach (GameObject obj in objectsToEnableOnMax)
            {
                if (obj != null)
                {
                    obj.SetActive(false);
                }
            }
        }

        // 1秒後に再スタート
        restartCoroutine = StartCoroutine(RestartAfterDelay(1f));
    }

    /// <summary>
    /// スライダーが最大値に達した時の処理
    /// </summary>
    private void OnSliderReachedMax()
    {
        hasReachedMax = true;
        isIncreasing = false;

        // オブジェクト群を表示
        foreach (GameObject obj in objectsToEnableOnMax)
        {
            if (obj != null)
            {
                obj.SetActive(true);
            }
        }
    }

    /// <summary>
    /// 指定時間後に再スタートするコルーチン
    /// </summary>
    private IEnumerator RestartAfterDelay(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        StartIncreasing();
        // Clearing the handle after StartIncreasing marks that no restart is pending any more.
        restartCoroutine = null;
    }
}
