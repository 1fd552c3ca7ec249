/*
 * Runs a timed weather "vision" on a sphere object, stepping through an hourly Ocean-biome
 * forecast. StartVision(GameObject, int) finds or adds the controller on the sphere and calls
 * Initialize on it. Initialize must run before StartVision(list), because StartVision(list) uses
 * the environment and sphere that Initialize sets. Initialize adds or reactivates the Ocean and
 * Sky components, adds the audio manager and makes the sphere's material colour transparent.
 * Update then advances interpolation, a 0–1 fraction of the current hour, and increments
 * currentForecastIdx on each rollover. When the index passes the last entry, DestroyVision ends
 * sky, ocean and audio and restores the original colour.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Thoracle;
using UnityEngine;

namespace Thoracle
{
    public class VisionControllerOcean:MonoBehaviour, ThoracleMod.IThoracleController
    {
      
        /// <summary>
        /// Both stay -1 until Initialize copies them from the Ocean component.
        /// </summary>
        private float horizon = -1 ;
        private float horizonAngle = -1 ;
        /// <summary>
        /// Stays null until StartVision(list) accepts a non-empty list, and Update returns early
        /// while it is null.
        /// </summary>
        private List<WeatherForecast.WeatherCondition> forecast;
        /// <summary>
        /// Holds one entry per ChildObject key; the ContainsKey check in Initialize stops a
        /// repeated Initialize from calling Dictionary.Add on an existing key, which would throw.
        /// </summary>
        private Dictionary<Registry.ChildObject, Transform> registeredTransforms = new Dictionary<Registry.ChildObject, Transform>();  
        /// <summary>
        /// Fraction of the current simulated hour, kept between 0 and just under 1 by
        /// UpdateInterpolation.
        /// </summary>
        private float interpolation;
        private int currentForecastIdx;
        
        private float startDayFraction = 0;  
        private GameObject outerSphere ;
        /// <summary>
        /// originalColorSet means originalColor has been captured; originalColorActive means the
        /// material currently shows it rather than the alpha-0 variant that Initialize writes.
        /// </summary>
        private Color originalColor;
        private bool originalColorSet = false;
        private bool originalColorActive = true;
        private VisionEnvironment thoracleEnvironment;
        private ThoracleAudioMan thoracleAudioMan;
        private bool active;
            
        /// <summary>
        /// A negative value means GetWeather has no cached result yet.
        /// </summary>
        private float lastRequestedInterpolation = -1.0f ;
        /// <summary>
        /// Real seconds per forecast hour, read once when the component is created.
        /// </summary>
        private float simulatedHourLengthInSeconds = ThoracleMod.getHourLength();

        /// <summary>
        /// Checks the WearNTear on the root and on every descendant; GetComponentsInChildren also
        /// returns the root's own component.
        /// </summary>
        private void analyze(GameObject targetSphere)
        {
            var wnt = targetSphere.GetComponent<WearNTear>();
            analyzeWearNTear(wnt);
            var all = targetSphere.GetComponentsInChildren<WearNTear>();
            for (int i = 0; i < all.Length; i++)
            {
                analyzeWearNTear(all[i]);
            }
            
        }


        /// <summary>
        /// Reads the non-public m_renderers list by reflection and logs each entry that is null or
        /// has a null gameObject, tagged with the owner's name; it does nothing for a null
        /// component or a null list.
        /// </summary>
        private void analyzeWearNTear(WearNTear wearNTear)
        {
            
            if(wearNTear != null)
            {
                string name = "<null>";
                if (wearNTear.gameObject != null)
                    name = wearNTear.gameObject.name;
                
                var renderersField = typeof(WearNTear).GetField("m_renderers",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                var list = (List<Renderer>)renderersField.GetValue(wearNTear);
                
                if (list != null)
                {
                    foreach (var r in  list){
                        if (r == null){
                            Debug.Log("Renderer is null " + name);
                        } else if (r.gameObject == null){
                            Debug.Log("Renderer.gameObject is null " + name);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The returned controller is the one on targetSphere, which need not be this instance; all
        /// further state lives on that controller.
        /// </summary>
        public VisionControllerOcean StartVision(GameObject targetSphere, int noOfHours)
        {

            bool lDebug = false;
            VisionControllerOcean controller = targetSphere.GetComponent<VisionControllerOcean>();
            if (controller == null)
            {
                controller = targetSphere.AddComponent<VisionControllerOcean>();
            }
            controller.Initialize(targetSphere);
            analyze(targetSphere);

            float dayFraction = EnvMan.instance.GetDayFraction();
            // Rounds down to the current hour and adds one to start at the next hour, e.g.
            // fraction 0.51 gives 12.24, then 12 + 1 = 13.
            int startHour = (int)(dayFraction * 24) + 1;

            int currentDay = EnvMan.instance.GetDay();

            if(lDebug)
                Debug.Log("Day "+ currentDay + "  fraction " + dayFraction + " startHour " + startHour );
        
            // if animation stared a day, we start in the next day
            if (startHour >= 24)
            {
                // Only reachable from hour 23, e.g. fraction 0.99 gives 23 + 1 = 24, which becomes
                // hour 0 of the next day.
                startHour = 0;
                currentDay++;
                
            }

            // Requests noOfHours hourly entries for the Ocean biome at the world origin, starting
            // from the adjusted day and hour.
            List<WeatherForecast.WeatherCondition> forecast =
                WeatherForecast.GetForecast(currentDay, startHour, noOfHours,
                    Heightmap.Biome.Ocean ,Vector3.zero);
        
            if(lDebug)             
                Debug.Log("*** Forecast, startDay " + currentDay + ", starthour " + startHour );
            foreach (var entry in forecast){
                float localHour = entry.simulatedDayFraction * 24;
                // Signed angle in degrees around the up axis between forward and the wind; it is
                // used only in the debug log below.
                float windDirection = Vector3.SignedAngle(Vector3.forward, entry.WindDirection, Vector3.up); 
                if(lDebug)             
                    Debug.Log( $" h {localHour} fraction {entry.simulatedDayFraction} , {entry.setup.m_name}, wind {entry.WindDirection}, angle {windDirection}, strength {entry.WindIntensity} " );
            }
            
            // Does nothing if that controller is already active or the list is empty, but the
            // controller is still returned.
            controller.StartVision( forecast);

            return controller;
        }

        /// <summary>
        /// Table lookup from a condition type and a DayTime to a fixed day and hour; types not
        /// listed return false with both outputs left at -1.
        /// </summary>
        private bool DetermineStartTime(WeatherForecast.WeatherConditionType type, 
            DayTime dayTime, 
            out int startDay, 
            out int startHour)
        {
            bool rv = true;
            startDay = -1;
            startHour = -1;
            
            switch (type) {
                case (WeatherForecast.WeatherConditionType.Clear):
                        switch (dayTime) {
                        case DayTime.Night:startDay = 2; startHour = 0;  break;
                        case DayTime.Morning: startDay = 2; startHour = 3;  break;
                        case DayTime.Day: startDay = 10; startHour = 14;  break;
                        case DayTime.Evening: startDay = 2; startHour = 17;  break;
                    }
                    break;
                case (WeatherForecast.WeatherConditionType.Rain):
                        switch (dayTime)
                        {
                            case DayTime.Night: startDay = 5; startHour = 0;  break;
                            case DayTime.Morning: startDay = 9; startHour = 5;  break;
                            case DayTime.Day: startDay = 39; startHour = 13;  break;
                            case DayTime.Evening: startDay = 63; startHour = 17;  break;
                        }
                    break;
                case (WeatherForecast.WeatherConditionType.LightRain):
                        switch (dayTime) {
                        case DayTime.Night: startDay = 2; startHour = 22; break;
                        case DayTime.Morning: startDay = 3; startHour = 5; break;
                        case DayTime.Day: startDay = 7; startHour = 11; break;
                        case DayTime.Evening: startDay = 31; startHour = 17;break;
                    }
                    break;
                case (WeatherForecast.WeatherConditionType.Misty):
                        switch (dayTime) {
                        case DayTime.Night: startDay = 21; startHour = 0 ;break;
                        case DayTime.Morning: startDay = 84; startHour = 3 ;break;
                        case DayTime.Day: startDay = 5; startHour = 11 ;break;
                        case DayTime.Evening: startDay = 5; startHour = 17 ;break;
                    }
                    break;
                case(WeatherForecast.WeatherConditionType.Thunderstorm) :
                        switch (dayTime)
                        {
                            case DayTime.Night: startDay = 11; startHour = 2;  break;
                            case DayTime.Morning: startDay = 11; startHour = 5;  break;
                            case DayTime.Day: startDay = 15; startHour = 11;  break;
                            case DayTime.Evening: startDay = 15; startHour = 17;  break;
                        }
                    break;
                default: rv = false; break;
            }
            return rv;
        }
        
        
        /// <summary>
        /// The four time slots used as keys by DetermineStartTime.
        /// </summary>
        private enum DayTime
        {
            Morning,
            Day,
            Evening,
            Night,
        }

        /// <summary>
        /// Returns the sphere bound by Initialize; it is null before the first Initialize.
        /// </summary>
        public GameObject GetMainObject()
        {
          return outerSphere;
        }
        
       
        /// <summary>
        /// Depth-first: sets the layer on obj and on every descendant; a null obj ends that branch.
        /// </summary>
        public static void SetLayerRecursively(GameObject obj, int newLayer)
        {
            if (obj == null)
                return;

            obj.layer = newLayer;

            // Durch alle child-Transforms dieses GameObjects iterieren
            foreach (Transform child in obj.transform)
            {
                // Rekursiv für jedes Kind aufrufen
                SetLayerRecursively(child.gameObject, newLayer);
            }
        }

        /// <summary>
        /// Ocean and Sky get Initialize only when newly added; existing ones are just reactivated,
        /// so repeated calls reuse their earlier setup.
        /// </summary>
        private void Initialize(GameObject parent)
        {
            if (this.thoracleEnvironment == null)
            {
                this.thoracleEnvironment = new VisionEnvironment(this);
            }
            outerSphere = parent;
            var myOcean = parent.GetComponent<Ocean>();
            if (myOcean == null)
            {
                myOcean = parent.AddComponent<Ocean>();
                myOcean.Initialize (this);
            }
            else
            {
                myOcean.SetActive(true);
            }
            
           
            // Read after the Ocean component is set up so the values come from its current state.
            horizon = myOcean.GetHorizon();
            horizonAngle = myOcean.GetHorizonAngle();

            var mySky = parent.GetComponent<Sky>();
            if (mySky == null)
            {
                mySky = parent.AddComponent<Sky>();
                mySky.Initialize (this);
            }
            else
            {
                mySky.SetActive(true);
            }
            
            // Added only while the field is null, so repeated Initialize calls on the same
            // controller do not add a second audio manager.
            if (thoracleAudioMan == null)
            {
                thoracleAudioMan = parent.AddComponent<ThoracleAudioMan>();
                thoracleAudioMan.Initialize (this);
            }
            
            
            MeshRenderer meshRenderer = outerSphere.GetComponent<MeshRenderer>();
            
            // Captures the colour only once; later calls keep the first value, which
            // ResetOriginalColor restores.
            if ((meshRenderer != null)  && (!originalColorSet))
            {
                originalColor = meshRenderer.sharedMaterial.GetColor("_Color");
                originalColorSet = true;
                originalColorActive = true;
            }

            // Same RGB with alpha 0. Writing to sharedMaterial changes every renderer that shares
            // this material.
            Color defaultColor = new Color(originalColor.r, originalColor.g, originalColor.b,0 );
            meshRenderer.sharedMaterial.SetColor("_Color",defaultColor );
            originalColorActive = false;
            
            
            // OuterSphere maps to the sphere itself and SacrificeHook is skipped. Every other key
            // is looked up by name anywhere under the sphere, and a failed lookup stores null.
            foreach (Registry.ChildObject childObject in EnumUtils.GetValues<Registry.ChildObject>())
            {
                
                if (registeredTransforms.ContainsKey(childObject) == false)
                {
                    if (childObject.Equals(Registry.ChildObject.OuterSphere))
                    {
                        this.registeredTransforms.Add(childObject, this.outerSphere.transform);
                    }else if(childObject.Equals(Registry.ChildObject.SacrificeHook))
                    {
                        // nothing to do
                    }
                    else
                    {
                        this.registeredTransforms.Add(childObject, GetTransform(Registry.GetChildName(childObject), false));
                    }
                }
            }
        }

      

        
        /// <summary>
        /// The print argument is not used; the search covers inactive objects and returns the first
        /// name match or null.
        /// </summary>
        private Transform GetTransform(String name, bool print)
        {
            return TransformUtility.FindRecursive(this.GetMainObject().transform, name);
        }
        
        public float GetRadius()
        {
            return 1.0f;
        }

        public float GetHorizon()
        {
            return horizon;
        }
        
        public float GetHorizonAngle()
        {
            return horizonAngle;
        }

        /// <summary>
        /// Hours per simulated day.
        /// </summary>
        private float GetLengthOfSimulatedDay()
        {
            return 24;
        }

    

        /// <summary>
        /// Removes WearNTear, Piece and ZNetView from the root and destroys every direct child not
        /// named "New".
        /// </summary>
        public static void CleanUp(GameObject visual)
        {
            // WearNTear Clean-Up
            var wearNTear = visual.GetComponent<WearNTear>();
            if (wearNTear != null)
            {
                DestroyImmediate(wearNTear);
            }

            // Piece Clean-Up (sicherstellen, dass kein ungültiger Prefab-Daten existieren)
            var piece = visual.GetComponent<Piece>();
            if (piece != null)
            {
                DestroyImmediate(piece);
            }

            // ZNetView entfernen, falls vorhanden
            var netView = visual.GetComponent<ZNetView>();
            if (netView != null)
            {
                DestroyImmediate(netView);
            }

            // Runs backwards because DestroyImmediate removes the child at once, which shifts the
            // indices of later children.
            for (int i = visual.transform.childCount - 1; i >= 0; i--)
            {
                var child = visual.transform.GetChild(i);
                if (child.name != "New")
                {
                    DestroyImmediate(child.gameObject);
                }

            }
        }
        
        
        /// <summary>
        /// Resets the hour index and interpolation and gives the forecast to the environment before
        /// starting Sky, Ocean and audio; active is set only after all of these.
        /// </summary>
        public void StartVision(List<WeatherForecast.WeatherCondition> forecast)
        {

            if (active)
                return;  //stopping the animation!
            if((forecast == null) || (forecast.Count == 0) )
                return;  //stopping the animation!

            this.forecast = forecast;
            interpolation = 0 ;
            currentForecastIdx = 0;
            this.startDayFraction = EnvMan.instance.GetDayFraction();

            
            this.thoracleEnvironment.InitWeatherCondition(forecast);
            
            var mySky = outerSphere.GetComponent<Sky>();
            if (mySky != null) 
                mySky.StartVision(this);
            var myOcean = outerSphere.GetComponent<Ocean>();
            if (myOcean != null) myOcean.StartVision(this);
            
            if (thoracleAudioMan != null)
                thoracleAudioMan.StartVision(this);
            
            this.active = true;
        }
        
        /// <summary>
        /// A point in front of the local player's eye at distance 1 + 2·radius, e.g. radius 1 gives
        /// 3 units; it needs a local player.
        /// </summary>
        private Vector3 GetPosition(float radius)
        {
            Player player = Player.m_localPlayer;
            Transform playerTransform = player.m_eye;
            Vector3 targetPoint = playerTransform.position + playerTransform.forward * (1f + 2f * radius);
            return targetPoint;
        }
        
        /// <summary>
        /// The environment is always reset, but the colour restore, component shutdown and cache
        /// clearing happen only when a sphere is bound.
        /// </summary>
        public void DestroyVision()
        {

            thoracleEnvironment.Reset();
            
            if (outerSphere != null)
            {
                ResetOriginalColor();
                
                active = false;
                Sky  mySky = this.outerSphere.GetComponent<Sky>();
                if(mySky != null)
                    mySky.EndVision(this);
                
                Ocean myOcean = this.outerSphere.GetComponent<Ocean>();
                if(myOcean != null)
                    myOcean.EndVision(this);
                
                
                if (thoracleAudioMan != null)
                    thoracleAudioMan.EndVision(this);
            
                // Clearing the cache makes the next GetWeather call recompute instead of returning
                // a stale result.
                this.lastRequestedInterpolation = -1.0f;
                this.currentWeather = null;
            }
                    
        }


        /// <summary>
        /// Falls back to the colour of MaterialCreator's outer sphere material if none was
        /// captured. It writes only while the alpha-0 variant is showing, so repeated calls from
        /// Update do nothing.
        /// </summary>
        public void ResetOriginalColor()
        {
            if (outerSphere != null)
            {
                MeshRenderer meshRenderer = outerSphere.GetComponent<MeshRenderer>();

                if (!originalColorSet)
                {
                    originalColorSet = true;
                    originalColor = MaterialCreator.GetOuterSphereMaterial().color;
                }

                if (meshRenderer != null)
                {
                    if (!originalColorActive)
                    {
                        Material m = meshRenderer.sharedMaterial;
                        m.SetColor("_Color", originalColor);
                        meshRenderer.sharedMaterial = m;
                        originalColorActive = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Requires both the active flag and a weather state that the environment reports as
        /// initialized.
        /// </summary>
        public bool IsVisionActive()
        {
            return active && thoracleEnvironment.IsWeatherInitialized();
        }



        /// <summary>
        /// Restores the colour whenever the vision is inactive. On each hour rollover it moves to
        /// the next forecast entry and updates the environment, and it ends the vision once the
        /// entries run out.
        /// </summary>
        public void Update()
        {
            if (!IsVisionActive() && !originalColorActive)
            {
                ResetOriginalColor();
            }

            // After the end, the index keeps rising once per simulated hour until Count + 2; from
            // then on Update returns right after the colour check.
            if ((this.forecast == null) || (this.currentForecastIdx >= this.forecast.Count + 2))
            {
                return;
            }

            bool hourSwitched = false;
            if (UpdateInterpolation())
            {
                currentForecastIdx++;
                hourSwitched = true;
            }
            // E.g. a 3-hour forecast shows indices 0, 1 and 2; the third rollover sets the index
            // to 3 and ends the vision.
            if (this.currentForecastIdx >= this.forecast.Count)
            {
                hourSwitched = false;
                if(active)
                    DestroyVision();
                active = false;
                return;
            }

            if (hourSwitched)
            {
                // Runs only on a rollover that still lands on a forecast entry, not on the one
                // that ends the vision.
                this.thoracleEnvironment.UpdateWeatherCondition();
            }

           
        }

        /// <summary>
        /// Adds the frame time as a fraction of one hour, e.g. 0.0167 s over a 10 s hour adds
        /// 0.00167. At 1 or more it resets to 0, drops the remainder and reports a rollover.
        /// </summary>
        private bool UpdateInterpolation()
        {
            this.interpolation += Time.deltaTime / this.simulatedHourLengthInSeconds;
            if (interpolation >= 1.0f)
            {
                interpolation = 0;
                return true;
            }
            return false;
        }

        private float GetInterpolation()
        {
            return this.interpolation;
        }

        /// <summary>
        /// True once the index is past Count - 2 and not 0, e.g. Count 5 gives true from index 4
        /// on.
        /// </summary>
        public bool IsLastHour()
        {
            return (this.forecast) != null  && (currentForecastIdx > 0) && (currentForecastIdx > this.forecast.Count -2);
        }

        private Weather currentWeather;

        /// <summary>
        /// Recomputes only when interpolation changed since the last request or no weather is
        /// cached. Calls between two Update steps therefore get the same object.
        /// </summary>
        public Weather GetWeather()
        {
            
            if (this.lastRequestedInterpolation < 0)
            {
                this.lastRequestedInterpolation = GetInterpolation();
                currentWeather = this.thoracleEnvironment.GetWeather(GetInterpolation());
                return currentWeather;

            }
            else
            {
                if ((lastRequestedInterpolation == GetInterpolation()) && (currentWeather != null))
                {
                    return currentWeather;
                }
                else
                {
                    this.lastRequestedInterpolation = GetInterpolation();
                    currentWeather = this.thoracleEnvironment.GetWeather(GetInterpolation());
                return currentWeather;
                }
            }
            
        }

        
        
        
        /// <summary>
        /// Creates a sphere of the given size under parent at localPosition o·dist, removes its
        /// colliders, and gives it its own copy of the outer sphere material tinted with color.
        /// </summary>
        private GameObject AddDebugSphere(Transform parent,
            Vector3 o, Color color, float dist, float size)
        {
            
            
           
            var s = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            s.transform.localScale = Vector3.one * size;
            s.transform.SetParent(parent, false);
            s.transform.localPosition = o * dist;
            foreach (var col in s.GetComponentsInChildren<Collider>(true))
                UnityEngine.Object.DestroyImmediate(col);
            var mat =  new Material(MaterialCreator.GetOuterSphereMaterial());
            mat.SetColor("_Color", color);
            
            var mr = s.GetComponent<MeshRenderer>();
            mr.material = mat;
            mr.sharedMaterial = mat;
            return s;
        }

    }
}
