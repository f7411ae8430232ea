/// <summary>
/// The monitor camera values that can be adjusted and locked.
/// </summary>
public enum ConfigAttribute {
    X,
    Y,
    Z,
    RX,
    RY,
    RZ,
    FOV
}
