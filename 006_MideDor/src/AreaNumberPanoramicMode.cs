/// <summary>
/// Pairs a detection area base value with an area number.
/// </summary>
public class AreaNumberPanoramicMode : DetectionArea3 {
  int _AreaNumber = 0;
  public int AreaNumber {
    get => _AreaNumber;
    set => _AreaNumber = value;
  }

  public AreaNumberPanoramicMode(int baseValue, int areaNumber) {
    base.Initialize(baseValue);
    AreaNumber = areaNumber;
  }
}
