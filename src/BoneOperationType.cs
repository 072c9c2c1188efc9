/// <summary>
/// ボーン操作の種類
/// </summary>
public enum BoneOperationType
{
    /// <summary>
    /// スケール変更操作
    /// </summary>
    Scale,

    /// <summary>
    /// ポジション変更操作
    /// </summary>
    Position
}
