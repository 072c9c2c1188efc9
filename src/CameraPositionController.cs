/*
 * Places one camera at a per-character target. The character index is used as an array position,
 * so index 2 needs at least three targets. OnBaseCharacterChanged copies the target's world
 * position and rotation. A missing camera, array or target, or an out-of-range index, only logs a
 * warning and leaves the camera where it was.
 */
using UnityEngine;

/// <summary>
/// ベースキャラクター切替時にカメラをキャラクターごとの位置へ移動するコントローラー
/// BaseCharacterSwitcherから通知を受ける
/// </summary>
public class CameraPositionController : MonoBehaviour
{
    [Header("カメラ設定")]
    [Tooltip("移動させるカメラのTransform")]
    [SerializeField] private Transform cameraTransform;

    [Tooltip("キャラクター別のカメラ位置（インデックス=キャラクター番号）")]
    [SerializeField] private Transform[] characterCameraTargets;

    /// <summary>
    /// ベースキャラクター変更時のコールバック（BaseCharacterSwitcherから呼ばれる）
    /// </summary>
    public void OnBaseCharacterChanged(int characterIndex)
    {
        if (cameraTransform == null || characterCameraTargets == null ||
            characterIndex < 0 || characterIndex >= characterCameraTargets.Length ||
            characterCameraTargets[characterIndex] == null)
        {
            Debug.LogWarning($"[CameraPositionController] キャラクター({characterIndex})のカメラ位置が設定されていません");
            return;
        }

        cameraTransform.position = characterCameraTargets[characterIndex].position;
        cameraTransform.rotation = characterCameraTargets[characterIndex].rotation;
    }
}
