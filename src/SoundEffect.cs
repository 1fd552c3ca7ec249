using UnityEngine;

namespace Thoracle
{
    // A sound of the vision, played at its target in its weather and time of day.
    public class SoundEffect
    {
        public enum DayTime
        {
            Day,
            Night
        }

        public WeatherForecast.WeatherConditionType weatherConditionType;
        public Transform target;
        public GameObject prefab;
        public float m_minVol = 1f;
        public float m_maxVol = 1f;
        public float m_minDelay;
        public float m_maxDelay;
        public bool m_loop;
        public bool isPlaying;
        private DayTime? dayTime;

        public void SetDayTime(DayTime dayTime)
        {
            this.dayTime = dayTime;
        }

        public void SetPrefab(GameObject prefab)
        {
            this.prefab = prefab;
        }

        public void SetDelay(float min, float max)
        {
            m_minDelay = min;
            m_maxDelay = max;
        }

        public bool IsConditionMet(Weather weather, float dayFraction)
        {
            // A sound already playing is never started again, and one for a different weather
            // never starts.
            if (isPlaying || weather.weatherType != weatherConditionType)
            {
                return false;
            }
            // The middle half of the day counts as day: 0.5 is day, while 0.25 and 0.75 themselves
            // count as night.
            bool day = dayFraction > 0.25f && dayFraction < 0.75f;
            // With no time of day set, the sound plays at any time.
            return dayTime == null || day == (dayTime == DayTime.Day);
        }

        // Hours of the vision the weather still holds: the rest of this hour and the following hours of the same weather.
        public float GetPlayTime(Weather weather, float dayFraction)
        {
            float hours = 1f - Utils.Frac(dayFraction * 24f);
            // Each following entry with the same weather adds one full hour.
            foreach (var condition in weather.followingWeatherConditions)
            {
                if (condition.weatherConditionType != weatherConditionType)
                {
                    // Counting stops at the first different weather, so later matching hours are
                    // never added.
                    break;
                }
                hours += 1f;
            }
            return hours;
        }
    }
}
