/// <summary>
/// ユニットから EvaluateDriver を呼べるようにする共通IF
/// </summary>
public interface ISliderEvaluator
{
    /// <summary>
    /// 評価の一時停止/再開（グループ一括制御用）
    /// </summary>
    void SetEvaluationSuppressed(bool suppress);

    /// <summary>
    /// スナップショット適用/リセット直後の状態リセット
    /// </summary>
    void ResetInternalState();
}
