/*
 * Steps through an ordered list of weather conditions and blends each one with the condition
 * before it, producing a Weather snapshot for a given interpolation value. InitWeatherCondition
 * must run first, and UpdateWeatherCondition then advances the index, keeping the old condition
 * and the last computed wind direction as the start of the next blend. GetWeather is called with
 * an interpolation from 0 to 1 between advances, and it also stores the wind direction that the
 * next advance carries over. Rain and fog strengths come from fixed factors per weather type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Thoracle.ColorHelper;
using static Thoracle.WeatherForecast;

namespace Thoracle {

  public class VisionEnvironment {
    /// <summary>
    /// The condition being shown and the one it blends from; the previous one stays null until the
    /// first advance, so GetWeather shows the first entry unblended.
    /// </summary>
    WeatherCondition currentWeatherCondition;
    WeatherCondition previousWeatherCondition;
    private float scale = (1 / 24.0f);

    float delta;
    float windTransitionTimer = 1;
    /// <summary>
    /// Last wind direction computed by GetWeather; UpdateWeatherCondition copies it into
    /// previousWindDirection so a new blend starts where the last one ended rather than at the old
    /// target.
    /// </summary>
    Vector3 currentWindDirection = Vector3.zero;
    Vector3 previousWindDirection = Vector3.zero;

    VisionControllerOcean controller;
    /// <summary>
    /// Position of the current condition in conditions; entries after it form the forecast.
    /// </summary>
    int idx = 0;
    List<WeatherCondition> conditions;

    public VisionEnvironment(VisionControllerOcean controller) {
      this.controller = controller;
    }

    /// <summary>
    /// Restarts at the first entry of list; an empty list makes ElementAt throw.
    /// </summary>
    public void InitWeatherCondition(List<WeatherCondition> list) {
      this.Reset();
      this.conditions = list;
      currentWeatherCondition = conditions.ElementAt(idx);
    }

    public void UpdateWeatherCondition() {
      if (currentWeatherCondition != null) {
        previousWeatherCondition = currentWeatherCondition;
        previousWindDirection = currentWindDirection;
      }

      // There is no bounds check here, so a following entry must exist or ElementAt throws.
      idx++;
      currentWeatherCondition = conditions.ElementAt(idx);
    }

    // Reset internal lists for new cycle
    public void Reset() {
      // The conditions list is kept; only the position and the blend state are cleared.
      idx = 0;
      currentWeatherCondition = null;
      previousWeatherCondition = null;
      currentWindDirection = Vector3.zero;
      previousWindDirection = Vector3.zero;
    }

    private Vector3 InterpolateWindDirection(Vector3 windDirection_a, Vector3 windDirection_b, float interpolation) {
      float curAngle = Vector3.Angle(Vector3.forward, windDirection_a);
      float desiredAngle = Vector3.Angle(Vector3.forward, windDirection_b);

      //smooth transition, limit the change of direction to 30 degrees
      float maxAngleChange = 30.0f * Mathf.Deg2Rad; // maximale Drehung in Grad
      // RotateTowards turns a toward b by at most 30 degrees, given here in radians, keeping a's
      // length; the Lerp then scales that turn by interpolation. With a and b 90 degrees apart,
      // interpolation 1 gives a turned by 30 degrees, so a large change takes several condition
      // steps.
      Vector3 smoothedWind = Vector3.RotateTowards(windDirection_a, windDirection_b, maxAngleChange, 0f);
      return Vector3.Lerp(windDirection_a, smoothedWind, interpolation);
    }

    private float InterpolateWindIntensity(float windIntensity_a, float windIntensity_b, float i) {
      return Mathf.Lerp(windIntensity_a, windIntensity_b, i);
    }

    private EnvSetup InterpolateEnvironment(EnvSetup a, EnvSetup b, float i) {
      // Starting from a.Clone() means any field not set below keeps a's value; the name always
      // comes from b.
      EnvSetup tmp = a.Clone();

      tmp.m_name = b.m_name;

      // On/off temperature flags cannot blend, so they flip to b's values halfway through.
      if (i >= 0.5f) {
        tmp.m_isFreezingAtNight = b.m_isFreezingAtNight;
        tmp.m_isFreezing = b.m_isFreezing;
        tmp.m_isCold = b.m_isCold;
        tmp.m_isColdAtNight = b.m_isColdAtNight;
        tmp.m_isColdAtNight = b.m_isColdAtNight;
      }

      tmp.m_ambColorDay = Color.Lerp(a.m_ambColorDay, b.m_ambColorDay, i);
      tmp.m_ambColorNight = Color.Lerp(a.m_ambColorNight, b.m_ambColorNight, i);
      tmp.m_fogColorDay = Color.Lerp(a.m_fogColorDay, b.m_fogColorDay, i);
      tmp.m_fogColorEvening = Color.Lerp(a.m_fogColorEvening, b.m_fogColorEvening, i);
      tmp.m_fogColorMorning = Color.Lerp(a.m_fogColorMorning, b.m_fogColorMorning, i);
      tmp.m_fogColorNight = Color.Lerp(a.m_fogColorNight, b.m_fogColorNight, i);
      tmp.m_fogColorSunDay = Color.Lerp(a.m_fogColorSunDay, b.m_fogColorSunDay, i);
      tmp.m_fogColorSunEvening = Color.Lerp(a.m_fogColorSunEvening, b.m_fogColorSunEvening, i);
      tmp.m_fogColorSunMorning = Color.Lerp(a.m_fogColorSunMorning, b.m_fogColorSunMorning, i);
      tmp.m_fogColorSunNight = Color.Lerp(a.m_fogColorSunNight, b.m_fogColorSunNight, i);
      tmp.m_fogDensityDay = Mathf.Lerp(a.m_fogDensityDay, b.m_fogDensityDay, i);
      tmp.m_fogDensityEvening = Mathf.Lerp(a.m_fogDensityEvening, b.m_fogDensityEvening, i);
      tmp.m_fogDensityMorning = Mathf.Lerp(a.m_fogDensityMorning, b.m_fogDensityMorning, i);
      tmp.m_fogDensityNight = Mathf.Lerp(a.m_fogDensityNight, b.m_fogDensityNight, i);
      tmp.m_sunColorDay = Color.Lerp(a.m_sunColorDay, b.m_sunColorDay, i);
      tmp.m_sunColorEvening = Color.Lerp(a.m_sunColorEvening, b.m_sunColorEvening, i);
      tmp.m_sunColorMorning = Color.Lerp(a.m_sunColorMorning, b.m_sunColorMorning, i);
      tmp.m_sunColorNight = Color.Lerp(a.m_sunColorNight, b.m_sunColorNight, i);
      tmp.m_lightIntensityDay = Mathf.Lerp(a.m_lightIntensityDay, b.m_lightIntensityDay, i);
      tmp.m_lightIntensityNight = Mathf.Lerp(a.m_lightIntensityNight, b.m_lightIntensityNight, i);
      tmp.m_sunAngle = Mathf.Lerp(a.m_sunAngle, b.m_sunAngle, i);
      tmp.m_windMin = Mathf.Lerp(a.m_windMin, b.m_windMin, i);
      tmp.m_windMax = Mathf.Lerp(a.m_windMax, b.m_windMax, i);
      tmp.m_rainCloudAlpha = Mathf.Lerp(a.m_rainCloudAlpha, b.m_rainCloudAlpha, i);
      // Ambient sound switches only above 0.75, later than the flags, while music takes b's values
      // at once.
      tmp.m_ambientLoop = i > 0.75f ? b.m_ambientLoop : a.m_ambientLoop;
      tmp.m_ambientVol = i > 0.75f ? b.m_ambientVol : a.m_ambientVol;
      tmp.m_musicEvening = b.m_musicEvening;
      tmp.m_musicMorning = b.m_musicMorning;
      tmp.m_musicDay = b.m_musicDay;
      tmp.m_musicNight = b.m_musicNight;

      return tmp;
    }

    public bool IsWeatherInitialized() {
      return currentWeatherCondition != null;
    }

    public Weather GetWeather(float interpolation) {
      if (currentWeatherCondition == null) {
        return null;
      }

      Weather result = new Weather();
      if (previousWeatherCondition != null) {
        // interpolate environmental stuff
        result.InterpolatedSetup = InterpolateEnvironment(previousWeatherCondition.setup, currentWeatherCondition.setup, interpolation);

        // interpolate intensity
        currentWindDirection = InterpolateWindDirection(previousWindDirection, currentWeatherCondition.WindDirection, interpolation);
        result.InterpolatedWindDirection = currentWindDirection;
        result.InterpolatedWindIntensity = InterpolateWindIntensity(previousWeatherCondition.WindIntensity, currentWeatherCondition.WindIntensity, interpolation);
        // LightRain (0.4) to Thunderstorm (1.0) at interpolation 0.5 gives ClearToRain 0.7.
        result.ClearToRain = InterpolateClearToRain(previousWeatherCondition, currentWeatherCondition, interpolation);
        result.ClearToFog = InterpolateClearToFog(previousWeatherCondition, currentWeatherCondition, interpolation);

        // weather visuals
        result.weatherType = interpolation > 0.5f ? currentWeatherCondition.weatherConditionType : previousWeatherCondition.weatherConditionType;
      }
      else {
        // With no previous condition the current one is shown as is, and its wind direction
        // becomes the start for the next advance.
        result.InterpolatedSetup = currentWeatherCondition.setup;
        result.weatherType = currentWeatherCondition.weatherConditionType;
        result.InterpolatedWindDirection = currentWeatherCondition.WindDirection;
        currentWindDirection = currentWeatherCondition.WindDirection;
        result.InterpolatedWindIntensity = currentWeatherCondition.WindIntensity;
        result.ClearToRain = GetClearToRainFactor(currentWeatherCondition);
        result.ClearToFog = GetClearToFogFactor(currentWeatherCondition);
      }
      // Interpolation spans one twenty-fourth of the day fraction: simulatedDayFraction 0.25 at
      // interpolation 0.5 gives 0.25 + 0.5/24 ≈ 0.2708.
      result.currentDayFraction = currentWeatherCondition.simulatedDayFraction + interpolation / 24.0f;

      // The forecast holds only the entries after the current index, so at the last entry it is
      // empty.
      List<WeatherCondition> following = new List<WeatherCondition>();
      for (int i = idx + 1; i < conditions.Count; i++) {
        following.Add(conditions[i]);
      }

      result.followingWeatherConditions = following;

      // This runs after every other field is set, so ColorHelper gets the complete snapshot.
      result.SkyColors = ColorHelper.GetValheimColors(result);

      return result;
    }

    /// <summary>
    /// Returns the current factor alone when there is no previous condition, and 0 when both are
    /// null.
    /// </summary>
    private float InterpolateClearToRain(WeatherCondition last, WeatherCondition current, float interpolation) {
      if (last == null) {
        if (current != null) {
          return GetClearToRainFactor(current);
        }
        else {
          return 0.0f;
        }
      }
      return Mathf.Lerp(GetClearToRainFactor(last), GetClearToRainFactor(current), interpolation);
    }

    private float InterpolateClearToFog(WeatherCondition last, WeatherCondition current, float interpolation) {
      if (last == null) {
        if (current != null) {
          return GetClearToFogFactor(current);
        }
        else {
          return 0.0f;
        }
      }
      return Mathf.Lerp(GetClearToFogFactor(last), GetClearToFogFactor(current), interpolation);
    }

    /// <summary>
    /// Rain strength rises with severity; every other type and a null condition give 0.
    /// </summary>
    private float GetClearToRainFactor(WeatherCondition cond) {
      if (cond != null) {
        switch (cond.weatherConditionType) {
          case WeatherConditionType.LightRain: {
            return 0.4f;
          }
          case WeatherConditionType.Rain: {
            return 0.7f;
          }
          case WeatherConditionType.Thunderstorm: {
            return 1.0f;
          }
        }
      }
      return 0;
    }

    /// <summary>
    /// Only Misty counts as fog, always at full strength 1.
    /// </summary>
    private float GetClearToFogFactor(WeatherCondition cond) {
      if (cond != null && cond.weatherConditionType.Equals(WeatherConditionType.Misty)) {
        return 1.0f;
      }
      return 0;
    }
  }
}
