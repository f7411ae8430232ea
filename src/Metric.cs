/// <summary>
/// Event kinds for Metrics.post; each name is sent as the operation.
/// </summary>
public enum Metric {
    LAUNCH,
    UPDATE
}
