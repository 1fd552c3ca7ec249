/*
 * Plain data holder for one blended weather snapshot, filled field by field by
 * VisionEnvironment.GetWeather, including the conditions still to come.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Thoracle {

  public class Weather {
    public float currentDayFraction;
    public Vector3 InterpolatedWindDirection;
    public float InterpolatedWindIntensity;
    public EnvSetup InterpolatedSetup;
    public ColorHelper.ValheimColors SkyColors;
    public WeatherForecast.WeatherConditionType weatherType;
    public List<WeatherForecast.WeatherCondition> followingWeatherConditions;
    public float ClearToRain;
    public float ClearToFog;
    public float FogToRain;

    public float GetCurrentDayFraction() {
      return currentDayFraction;
    }
  }
}
