/// <summary>
/// ボーンの軸
/// </summary>
public enum BoneAxis
{
    /// <summary>
    /// Picks which component of the bone's scale or position changes.
    /// </summary>
    X,
    Y,
    Z
}
