/*
 * Plays weather-driven audio while a vision is active. There are three looping sources (ocean,
 * ambient bed and wind) and prefab-based sound effects. Initialize must run first: it casts the
 * controller, creates the looping sources under the controller's main object and registers effects
 * found among loaded prefabs, grouped by weather condition. Each frame, Update queues the ambient
 * clip named by the weather's interpolated setup, lets UpdateAmbientLoop crossfade to it, and
 * starts coroutines for effects whose conditions hold. FixedUpdate sets ocean and wind levels from
 * wind intensity. Effect clones have their network components stripped and are removed through
 * DestroyDelayed.
 */
using System.Collections;
using UnityEngine;
using HarmonyLib;
using System.Collections.Generic;

namespace Thoracle{
    public class ThoracleAudioMan : MonoBehaviour, ThoracleMod.IThoracleComponent
    {
        private VisionControllerOcean controller;
        private Dictionary<WeatherForecast.WeatherConditionType, AudioSource> ambientAudioSources = new Dictionary<WeatherForecast.WeatherConditionType, AudioSource>();
        private AudioSource m_oceanAmbientSource;
        private AudioSource m_ambientLoopSource;
        private AudioSource m_windLoopSource;
        /// <summary>
        /// Non-null while a clip waits to replace the current loop. UpdateAmbientLoop clears it at
        /// the swap, and m_queuedAmbientVol then becomes m_ambientVol, the fade-in target.
        /// </summary>
        private AudioClip m_queuedAmbientLoop;
        private float m_queuedAmbientVol;
        private float m_ambientVol;
        private bool m_stopAmbientLoop;
        /// <summary>
        /// Effects are grouped by the weather condition they belong to. Update only reads the list
        /// for the current weather type.
        /// </summary>
        private Dictionary<WeatherForecast.WeatherConditionType, List<SoundEffect>> registeredEffects = new Dictionary<WeatherForecast.WeatherConditionType, List<SoundEffect>>();
        /// <summary>
        /// Seconds for a full 0-to-1 volume change. Each frame, fades move the volume by dt divided
        /// by this value.
        /// </summary>
        private float m_ambientFadeTime=1f;

        [Header("Wind")]
        private AudioClip m_windAudio;

        private float m_windMinVol;
        private float m_windMaxVol = 1f;
        private float m_windMinPitch = 0.5f;
        private float m_windMaxPitch = 1.5f;
        private float m_windVariation = 0.2f;
        /// <summary>
        /// Exponent applied to wind intensity before it sets wind volume and pitch, which makes low
        /// wind quieter relative to strong wind.
        /// </summary>
        private float m_windIntensityPower = 1.5f;

        [Header("Ocean")]
        private AudioClip m_oceanAudio;
        private float m_oceanVolumeMax = 1f;
        private float m_oceanVolumeMin = 1f;
        private float m_oceanFadeSpeed = 0.1f;
        private float m_oceanMoveSpeed = 0.1f;
        private float m_oceanDepthTreshold = 10;

        /// <summary>
        /// While false, Update still fades the ambient loop but starts no effects. EndVision sets
        /// it back to true.
        /// </summary>
        private bool playSoundPossible = true;

        private List<SoundEffect> alreadyLoopedSoundEffects = new List<SoundEffect>();
        private Dictionary<SoundEffect, float> notLoopedSoundEffects = new Dictionary<SoundEffect, float>();
        private int soundEffectPlaying = 0;
        
        public void Initialize(ThoracleMod.IThoracleController controller)
        {             
            // The cast throws if the controller is not a VisionControllerOcean. Update and
            // FixedUpdate dereference this field, so Initialize has to run before them.
            this.controller = (VisionControllerOcean)controller;
                    

            GameObject mainObject = controller.GetMainObject();
            // Setup normal ocean bed sound
            if (this.m_oceanAmbientSource == null)
            {
                var oceanAmbientSound = new GameObject("ocean_ambient_loop");
                oceanAmbientSound.transform.SetParent(mainObject.transform);
                this.m_oceanAmbientSource = oceanAmbientSound.AddComponent<AudioSource>();

                this.m_oceanAmbientSource.loop = true;
                // A spatial blend of 0.75 makes the ocean mostly 3D. With Linear rolloff it is at
                // full level within 40 units and silent beyond 128.
                this.m_oceanAmbientSource.spatialBlend = 0.75f;
                this.m_oceanAmbientSource.outputAudioMixerGroup = AudioMan.instance.m_ambientMixer;
                this.m_oceanAmbientSource.maxDistance = 128f;
                this.m_oceanAmbientSource.minDistance = 40;
                this.m_oceanAmbientSource.spread=90;
                this.m_oceanAmbientSource.rolloffMode = AudioRolloffMode.Linear;
                this.m_oceanAmbientSource.clip = AudioMan.instance.m_oceanAudio;


                this.m_oceanAmbientSource.bypassReverbZones = true;

                this.m_oceanAmbientSource.dopplerLevel = 0f;
                // Starts silent but playing; UpdateOceanAmbiance raises the volume gradually from
                // FixedUpdate.
                this.m_oceanAmbientSource.volume = 0;
                this.m_oceanAmbientSource.priority=0;
                this.m_oceanAmbientSource.Play();
            }

            // Setup ambient loop sound
            if (this.m_ambientLoopSource == null)
            {
                var ambientSound = new GameObject("ambient_loop");
                ambientSound.transform.SetParent(mainObject.transform);
                this.m_ambientLoopSource = ambientSound.AddComponent<AudioSource>();
                this.m_ambientLoopSource.loop = true;
                this.m_ambientLoopSource.spatialBlend = 0.0f;
                this.m_ambientLoopSource.outputAudioMixerGroup = AudioMan.instance.m_ambientMixer;
                this.m_ambientLoopSource.bypassReverbZones = true;
                this.m_ambientLoopSource.priority=0;
                // This source gets no clip and is not started here. UpdateAmbientLoop assigns a
                // clip and calls Play when the first queued loop arrives.
                this.m_ambientLoopSource.volume = 0;                
            }

            // Setup wind ambient looping sound
            if (this.m_windLoopSource == null)
            {
                var windSound = new GameObject("wind_loop");
                windSound.transform.SetParent(mainObject.transform);
                this.m_windLoopSource = windSound.AddComponent<AudioSource>();
                this.m_windLoopSource.loop = true;
                this.m_windLoopSource.spatialBlend = 0.0f;
                this.m_windLoopSource.outputAudioMixerGroup = AudioMan.instance.m_ambientMixer;
                this.m_windLoopSource.bypassReverbZones = true;
                this.m_windLoopSource.clip = AudioMan.instance.m_windAudio;
                this.m_windLoopSource.volume = 0; 
                this.m_windLoopSource.priority=0;
                this.m_windLoopSource.Play();
            }     

            // Runs after the sources exist, and needs mainObject to find the seagull and serpent
            // targets.
            InitSoundEffects(mainObject);  
        }

        public void StartVision(ThoracleMod.IThoracleController controller)
        {
            
        }

        public void EndVision(ThoracleMod.IThoracleController controller)
        {
            // The null checks let EndVision run even when Initialize never created the sources.
            if(m_ambientLoopSource != null) 
            {
                m_ambientLoopSource.Stop();
            }
            if(m_windLoopSource != null) 
            {
                m_windLoopSource.Stop();
            }
            if(m_oceanAmbientSource != null) 
            {
                m_oceanAmbientSource.Stop();
            }
            playSoundPossible = true;
        }

        void Update()
        {
            // Nothing runs outside an active vision.
            if (!controller.IsVisionActive()) return;

            // sync ambient loop with interpolated audio setup for the current weather
            
            Weather weather = controller.GetWeather();
            // Clips are compared by name, so a different clip object with the same name does not
            // trigger a change.
            if(m_queuedAmbientLoop == null || !m_queuedAmbientLoop.name.Equals(weather.InterpolatedSetup.m_ambientLoop.name) ) {
                // Once the queue is consumed, m_queuedAmbientLoop is null, so this call is reached
                // every frame. The second check in QueueAmbientLoop then stops a re-queue of the
                // clip already playing at the same volume.
                QueueAmbientLoop(weather.InterpolatedSetup.m_ambientLoop, weather.InterpolatedSetup.m_ambientVol);
            }

            float dt = Time.deltaTime;
            UpdateAmbientLoop(dt);            
            
            // Effects only start while playSoundPossible is true; the ambient fade above runs
            // either way.
            if(!playSoundPossible) return;


            float dayFraction = weather.GetCurrentDayFraction();
            if (registeredEffects.TryGetValue(weather.weatherType, out List<SoundEffect> currentEffects))
            {
                foreach (var sound in currentEffects)
                {   
                    float playHours = -1f;
                    if(sound.IsConditionMet(weather, weather.GetCurrentDayFraction())) 
                    {                           
                        // The result of GetPlayTime is multiplied by ThoracleMod.getHourLength()
                        // to give the duration each coroutine measures against WaitForSeconds.
                        playHours = sound.GetPlayTime(weather, dayFraction);
                        // isPlaying is set before the coroutine starts. PlayAccentLoop clears it
                        // when its phase ends, and PlayLoopedSoundEffect clears it right after
                        // spawning.
                        sound.isPlaying = true;

                        if(sound.m_loop) 
                        {
                            StartCoroutine(PlayLoopedSoundEffect(sound, playHours * ThoracleMod.getHourLength()));
                        }
                        else 
                        {
                            StartCoroutine(PlayAccentLoop(sound, playHours * ThoracleMod.getHourLength()));
                        }
                    }
                }  
            }
        }

        IEnumerator PlayAccentLoop(SoundEffect sound, float phaseDuration) {
            if (sound == null || sound.target == null ) yield break;

            float elapsedTime = 0f;
            // The spawn position is read once, but each clone is also parented to the target and
            // moves with it afterwards.
            Vector3 spawnPosition = sound.target.position;            
            while(elapsedTime < phaseDuration) {
                GameObject obj = GameObject.Instantiate(sound.prefab, spawnPosition, Quaternion.identity, sound.target.transform);
                TimedDestruction timed = obj.GetComponent<TimedDestruction>();
                // The prefab's TimedDestruction is removed so that only DestroyDelayed decides
                // when the clone goes.
                if (timed != null) Destroy(timed);   
                
                // Two seconds is the spacing used when there is no ZSFX or no clip length to read.
                float waitTime = 2f;
                ZSFX zSFX = obj.GetComponent<ZSFX>();
                if(zSFX != null) 
                {
                    // Zero delays make ZSFX play straight away, using the effect's volume range.
                    zSFX.m_minDelay = 0;
                    zSFX.m_maxDelay = 0;
                    zSFX.m_minVol = sound.m_minVol;
                    zSFX.m_maxVol = sound.m_maxVol;
                    zSFX.Play();
                    
                    AudioSource audioSource = obj.GetComponentInChildren<AudioSource>();
                    if(audioSource != null && audioSource.clip != null) 
                    {
                        waitTime = audioSource.clip.length;
                    }
                }                
                // Destruction waits half a second past the clip length so the sound is not cut at
                // its end.
                StartCoroutine(DestroyDelayed(obj, waitTime + 0.5f));
                // Each round waits the clip length plus a random gap. A 3 second clip with delays
                // of 1 to 1.5 gives 4 to 4.5 seconds per round, so a 60 second phase spawns 14 or
                // 15 clones, and the last one can run past the phase.
                float timeAfter = UnityEngine.Random.Range(sound.m_minDelay, sound.m_maxDelay);
                float phasePart = waitTime + timeAfter;
                elapsedTime += phasePart ;
                yield return new WaitForSeconds(phasePart);
            };                
            sound.isPlaying= false;
        }

        IEnumerator PlayLoopedSoundEffect(SoundEffect soundEffect, float killAfter, System.Action onComplete = null)
        {
            if (soundEffect == null || soundEffect.prefab == null)
                yield break;
            
            // The clone lives for killAfter seconds. The coroutine does not wait for it, so
            // isPlaying is cleared and onComplete runs in the same frame as the spawn.
            SpawnAndDestroyLoopedSoundEffect(soundEffect, Quaternion.identity, killAfter);
            
            soundEffect.isPlaying = false;
            onComplete?.Invoke();
            yield break;
        }

        private void QueueAmbientLoop(AudioClip clip, float vol)
        {
            // An identical pending request is ignored, so repeated calls do not restart the fade
            // in progress.
            if(m_queuedAmbientLoop == clip && m_queuedAmbientVol == vol ) return;
            
            // if the queued ambient loop is null, and the ambient loop source's clip and volume are the same as the input clip and volume, return
            if(m_queuedAmbientLoop == null && m_ambientLoopSource.clip == clip && m_ambientVol == vol) return;

            
            // A stored clip makes UpdateAmbientLoop fade out the current loop, then start this
            // clip and fade it up to vol.
            m_queuedAmbientLoop = clip;
            m_queuedAmbientVol = vol;
            m_stopAmbientLoop = false;
        }

        /// <summary>
        /// The clone is created inactive, so its components do not wake until the network parts
        /// below are removed and SetActive(true) runs.
        /// </summary>
        private void SpawnAndDestroyLoopedSoundEffect(SoundEffect soundEffect, Quaternion rotation, float duration) {
            // Netzwerk-Komponenten entfernen bzw. ZDO gezielt löschen
            GameObject obj = InstantiateInactivated(soundEffect.prefab, soundEffect.target.transform);
            if (obj != null)
            {
                // The clone is parented with the prefab's local transform first, then moved to the
                // target's world position.
                obj.transform.position = soundEffect.target.position;
                obj.transform.rotation = rotation;

                var timed = obj.GetComponent<TimedDestruction>();
                if (timed != null) Destroy(timed);

                ZSFX zSFX = obj.GetComponent<ZSFX>();
                if(zSFX != null) {
                    zSFX.m_minVol = soundEffect.m_minVol;
                    zSFX.m_maxVol = soundEffect.m_maxVol;
                }
                
                // Both network components are removed with DestroyImmediate, so they are gone
                // before SetActive(true) would run their Awake.
                ZNetView netView = obj.GetComponent<ZNetView>();
                if (netView != null)
                {
                    if (netView.GetZDO() != null)
                    {
                        netView.ResetZDO(); // Löscht die Daten aus dem Weltspeicher
                    }
                    DestroyImmediate(netView); // Entfernt die Netzwerk-Komponente
                }

                // Auch ZSyncTransform entfernen
                ZSyncTransform syncTransform = obj.GetComponent<ZSyncTransform>();
                if (syncTransform != null)
                {
                    DestroyImmediate(syncTransform);
                }
                obj.SetActive(true);

                // A duration of zero or less schedules no destruction, so that clone stays until
                // something else removes it.
                if (duration > 0f) 
                {
                    StartCoroutine(DestroyDelayed(obj, duration));
                }
            }
        }

        IEnumerator DestroyDelayed(GameObject obj, float delay) {
            // obj != null uses Unity's check, so an object already destroyed elsewhere is skipped.
            yield return new WaitForSeconds(delay);
            if (obj != null) {
                // Particles, lights and audio in all children, inactive ones included, are shut
                // off before the object is passed to ZNetScene.instance.Destroy.
                var particles = obj.GetComponentsInChildren<ParticleSystem>(true);
                foreach (var ps in particles) ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                
                var lights = obj.GetComponentsInChildren<Light>(true);
                foreach (var l in lights) 
                    l.enabled = false;
                
                var audioSources =  obj.GetComponentsInChildren<AudioSource>(true);
                foreach (var au in audioSources) 
                    au.Stop();
                
                ZNetScene.instance.Destroy(obj);   
            }
        }

        GameObject InstantiateInactivated(GameObject prefab, Transform parent)
        {
            // Deactivating the prefab briefly makes Instantiate produce an inactive clone. With
            // worldPositionStays false the clone keeps the prefab's local transform under parent.
            bool wasActive = prefab.activeSelf;

            prefab.SetActive(false);                             // 1. unsichtbar nehmen
            GameObject clone = Instantiate(prefab, parent, false); // 2. klonen (inaktiv)
            prefab.SetActive(wasActive);                           // 3. Ursprungszustand wiederherstellen

            return clone;
        }

        void FixedUpdate()
        {
            // Ocean and wind levels follow the weather on the fixed timestep, using fixedDeltaTime
            // as the step.
            if (!controller.IsVisionActive()) return;
            float dt = Time.fixedDeltaTime;

            Weather weather = controller.GetWeather();

            UpdateOceanAmbiance(weather, dt);
            UpdateWindAmbience(weather, dt);
        }

        private void UpdateAmbientLoop(float dt)
        {
            // A queued clip or a stop request takes priority, and the current loop is faded out
            // first. A UnityEngine.Object counts as false when it is null or destroyed.
            if (m_queuedAmbientLoop || m_stopAmbientLoop)
            {
                // If the ambient loop is fading out
                if (m_ambientLoopSource.isPlaying && m_ambientLoopSource.volume > 0f)
                {
                    // fade ambient loop out
                    m_ambientLoopSource.volume = Mathf.MoveTowards(m_ambientLoopSource.volume, 0f, dt/m_ambientFadeTime);
                    // Returns every frame until the volume reaches zero. With a fade time of 1, a
                    // volume of 0.8 takes 0.8 seconds.
                    return;
                }
               
                // stop ambient loop playback
                m_ambientLoopSource.Stop();
                m_stopAmbientLoop = false;

                 // Starting a ambient loop from the queue?
                if (m_queuedAmbientLoop)
                {
                    m_ambientLoopSource.clip = m_queuedAmbientLoop;
                    // The new clip starts silent, and the else branch below fades it up to
                    // m_ambientVol on later frames.
                    m_ambientLoopSource.volume = 0f;
                    m_ambientLoopSource.Play();
                    m_ambientVol = m_queuedAmbientVol;
                    m_queuedAmbientLoop = null; // ambient loop was played from queue so clear the queue
                    return;
                }
            }
            else if (m_ambientLoopSource.isPlaying)
            {
                // fade the ambient loop volume in
                m_ambientLoopSource.volume = Mathf.MoveTowards(m_ambientLoopSource.volume, m_ambientVol, dt/m_ambientFadeTime);
            }
        }

        /// <summary>
        /// Adjust ocean ambiance based on interpolated wind intensity.
        /// </summary>
        void UpdateOceanAmbiance(Weather weather, float dt)
        {
            float windIntensity = weather.InterpolatedWindIntensity;
            float targetOceanSoundVolume=Mathf.Lerp(m_oceanVolumeMin, m_oceanVolumeMax, windIntensity);
            // Both volume limits are 1, so the target is 1 for any wind. The source climbs from 0
            // at 0.1 per second and reaches full volume in about 10 seconds.
            m_oceanAmbientSource.volume = Mathf.MoveTowards(m_oceanAmbientSource.volume, targetOceanSoundVolume, m_oceanFadeSpeed*dt);
        }

        void UpdateWindAmbience(Weather weather, float dt)
        {
            // Adjust ambient with interpolated data
            float windIntensity = weather.InterpolatedWindIntensity;
            
            // Wind-Stufen deutlicher machen (Lautstärke stark betonen)
            windIntensity = Mathf.Pow(windIntensity, m_windIntensityPower);
            
            // Varianz in den Wind-Loop mischen, genau wie bei ZSFX
            windIntensity += windIntensity * Mathf.Sin(Time.time) * Mathf.Sin(Time.time * 1.54323f) * Mathf.Sin(Time.time * 2.31237f) * m_windVariation;

            // Lerp clamps to 0..1. Intensity 0.5 becomes 0.354 after the 1.5 power, which gives
            // volume 0.354 and pitch 0.854 before the wobble. The wobble scales the value by up to
            // ±20% using three sines of unrelated frequency.
            m_windLoopSource.volume = Mathf.Lerp(m_windMinVol, m_windMaxVol, windIntensity); 
            
            // Pitch weiterhin linear angepasst
            m_windLoopSource.pitch = Mathf.Lerp(m_windMinPitch, m_windMaxPitch, windIntensity);
        }

        void InitSoundEffects(GameObject mainObject)
        {
            // A missing seagull or serpent transform falls back to the main object as the sound
            // target.
            Transform seagullSource=TransformUtility.FindRecursive(mainObject.transform, Thoracle.Seagull);
            Transform serpentSource=TransformUtility.FindRecursive(mainObject.transform, Thoracle.Serpent);

            // FindObjectsOfTypeAll also returns loaded prefabs that are not in a scene. Every
            // object with a matching name registers its own effect, so a name found more than once
            // registers more than once.
            foreach (var asset in Resources.FindObjectsOfTypeAll<GameObject>()) {
                if (asset != null) {
                    if(asset.name.Equals("sfx_seagull_idle")) 
                    {
                        SoundEffect soundEffect = new SoundEffect();
                        // Seagull calls play by day in clear weather, with gaps of 1 to 1.5
                        // seconds.
                        soundEffect.SetDayTime(SoundEffect.DayTime.Day);
                        soundEffect.SetPrefab(asset);
                        soundEffect.SetDelay(1, 1.5f);                     
                        soundEffect.weatherConditionType = WeatherForecast.WeatherConditionType.Clear;     
                        soundEffect.target = seagullSource != null ? seagullSource : mainObject.transform;               
                        registerSoundEffect(soundEffect);
                    }
                    if(asset.name.Equals("sfx_distant thunder")) 
                    {
                        SoundEffect soundEffect = new SoundEffect();
                        soundEffect.SetPrefab(asset);
                        // No time of day, delay or volume is set for thunder, so SoundEffect's own
                        // values apply.
                        soundEffect.weatherConditionType = WeatherForecast.WeatherConditionType.Thunderstorm;
                        soundEffect.target = mainObject.transform;
                        registerSoundEffect(soundEffect);
                    }
                    if(asset.name.Equals("sfx_serpent_alerted"))
                    {
                        SoundEffect soundEffect = new SoundEffect();
                        soundEffect.SetPrefab(asset);
                        // Serpent calls play quieter than full volume, at night during
                        // thunderstorms.
                        soundEffect.m_minVol = 0.4f;
                        soundEffect.m_maxVol = 0.6f;
                        soundEffect.SetDelay(1, 1.5f);                     
                        soundEffect.SetDayTime(SoundEffect.DayTime.Night);
                        soundEffect.weatherConditionType = WeatherForecast.WeatherConditionType.Thunderstorm;
                        soundEffect.target = serpentSource != null ? serpentSource : mainObject.transform;
                        registerSoundEffect(soundEffect);
                        
                    }                    
                }
            }
        }

        void registerSoundEffect(SoundEffect soundEffect)
        {
            // The list for a weather type is created on first use and shared by later effects of
            // that type.
            if (!registeredEffects.TryGetValue(soundEffect.weatherConditionType, out List<SoundEffect> values))
            {
                values = new List<SoundEffect>();
                registeredEffects.Add(soundEffect.weatherConditionType, values);
            }
            values.Add(soundEffect);
        }
    }
}
