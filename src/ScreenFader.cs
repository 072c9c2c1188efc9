/*
 * Fades a full-screen CanvasGroup between clear and black and makes it block input while it is
 * visible. FadeOut and FadeIn choose a duration, then StartFade stops any running fade and starts
 * a coroutine that interpolates alpha from its current value. Every alpha change also updates
 * raycast blocking. The returned Coroutine lets callers yield until the fade finishes.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// フルスクリーン黒パネルにアタッチする画面フェードスクリプト。
/// CanvasGroup.alphaを使った黒透過でフェードを管理する。
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class ScreenFader : MonoBehaviour
{
    [Header("初期状態")]
    [Tooltip("起動時のアルファ値（0=透明、1=暗転）")]
    [Range(0f, 1f)]
    [SerializeField] private float initialAlpha = 0f;

    [Header("フェード設定")]
    [Tooltip("フェードアウト時間（秒）")]
    [SerializeField] private float defaultFadeOutDuration = 0.2f;
    [Tooltip("フェードイン時間（秒）")]
    [SerializeField] private float defaultFadeInDuration = 0.2f;
    [Tooltip("Time.timeScaleの影響を受けないようにする")]
    [SerializeField] private bool useUnscaledTime = true;

    private CanvasGroup canvasGroup;
    /// <summary>
    /// Handle of the fade that is running. It is cleared when the fade finishes or is stopped, so
    /// IsFading is false between fades.
    /// </summary>
    private Coroutine currentFadeCoroutine;

    /// <summary>フェード中かどうか</summary>
    public bool IsFading => currentFadeCoroutine != null;

    /// <summary>現在のアルファ値（0=透明、1=暗転）</summary>
    public float CurrentAlpha => canvasGroup != null ? canvasGroup.alpha : 0f;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        // Applies the starting alpha and the matching input blocking before any fade runs.
        canvasGroup.alpha = initialAlpha;
        UpdateRaycastBlocking();
    }

    /// <summary>
    /// 黒くフェードアウト（0 → 1）。
    /// </summary>
    /// <param name="duration">フェード時間（-1でデフォルト値を使用）</param>
    /// <returns>フェード完了を待つためのコルーチン</returns>
    public Coroutine FadeOut(float duration = -1f)
    {
        // Any negative value, not only -1, falls back to the default.
        if (duration < 0f) duration = defaultFadeOutDuration;
        return StartFade(1f, duration);
    }

    /// <summary>
    /// 透明にフェードイン（1 → 0）。
    /// </summary>
    /// <param name="duration">フェード時間（-1でデフォルト値を使用）</param>
    /// <returns>フェード完了を待つためのコルーチン</returns>
    public Coroutine FadeIn(float duration = -1f)
    {
        if (duration < 0f) duration = defaultFadeInDuration;
        return StartFade(0f, duration);
    }

    /// <summary>現在のデフォルトフェードアウト時間（秒）</summary>
    public float DefaultFadeOutDuration => defaultFadeOutDuration;

    /// <summary>現在のデフォルトフェードイン時間（秒）</summary>
    public float DefaultFadeInDuration => defaultFadeInDuration;

    /// <summary>
    /// 指定アルファに即時設定する（アニメーションなし）。
    /// </summary>
    public void SetAlphaImmediate(float alpha)
    {
        StopCurrentCoroutine();
        // Stopping first keeps a running fade from overwriting this value on its next frame.
        canvasGroup.alpha = Mathf.Clamp01(alpha);
        UpdateRaycastBlocking();
    }

    private Coroutine StartFade(float targetAlpha, float duration)
    {
        // Only one fade runs at a time. A new fade starts from whatever alpha the stopped one
        // reached, so reversing midway covers a shorter distance over the full duration.
        StopCurrentCoroutine();
        Coroutine fade = StartCoroutine(FadeRoutine(targetAlpha, duration));
        // A fade of length 0 has already ended inside StartCoroutine, so it is not kept as running.
        currentFadeCoroutine = duration > 0f ? fade : null;
        return fade;
    }

    private IEnumerator FadeRoutine(float targetAlpha, float duration)
    {
        float startAlpha = canvasGroup.alpha;
        float elapsed = 0f;

        if (duration <= 0f)
        {
            canvasGroup.alpha = targetAlpha;
            UpdateRaycastBlocking();
            yield break;
        }

        while (elapsed < duration)
        {
            elapsed += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            // t is clamped so the last frame lands exactly on the target. For example, a 0.2
            // second fade from 0 to 1 gives alpha 0.25 after 0.05 seconds.
            float t = Mathf.Clamp01(elapsed / duration);
            canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, t);
            UpdateRaycastBlocking();
            yield return null;
        }

        canvasGroup.alpha = targetAlpha;
        UpdateRaycastBlocking();
        currentFadeCoroutine = null;
    }

    private void StopCurrentCoroutine()
    {
        if (currentFadeCoroutine != null)
        {
            StopCoroutine(currentFadeCoroutine);
            currentFadeCoroutine = null;
        }
    }

    /// <summary>
    /// alphaが0.01より大きい場合のみレイキャストブロックを有効にする。
    /// 完全透明時はUIタップを素通りさせる。
    /// </summary>
    private void UpdateRaycastBlocking()
    {
        // With alpha above 0.01, the panel blocks clicks and is set non-interactable. At 0.01 or
        // below, input passes through, so during a fade in, taps stay blocked until nearly the
        // end.
        bool shouldBlock = canvasGroup.alpha > 0.01f;
        canvasGroup.blocksRaycasts = shouldBlock;
        canvasGroup.interactable = !shouldBlock;
    }
}
