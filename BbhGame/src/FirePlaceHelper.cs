/*
 * Makes a light flicker: at random intervals it picks a new target range for its own Light and,
 * from the same random value, new shadow strength and intensity targets for ShadowCastingLight.
 * Every frame it then moves all three a tenth of the way toward their targets.
 */
using UnityEngine;
public class FirePlaceHelper : MonoBehaviour
{
  public float BaseRange = 6f;
  public float RandomRange = 2f;
  public float BaseDelay = 0.2f;
  public float DelayRange = 0.2f;
  
  public float ShadowStrengthBase = 0.5f;
  public float ShadowStrengthRange = 0.2f;
  public float ShadowIntensityRange = 0.2f;
  
  public Light ShadowCastingLight;
  
  float Range = 0f;
  
  Light _Light;
  float _Delta = 0f;
  float _CurrentDelayTarget = 0f;
  float _TargetRange = 0f;
  float _CurrentRange = 0f;
  
  float _ShadowStart = 0f;
  float _ShadowCurrent = 0f;
  float _ShadowTarget = 0;
  float _ShadowLight_BaseRange = 0f;
  float _ShadowLight_TargetRange = 0f;
  float _ShadowLight_CurrentRange = 0f;
  // Use this for initialization
  void Start ()
  {
    _Light = GetComponent<Light>();
    // With the defaults the interval is 0.2 ± 0.2, so between 0 and 0.4 seconds.
    _CurrentDelayTarget = BaseDelay + UnityEngine.Random.Range(-DelayRange, DelayRange);
    
    // Start reads ShadowCastingLight without a null check, so it must be assigned before Start
    // runs. Its starting intensity becomes the centre of the intensity flicker.
    _ShadowStart = ShadowCastingLight.shadowStrength;
    _ShadowLight_BaseRange = ShadowCastingLight.intensity;
  }
  
  // Update is called once per frame
  void Update ()
  {
    if(_Light != null)
    {
      _Delta += Time.deltaTime;
      if(_Delta > _CurrentDelayTarget)
      {
        _Delta = 0f;
        _CurrentDelayTarget = BaseDelay + UnityEngine.Random.Range(-DelayRange, DelayRange);
        float Value = 0f;
        
        float RangeValue = UnityEngine.Random.Range(-RandomRange, RandomRange);
        
        // Scales the offset to the range -1 to 1 and avoids dividing by zero when RandomRange is
        // 0.
        Value = RandomRange != 0f ? RangeValue/RandomRange : 0f;
        
        // For example, with defaults and RangeValue = -1: Value is -0.5, the target range is 5,
        // the shadow target is 0.5 - 0.1 = 0.4, and the intensity target is the starting intensity
        // minus 0.1.
        _TargetRange = RangeValue + BaseRange;
        
        _ShadowTarget = Value * ShadowStrengthRange + ShadowStrengthBase;
        _ShadowLight_TargetRange = Value * ShadowIntensityRange + _ShadowLight_BaseRange;
      }
      
      // The current values start at 0, so the light grows from 0 toward 5 in steps of 0.5, then
      // 0.95, and so on. Each step is per frame, so the speed depends on frame rate.
      _CurrentRange += (_TargetRange - _CurrentRange) * 0.1f;
      
      _Light.range = _CurrentRange;
      
      if(ShadowCastingLight != null)
      {
        _ShadowCurrent += (_ShadowTarget - _ShadowCurrent) * 0.1f;
        ShadowCastingLight.shadowStrength = _ShadowCurrent;
        
        _ShadowLight_CurrentRange += (_ShadowLight_TargetRange - _ShadowLight_CurrentRange) * 0.1f;
        ShadowCastingLight.intensity = _ShadowLight_CurrentRange;
      }
    }
  }
}
