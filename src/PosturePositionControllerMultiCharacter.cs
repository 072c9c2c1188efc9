/*
 * Snaps character bodies, attached objects and cameras onto target Transforms chosen by the
 * current character index together with a posture index. The posture controller calls
 * MoveToPosturePosition when it starts, when the character changes and when the posture changes.
 * That lookup pairs the posture with the switcher's CurrentIndex and applies the first matching
 * setting. Camera reset buttons and TryGetCurrentCameraLimit instead read the posture from the
 * linked posture controller, falling back to posture 0 when it is unassigned, and they use only
 * the setting's camera entries. Button listeners are added in Start and removed in OnDestroy
 * through stored delegates.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// キャラクー毎・体勢毎の位置移動管理
/// キャラクター表示や体勢変更時に、キャラクーに応じた初期位置へ自動移動
/// 各キャラクー＆体勢の組み合わせで複数オブジェクトの位置を管理可能
/// </summary>
public class PosturePositionControllerMultiCharacter : MonoBehaviour
{
    [Header("必須参照")]
    [SerializeField] private BaseCharacterSwitcher baseCharacterSwitcher;

    /// <summary>
    /// Without this reference, camera resets and camera limits always use posture 0, whatever
    /// posture is actually shown.
    /// </summary>
    [Tooltip("カメラリセット時に現在体勢を取得するための参照")]
    [SerializeField] private PostureActionControllerMultiCharacter postureActionController;

    [Header("移動時間設定")]
    [Tooltip("位置移動のアニメーション時間（0で即座に移動）")]
    [SerializeField] private float movementDuration = 0.2f;
    [Tooltip("回転移動のアニメーション時間")]
    [SerializeField] private float rotationDuration = 0.2f;

    [Header("キャラクター+体勢+移動先設定")]
    [SerializeField] private CharacterPosturePositionSetting[] positionSettings;

    [Header("デバッグ設定")]
    [Tooltip("設定不足時に警告ログを表示する")]
    [SerializeField] private bool enableWarningLog = true;

    [Header("カメラリセット設定")]
    [Tooltip("押すと現在キャラクター・現在体勢のCameraPositionsに合わせてカメラ位置・回転をリセットするUIボタン")]
    [SerializeField] private Button[] cameraResetButtons;

    private Coroutine currentMovementCoroutine;
    private Coroutine currentRotationCoroutine;
    /// <summary>
    /// Kept at the same indices as cameraResetButtons so OnDestroy can remove each listener from
    /// its own button. Slots for null buttons stay null.
    /// </summary>
    private UnityAction[] cameraResetActions;

    private void Start()
    {
        if (baseCharacterSwitcher == null)
        {
            Debug.LogWarning("[PosturePositionControllerMultiCharacter] BaseCharacterSwitcherが設定されていません");
        }

        RegisterCameraResetButtons();
    }

    private void RegisterCameraResetButtons()
    {
        if (cameraResetButtons == null || cameraResetButtons.Length == 0)
        {
            return;
        }

        cameraResetActions = new UnityAction[cameraResetButtons.Length];
        for (int i = 0; i < cameraResetButtons.Length; i++)
        {
            var button = cameraResetButtons[i];
            if (button == null)
            {
                continue;
            }

            // Every button gets the same handler, so any reset button resets all cameras of the
            // current setting.
            UnityAction action = ResetCameraToCurrentPosture;
            cameraResetActions[i] = action;
            button.onClick.AddListener(action);
        }
    }

    /// <summary>指定カメラTransform用の移動制限情報（ローカル軸境界）を取得する</summary>
    public bool TryGetCurrentCameraLimit(Transform cameraTransform, out Transform basis, out Vector3 localMin, out Vector3 localMax)
    {
        // The out values are cleared first, so every false return leaves a null basis and zero
        // bounds.
        basis = null;
        localMin = Vector3.zero;
        localMax = Vector3.zero;

        if (cameraTransform == null || baseCharacterSwitcher == null)
        {
            return false;
        }

        int currentCharacterIndex = baseCharacterSwitcher.CurrentIndex;
        // The character index comes from this component's own switcher reference, and the posture
        // comes from the posture controller's stored index.
        int currentPostureIndex = postureActionController != null ? postureActionController.CurrentPostureIndex : 0;

        var setting = GetPositionSetting(currentCharacterIndex, currentPostureIndex);
        if (setting == null || setting.cameraPositions == null)
        {
            return false;
        }

        for (int i = 0; i < setting.cameraPositions.Length; i++)
        {
            var cameraPair = setting.cameraPositions[i];
            // Entries with useLimit off are skipped, so a later entry for the same camera can
            // still supply the limit.
            if (cameraPair == null || !cameraPair.useLimit)
            {
                continue;
            }

            if (cameraPair.cameraTransform != cameraTransform || cameraPair.targetPosition == null)
            {
                continue;
            }

            basis = cameraPair.targetPosition;
            // Min and Max are taken per axis, so bounds entered in swapped order still form a
            // valid box. For example, a min offset of (0.5, -1, 0) and a max offset of (-0.5, 1,
            // 0) become localMin (-0.5, -1, 0) and localMax (0.5, 1, 0).
            localMin = Vector3.Min(cameraPair.localMinOffset, cameraPair.localMaxOffset);
            localMax = Vector3.Max(cameraPair.localMinOffset, cameraPair.localMaxOffset);
            return true;
        }

        return false;
    }

    /// <summary>現在キャラクター・現在体勢のCameraPositionsに合わせてカメラを即時リセットする</summary>
    public void ResetCameraToCurrentPosture()
    {
        if (baseCharacterSwitcher == null)
        {
            if (enableWarningLog)
            {
                Debug.LogWarning("[PosturePositionControllerMultiCharacter] BaseCharacterSwitcherが設定されていません");
            }
            return;
        }

        int currentCharacterIndex = baseCharacterSwitcher.CurrentIndex;
        int currentPostureIndex = postureActionController != null ? postureActionController.CurrentPostureIndex : 0;

        var setting = GetPositionSetting(currentCharacterIndex, currentPostureIndex);
        // An empty camera list is treated the same as a missing setting: a warning when enabled,
        // and no change.
        if (setting == null || setting.cameraPositions == null || setting.cameraPositions.Length == 0)
        {
            if (enableWarningLog)
            {
                Debug.LogWarning($"[PosturePositionControllerMultiCharacter] カメラリセット用設定なし: CharacterIndex={currentCharacterIndex}, PostureIndex={currentPostureIndex}");
            }
            return;
        }

        // Only cameras move here; character and accessory entries of the same setting are left
        // alone. Every complete camera entry is applied, whether or not its useLimit is on.
        for (int i = 0; i < setting.cameraPositions.Length; i++)
        {
            var cameraPair = setting.cameraPositions[i];
            if (cameraPair == null || cameraPair.cameraTransform == null || cameraPair.targetPosition == null)
            {
                continue;
            }

            // The world position is copied immediately. Rotation and local scale follow only when
            // the entry asks for them.
            cameraPair.cameraTransform.position = cameraPair.targetPosition.position;

            if (cameraPair.syncRotation)
            {
                cameraPair.cameraTransform.rotation = cameraPair.targetPosition.rotation;
            }

            if (cameraPair.syncScale)
            {
                cameraPair.cameraTransform.localScale = cameraPair.targetPosition.localScale;
            }
        }
    }

    /// <summary>
    /// 指定体勢の現在キャラクーに応じた位置へ移動
    /// 毎フレーム呼び出し可能
    /// </summary>
    public void MoveToPosturePosition(int postureIndex)
    {
        // Without a switcher or any settings there is nothing to look up, so the call returns
        // silently, without the missing-setting warning.
        if (baseCharacterSwitcher == null || positionSettings == null)
        {
            return;
        }

        int currentCharacterIndex = baseCharacterSwitcher.CurrentIndex;
        var setting = GetPositionSetting(currentCharacterIndex, postureIndex);

        if (setting == null)
        {
            if (enableWarningLog)
            {
                Debug.LogWarning($"[PosturePositionControllerMultiCharacter] 移動設定が見つかりません: CharacterIndex={currentCharacterIndex}, PostureIndex={postureIndex}");
            }
            return;
        }

        // Applies the whole setting: characters first, then accessories, then cameras.
        ApplyPositionSetting(setting);
    }

    /// <summary>
    /// First match wins. Null entries are skipped, and null is returned when nothing matches.
    /// </summary>
    private CharacterPosturePositionSetting GetPositionSetting(int characterIndex, int postureIndex)
    {
        if (positionSettings == null)
        {
            return null;
        }

        for (int i = 0; i < positionSettings.Length; i++)
        {
            var setting = positionSettings[i];
            if (setting != null && setting.characterIndex == characterIndex && setting.postureIndex == postureIndex)
            {
                return setting;
            }
        }

        return null;
    }

    private void ApplyPositionSetting(CharacterPosturePositionSetting setting)
    {
        if (setting == null)
        {
            return;
        }

        if (setting.characterObjectPositions != null)
        {
            for (int i = 0; i < setting.characterObjectPositions.Length; i++)
            {
                var pair = setting.characterObjectPositions[i];
                // Entries missing either Transform are skipped silently, and the remaining entries
                // are still applied.
                if (pair != null && pair.characterTransform != null && pair.targetPosition != null)
                {
                    MoveCharacterToTarget(pair.characterTransform, pair.targetPosition, pair.syncRotation, pair.syncScale);
                }
            }
        }

        if (setting.accessoryPositions != null)
        {
            for (int i = 0; i < setting.accessoryPositions.Length; i++)
            {
                var pair = setting.accessoryPositions[i];
                if (pair != null && pair.accessoryTransform != null && pair.targetPosition != null)
                {
                    MoveTransformToTarget(pair.accessoryTransform, pair.targetPosition, pair.syncRotation, pair.syncScale);
                }
            }
        }

        if (setting.cameraPositions != null)
        {
            for (int i = 0; i < setting.cameraPositions.Length; i++)
            {
                var cameraPair = setting.cameraPositions[i];
                if (cameraPair != null && cameraPair.cameraTransform != null && cameraPair.targetPosition != null)
                {
                    MoveTransformToTarget(cameraPair.cameraTransform, cameraPair.targetPosition, cameraPair.syncRotation, cameraPair.syncScale);
                }
            }
        }
    }

    /// <summary>
    /// Checks both Transforms, then hands the move to MoveTransformToTarget with the same flags.
    /// </summary>
    private void MoveCharacterToTarget(Transform characterTransform, Transform targetTransform, bool syncRotation, bool syncScale)
    {
        if (characterTransform == null || targetTransform == null)
        {
            return;
        }

        MoveTransformToTarget(characterTransform, targetTransform, syncRotation, syncScale);
    }

    /// <summary>
    /// Copies the target's world position, and when asked, its world rotation and its local scale.
    /// Because local scale is copied, source and target have the same world size only when their
    /// parents are scaled alike.
    /// </summary>
    private void MoveTransformToTarget(Transform source, Transform target, bool syncRotation, bool syncScale)
    {
        if (source == null || target == null)
        {
            return;
        }

        if (movementDuration <= 0)
        {
            source.position = target.position;

            if (syncRotation)
            {
                source.rotation = target.rotation;
            }

            if (syncScale)
            {
                source.localScale = target.localScale;
            }

            return;
        }

        source.position = target.position;

        if (syncRotation)
        {
            source.rotation = target.rotation;
        }

        if (syncScale)
        {
            source.localScale = target.localScale;
        }
    }

    private void OnDestroy()
    {
        if (currentMovementCoroutine != null)
        {
            StopCoroutine(currentMovementCoroutine);
        }

        if (currentRotationCoroutine != null)
        {
            StopCoroutine(currentRotationCoroutine);
        }

        // Walks the button array with the same indices used at registration, so each stored
        // delegate is removed from the button it was added to.
        if (cameraResetButtons != null && cameraResetActions != null)
        {
            for (int i = 0; i < cameraResetButtons.Length; i++)
            {
                var button = cameraResetButtons[i];
                var action = cameraResetActions[i];
                if (button != null && action != null)
                {
                    button.onClick.RemoveListener(action);
                }
            }
        }
    }
}

/// <summary>
/// One entry per pair of character and posture. The position controller matches both indices
/// exactly, with no fallback to another posture or character.
/// </summary>
[System.Serializable]
public class CharacterPosturePositionSetting
{
    [Tooltip("対象キャラクターのインデックス（BaseCharacterSwitcherのインデックス）")]
    public int characterIndex;

    [Tooltip("対象体勢のインデックス")]
    public int postureIndex;

    [Tooltip("キャラクター本体オブジェクトと移動先（複数設定可）")]
    public CharacterObjectPositionPair[] characterObjectPositions;

    [Tooltip("キャラクターに付属するオブジェクトと、それぞれの移動先（複数設定可）")]
    public AccessoryPositionPair[] accessoryPositions;

    [Tooltip("カメラと移動先（複数設定可）。体勢変更時にカメラを指定位置へ瞬間移動したい場合に設定")]
    public PostureCameraPositionPair[] cameraPositions;
}

/// <summary>
/// Used in three places: posture moves through ApplyPositionSetting, instant camera resets, and the
/// drag limits returned by TryGetCurrentCameraLimit.
/// </summary>
[System.Serializable]
public class PostureCameraPositionPair
{
    [Tooltip("移動させるカメラのTransform（通常はMain Cameraまたはその親リグ）")]
    public Transform cameraTransform;

    [Tooltip("カメラの移動先TargetTransform")]
    public Transform targetPosition;

    /// <summary>
    /// Copies the target's local scale, not its world scale.
    /// </summary>
    [Tooltip("カメラのスケールも合わせるか")]
    public bool syncScale = false;

    [Tooltip("カメラの回転も合わせるか")]
    public bool syncRotation = true;

    [Header("移動制限（targetPositionのローカル軸基準）")]
    [Tooltip("trueのときCameraDragMoverからの移動をこの範囲にクランプする")]
    public bool useLimit = true;

    [Tooltip("targetPositionのローカル座標での最小オフセット（X=右, Y=上, Z=前）")]
    public Vector3 localMinOffset = new Vector3(-0.5f, -0.5f, -0.5f);

    [Tooltip("targetPositionのローカル座標での最大オフセット（X=右, Y=上, Z=前）")]
    public Vector3 localMaxOffset = new Vector3(0.5f, 0.5f, 0.5f);
}

[System.Serializable]
public class CharacterObjectPositionPair
{
    [Tooltip("移動させるキャラクター本体のTransform")]
    public Transform characterTransform;

    [Tooltip("キャラクター本体の移動先TargetTransform")]
    public Transform targetPosition;

    [Tooltip("キャラクター本体のスケールも合わせるか")]
    public bool syncScale = false;

    [Tooltip("キャラクター本体の回転も合わせるか")]
    public bool syncRotation = true;
}

[System.Serializable]
public class AccessoryPositionPair
{
    [Tooltip("移動させる付属品のTransform")]
    public Transform accessoryTransform;

    [Tooltip("付属品の移動先TargetTransform")]
    public Transform targetPosition;

    [Tooltip("付属品のスケールも合わせるか")]
    public bool syncScale = false;

    [Tooltip("付属品の回転も合わせるか")]
    public bool syncRotation = true;
}
