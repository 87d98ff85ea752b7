using UnityEngine;

public interface IWeatherEffector
{

    /// <summary>
    /// Both effector getters take the effector by ref, so the caller's variable can be written as
    /// well as a value returned.
    /// </summary>
    ClimateAestheticEffector GetAdditiveAestheticEffector(
        ref ClimateAestheticEffector effector);

    ClimateAestheticEffector GetMultiplicativeAestheticEffector(
        ref ClimateAestheticEffector effector);

    void UpdateWeights(IBiomeAffectedObject affectedObject, 
                       float weight, 
                       float time);

    /// <summary>
    /// Affected objects are registered with a weight and a time, later reweighted through
    /// UpdateWeights, and dropped with RemoveAffectedObject.
    /// </summary>
    void AddAffectedObject(IBiomeAffectedObject affectedObject, 
                                  float weight, 
                                  float time);

    void RemoveAffectedObject(IBiomeAffectedObject affectedObject);
    ClimateEffectorConfiguration GetConfiguration();
    float GetWeight(Vector3 position);
    ClimateAestheticEffector GetOverrideEffector(
        ref ClimateAestheticEffector _temporaryEffector);

    /// <summary>
    /// Provided so all actors/environmental effects that use local wind can access
    /// the wind that this weatherEffector is giving off within the bubble.
    /// </summary>
    Vector3 LocalWind { get; }
}
