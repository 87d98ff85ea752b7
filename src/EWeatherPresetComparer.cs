/*
 * Equates EWeatherPreset values with == and returns each value cast to int as its hash code.
 */
using System.Collections.Generic;

public class EWeatherPresetComparer: IEqualityComparer<EWeatherPreset> {

    #region Implementation of IEqualityComparer<in EWeatherPreset>
    public bool Equals(EWeatherPreset x, EWeatherPreset y) {
        return x == y;
    }

    public int GetHashCode(EWeatherPreset obj) {
        return (int)obj;
    }
    #endregion
}
