/*
 * Wraps a caller-supplied change in a fade to black and back, using a ScreenFader. RunTransition
 * starts one coroutine that fades out and then runs the change and onMidTransition while the
 * screen is dark. It then waits a short unscaled hold, fades in and raises onTransitionCompleted.
 * The stored coroutine handle is the only state and marks a transition as running. A call made
 * while it is set runs the change at once and starts no fade of its own.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 姿勢切替を「フェードアウト → 変更処理 → フェードイン」に包む共通基盤。
/// 例: スコットケア切替、胡坐マット使用切替など。
/// 
/// 使い方:
///   coordinator.RunTransition(() => {
///       // 暗転中に実行したい変更処理
///   });
/// 
/// 連打防護: 遷移中に再度呼ばれたら、変更処理は実行するが追加のフェードは走らせない（既存の方針を踏襲）。
/// </summary>
public class PostureTransitionCoordinator : MonoBehaviour
{
    [Header("必須参照")]
    [SerializeField] private ScreenFader screenFader;

    [Header("フェード時間")]
    [Tooltip("フェードアウト時間（秒）。0でScreenFaderのデフォルト")]
    [SerializeField] private float fadeOutDuration = 0.2f;
    [Tooltip("暗転完了後、変更を反映してから保持する時間（秒）。Animator/物理が落ち着くまでの猶予")]
    [SerializeField] private float blackoutHoldDuration = 0.05f;
    [Tooltip("フェードイン時間（秒）。0でScreenFaderのデフォルト")]
    [SerializeField] private float fadeInDuration = 0.2f;

    [Header("追加コールバック")]
    [Tooltip("暗転中に呼ばれるイベント。カメラ移動などをここに紐付ける")]
    public UnityEvent onMidTransition;
    [Tooltip("フェードイン完了時に呼ばれるイベント")]
    public UnityEvent onTransitionCompleted;

    private Coroutine currentRoutine;

    public bool IsTransitioning => currentRoutine != null;

    /// <summary>
    /// 姿勢切替を実行する。引数の midAction は暗転中（フェードアウト完了後、フェードイン開始前）に実行される。
    /// </summary>
    public void RunTransition(Action midAction)
    {
        // On this path the action and event run directly, without the exception guard used inside
        // the coroutine, so an exception reaches the caller. The fade already running carries on,
        // and at that moment it may be fading out, holding or fading in.
        if (IsTransitioning)
        {
            // 遷移中に再呼出し: 変更処理は実行するが、追加のフェードは走らせない
            midAction?.Invoke();
            onMidTransition?.Invoke();
            return;
        }

        // Without a fader, all three callbacks run at once in order and unguarded, and no
        // coroutine handle is stored, so IsTransitioning stays false.
        if (screenFader == null)
        {
            // ScreenFader未設定時はフェードをスキップして変更処理のみ実行
            midAction?.Invoke();
            onMidTransition?.Invoke();
            onTransitionCompleted?.Invoke();
            return;
        }

        currentRoutine = StartCoroutine(RunTransitionRoutine(midAction));
    }

    private System.Collections.IEnumerator RunTransitionRoutine(Action midAction)
    {
        // フェードアウト
        var fadeOut = screenFader.FadeOut(fadeOutDuration > 0f ? fadeOutDuration : -1f);
        if (fadeOut != null) yield return fadeOut;

        // 暗転中に変更処理を実行
        TryInvoke(midAction);
        TryInvokeEvent(onMidTransition);

        // Animator・物理・VRM姿勢反映を待つための保持時間
        if (blackoutHoldDuration > 0f)
        {
            float elapsed = 0f;
            // Counts unscaled time, so a timeScale of 0 does not stall the hold. With 0.05 seconds
            // at 60 frames per second, this lasts about three or four frames.
            while (elapsed < blackoutHoldDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                yield return null;
            }
        }

        // フェードイン
        var fadeIn = screenFader.FadeIn(fadeInDuration > 0f ? fadeInDuration : -1f);
        if (fadeIn != null) yield return fadeIn;

        // The handle is cleared before the completion event, so IsTransitioning is already false
        // for its listeners and one of them can start a new transition.
        currentRoutine = null;
        TryInvokeEvent(onTransitionCompleted);
    }

    private static void TryInvoke(Action action)
    {
        try { action?.Invoke(); }
        catch (Exception e) { Debug.LogException(e); }
    }

    private static void TryInvokeEvent(UnityEvent evt)
    {
        try { evt?.Invoke(); }
        catch (Exception e) { Debug.LogException(e); }
    }
}
