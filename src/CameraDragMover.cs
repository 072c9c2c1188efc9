/*
 * Moves, turns and dollies a camera from pointer events delivered to this object by the
 * EventSystem: left drag pans, right drag rotates and the wheel moves along the view direction.
 * OnBeginDrag and OnEndDrag set per-button flags that OnDrag checks, so a drag acts only with the
 * button that started it. After each pan or zoom the position is clamped to an offset box around a
 * reference transform supplied by the posture position controller; rotation is not clamped.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// カメラをドラッグで移動・回転させるスクリプト
///
/// 機能：
/// - 左ボタンのドラッグでカメラを平行移動（左右・上下）
/// - 右ボタンのドラッグでカメラを回転（上下・左右）
/// - マウスホイールでカメラを前後に移動
/// </summary>
public class CameraDragMover : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
{
    // =========================
    // 参照
    // =========================

    [Header("必須参照")]
    [Tooltip("移動・回転させるカメラのTransform（未設定の場合はMain Cameraを使用）")]
    [SerializeField]
    private Transform cameraTransform;

    [Header("移動制限")]
    [Tooltip("PosturePositionControllerを設定すると、現在体勢のtargetPositionを基準にローカル軸オフセットでカメラ位置をクランプする")]
    [SerializeField]
    private PosturePositionControllerMultiCharacter posturePositionController;

    // =========================
    // 移動設定
    // =========================

    [Header("移動設定（左ボタンドラッグ）")]
    [Tooltip("移動感度。値が大きいほど少ないドラッグで大きく動く")]
    [SerializeField]
    private float moveSensitivity = 0.01f;

    [Tooltip("X軸（左右）移動を有効にする")]
    [SerializeField]
    private bool enableHorizontalMove = true;

    [Tooltip("Y軸（上下）移動を有効にする")]
    [SerializeField]
    private bool enableVerticalMove = true;

    // =========================
    // 回転設定
    // =========================

    [Header("回転設定（右ボタンドラッグ）")]
    [Tooltip("回転感度（度/ピクセル）。値が大きいほど少ないドラッグで大きく回る")]
    [SerializeField]
    private float rotateSensitivity = 0.2f;

    [Tooltip("左右ドラッグでのローカルY軸回転を有効にする")]
    [SerializeField]
    private bool enableHorizontalRotate = true;

    [Tooltip("上下ドラッグでのローカルX軸回転を有効にする")]
    [SerializeField]
    private bool enableVerticalRotate = true;

    // =========================
    // ズーム設定
    // =========================

    [Header("ズーム設定（マウスホイール）")]
    [Tooltip("ホイール感度。値が大きいほど1ノッチで大きく動く")]
    [SerializeField]
    private float zoomSensitivity = 1.0f;

    [Tooltip("ホイールズームを有効にする")]
    [SerializeField]
    private bool enableZoom = true;

    [Tooltip("移動制限を有効にする")]
    [SerializeField]
    private bool enablePositionLimit = true;

    /// <summary>
    /// Set only between the begin and end drag events of that button; the middle button sets
    /// neither flag, so middle drags do nothing.
    /// </summary>
    private bool isLeftDragging;
    private bool isRightDragging;

    private void Start()
    {
        // When no transform is assigned, Camera.main is used; if that also fails only a warning is
        // logged, and the drag and scroll handlers then return early on their null checks.
        if (cameraTransform == null)
        {
            Camera mainCam = Camera.main;
            if (mainCam != null)
            {
                cameraTransform = mainCam.transform;
                return;
            }

            Debug.LogWarning($"[{nameof(CameraDragMover)}] カメラが見つかりません。Camera Transformを手動で設定してください。");
        }
    }

    // =========================
    // ドラッグ開始
    // =========================

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            isLeftDragging = true;
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            isRightDragging = true;
        }
    }

    // =========================
    // ドラッグ中
    // =========================

    public void OnDrag(PointerEventData eventData)
    {
        if (cameraTransform == null)
        {
            return;
        }

        // HandleMove and HandleRotate do not check cameraTransform themselves and rely on the
        // check above.
        if (eventData.button == PointerEventData.InputButton.Left && isLeftDragging)
        {
            HandleMove(eventData.delta);
        }
        else if (eventData.button == PointerEventData.InputButton.Right && isRightDragging)
        {
            HandleRotate(eventData.delta);
        }
    }

    // =========================
    // ドラッグ終了
    // =========================

    public void OnEndDrag(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            isLeftDragging = false;
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            isRightDragging = false;
        }
    }

    // =========================
    // 左ボタンドラッグ：カメラ移動
    // =========================

    private void HandleMove(Vector2 delta)
    {
        Vector3 moveOffset = Vector3.zero;

        if (enableHorizontalMove)
        {
            // Delta is negated so the camera moves against the pointer; e.g. a 50 pixel drag to
            // the right at sensitivity 0.01 moves the camera 0.5 units toward its own left.
            moveOffset += cameraTransform.right * (-delta.x * moveSensitivity);
        }

        if (enableVerticalMove)
        {
            moveOffset += cameraTransform.up * (-delta.y * moveSensitivity);
        }

        cameraTransform.position += moveOffset;

        ClampPositionToLimit();
    }

    // =========================
    // 右ボタンドラッグ：カメラ回転
    // =========================

    private void HandleRotate(Vector2 delta)
    {
        if (enableHorizontalRotate && Mathf.Abs(delta.x) > 0f)
        {
            // Sensitivity is degrees per pixel: a 10 pixel horizontal drag at 0.2 yaws 2 degrees
            // about the camera's local up axis.
            float yawDelta = delta.x * rotateSensitivity;
            cameraTransform.Rotate(Vector3.up, yawDelta, Space.Self);
        }

        if (enableVerticalRotate && Mathf.Abs(delta.y) > 0f)
        {
            float pitchDelta = delta.y * rotateSensitivity;
            // A positive delta.y (pointer moving up) gives a positive turn about the local right
            // axis, which in Unity tilts the view downward.
            cameraTransform.Rotate(Vector3.right, pitchDelta, Space.Self);
        }
    }

    // =========================
    // ズーム（ホイール）
    // =========================

    public void OnScroll(PointerEventData eventData)
    {
        if (!enableZoom)
        {
            return;
        }

        if (cameraTransform == null)
        {
            return;
        }

        float scroll = eventData.scrollDelta.y;
        if (Mathf.Abs(scroll) <= 0f)
        {
            return;
        }

        // A scroll of 1 at sensitivity 1.0 moves the camera 1 unit along its forward; negative
        // scroll moves it back.
        cameraTransform.position += cameraTransform.forward * (scroll * zoomSensitivity);

        ClampPositionToLimit();
    }

    // =========================
    // 移動制限（体勢位置のカメラ条件を使用）
    // =========================

    private void ClampPositionToLimit()
    {
        if (!enablePositionLimit)
        {
            return;
        }

        if (posturePositionController == null)
        {
            return;
        }

        if (cameraTransform == null)
        {
            return;
        }

        // When the controller reports no limit for the current state, the position is left as
        // moved.
        if (!posturePositionController.TryGetCurrentCameraLimit(
            cameraTransform,
            out Transform referenceTransform,
            out Vector3 minOffset,
            out Vector3 maxOffset))
        {
            return;
        }

        if (referenceTransform == null)
        {
            return;
        }

        // The position is expressed in the reference's local space, so the offsets follow its
        // rotation and scale; e.g. with min x -1 and max x 1, a local x of 1.5 becomes 1 before
        // converting back to world space.
        Vector3 localPosition = referenceTransform.InverseTransformPoint(cameraTransform.position);
        localPosition.x = Mathf.Clamp(localPosition.x, minOffset.x, maxOffset.x);
        localPosition.y = Mathf.Clamp(localPosition.y, minOffset.y, maxOffset.y);
        localPosition.z = Mathf.Clamp(localPosition.z, minOffset.z, maxOffset.z);
        cameraTransform.position = referenceTransform.TransformPoint(localPosition);
    }
}
