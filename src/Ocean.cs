/*
 * Builds a two-part animated ocean under the vision controller's main object and rocks a small
 * boat on it. The ocean is a surface disc and a cup below it. Initialize must run first: it
 * derives radius and horizon, creates both meshes and keeps their rest vertices, adds the Boat
 * component and defines six static base waves. StartVision turns those base waves into live waves
 * scaled by the current weather. Every Update eases amplitudes and directions toward the weather's
 * targets, rewrites both meshes from CalculateWave and pushes wind, rain and sky colours into the
 * materials. It then steers, tilts and heaves the boat from the same wave sum, so water and boat
 * move together.
 */
using System;
using System.Collections.Generic;
using static Thoracle.ThoracleMod;
using UnityEngine;
using static UnityEngine.Mathf;

namespace Thoracle
{
  public class Ocean : MonoBehaviour, IThoracleComponent
  {
    // Default Base Setting
    private Mesh surfaceMesh;
    private MeshRenderer surfaceMeshRenderer;
    private MeshFilter surfaceMeshFilter;

    private Mesh cupMesh;
    private MeshRenderer cupMeshRenderer;
    private MeshFilter cupMeshFilter;

    /// <summary>
    /// Rest positions captured once in Initialize; every frame's wave displacement starts from
    /// these, because the meshes' own vertices are overwritten each Update.
    /// </summary>
    private Vector3[] surfaceBaseVertices;
    private Vector3[] surfaceWorkingVertices;

    private Vector3[] cupBaseVertices;
    private Vector3[] cupWorkingVertices;

    private VisionControllerOcean visionControllerOcean;
    private GameObject surfaceOceanVisual;
    private GameObject cupOceanVisual;
    private Boat boat;
    private GameObject miniKarve;
    /// <summary>
    /// The four sample-point markers are optional; every UpdateDebugBall call checks for null
    /// before moving one.
    /// </summary>
    private GameObject ballBow;
    private GameObject ballStern;
    private GameObject ballStarboard;
    private GameObject ballPort;

    private Texture2D dynamicWaterTex;

    /// <summary>
    /// Fields set to -1 hold that value until Initialize computes them.
    /// </summary>
    private int moveSize = -1;
    private float boatLength = 0.5f;
    private float boatWidth = 0.15f;
    /// <summary>
    /// Local y of the horizon ring, cos(horizonAngle) * radius. It is negative because horizonAngle
    /// is past 90°.
    /// </summary>
    private float horizon = -1;
    private float horizonAngle = -1;
    private float radius = -1;

    private static int lowerRings = 2;

    private static int TEXTURE_SIZE = 256;
    /// <summary>
    /// Each ring stores segments + 1 vertices; the last one repeats the first at the seam so the
    /// planar UVs do not wrap.
    /// </summary>
    private static int segments = 64;
    private static int surfaceRings = 18; // Number of rings between top and horizon
    private static int totalRings = 32; // 1 is the inner most layer (flat), 2 is the rings around that and so on until the edge
    private static float WIND_TO_WAVE_FACTOR = 0.07f; // Multiplied for weather.InterpolatedWindIntensity
    /// <summary>
    /// Current visibility; SetActive compares against it to report whether anything changed.
    /// </summary>
    private bool active;
    private Vector3 north = Vector3.forward;
    /// <summary>
    /// Boat course, roll and pitch in degrees, eased toward wave-derived targets each frame and fed
    /// to CalculateKarveRotation.
    /// </summary>
    private float karveCourseAngle;
    private float karveRollAngle;
    private float karvePitchAngle;

    private Vector3 karveCourse = Vector3.forward;

    private List<NewWave> newWaves = new List<NewWave>(); // Noise waves for water surface bodies
    private List<Wave> waves; // Waves for diummy karve
    private List<BaseWave> baseWaves; // Base calculations for waves for karve
    /// <summary>
    /// Accumulated foam scroll, kept within (-100, 100) by UpdateWaterTexture.
    /// </summary>
    private Vector2 currentFoamOffset = Vector2.zero;

    /// <summary>
    /// Read from the material at creation, before UpdateWaterTexture starts overwriting _ColorTop
    /// and _ColorBottom every frame.
    /// </summary>
    private Color surfaceWaterTop;
    private Color surfaceWaterBottom;
    /// <summary>
    /// Scales how far the foam texture scrolls per second per unit of wind intensity.
    /// </summary>
    public float foamSpeed = 0.3f;

    /// <summary>
    /// The controller passed in must be a VisionControllerOcean, or the cast throws. Meshes are
    /// built before their GameObjects, and the surface object must exist before the Boat component
    /// is added to it.
    /// </summary>
    public void Initialize(IThoracleController controller)
    {
      this.visionControllerOcean = (VisionControllerOcean)controller;
      float lowerCupRadius = visionControllerOcean.GetRadius();
      float scaleSurface = 0.97f;
      float scaleCup = 0.97f;
      // Example: a cup radius of 2 gives 2 * 0.97 / 2 = 0.97.
      radius = lowerCupRadius * scaleSurface / 2; // Radius is approximated from the other mesh
      horizonAngle = PI * surfaceRings / totalRings; // Horizon is determined by the number of rings not segments
      // With 18 of 32 rings, horizonAngle is 0.5625π (101.25°), cos ≈ -0.195. A radius of 0.97
      // therefore puts the horizon near y = -0.19.
      horizon = Cos(horizonAngle) * radius;
      surfaceMesh = MeshCreator.CreateOceanSurfaceMesh("surfaceMesh", radius);
      cupMesh = MeshCreator.CreateOceanCupMesh("cupMesh", radius);

      CreateSurfaceOcean(visionControllerOcean.GetMainObject().transform, surfaceMesh, scaleSurface, Vector3.zero);
      CreateCupOcean(visionControllerOcean.GetMainObject().transform, cupMesh, scaleCup, Vector3.zero);

      // Set up lists
      surfaceBaseVertices = surfaceMesh.vertices;
      surfaceWorkingVertices = new Vector3[surfaceBaseVertices.Length];
      cupBaseVertices = cupMesh.vertices;
      cupWorkingVertices = new Vector3[cupBaseVertices.Length];


      // The boat lives under the surface object, so it inherits that object's 0.97 scale.
      // miniKarve is the object this class later rotates and positions.
      boat = surfaceOceanVisual.AddComponent<Boat>();
      boat.Initialize(visionControllerOcean,surfaceOceanVisual.transform,0.99f,horizon);
      miniKarve = boat.GetBoatObject();
      InitBaseWaves();
    }

    /// <summary>
    /// If the weather is missing, the vision only logs and leaves the visuals as they were.
    /// InitWaves must run before InitKarve, because the boat's pitch and roll sample CalculateWave,
    /// which reads the waves list.
    /// </summary>
    public void StartVision(IThoracleController controller)
    {
      Weather weather = visionControllerOcean.GetWeather();
      if (weather == null) { Debug.Log("Start vision ocean failed"); return; }
      float time = Time.time;
      SetActive(true);
      
      InitWaves(weather);
      InitKarve(weather, time);
    }

    /// <summary>
    /// Hides the three objects directly rather than through SetActive, so the active flag keeps its
    /// previous value and Reset is not called.
    /// </summary>
    public void EndVision(IThoracleController controller)
    {
      surfaceOceanVisual.SetActive(false);
      cupOceanVisual.SetActive(false);
      miniKarve.SetActive(false);
    }

    /// <summary>
    /// SetParent with worldPositionStays false keeps the local transform relative to the parent.
    /// The offset is then added in world space. Assigning sharedMaterial means the per-frame
    /// SetColor/SetFloat calls change that material itself, not a per-renderer copy.
    /// </summary>
    private void CreateSurfaceOcean(Transform parent, Mesh mesh, float scale, Vector3 position)
    {
      surfaceOceanVisual = new GameObject(Registry.GetChildName(Registry.ChildObject.OceanSurface));
      surfaceOceanVisual.transform.SetParent(parent, false);
      surfaceOceanVisual.transform.position += position;
      surfaceOceanVisual.transform.localScale = Vector3.one * scale;
      surfaceOceanVisual.transform.localRotation = Quaternion.identity;

      surfaceMeshFilter = surfaceOceanVisual.AddComponent<MeshFilter>();
      surfaceMeshRenderer = surfaceOceanVisual.AddComponent<MeshRenderer>();
      Material waterMaterial = MaterialCreator.GetWaterSurfaceMaterial();
      surfaceMeshRenderer.sharedMaterial = waterMaterial;
      surfaceMeshFilter.mesh = mesh;

      surfaceWaterTop = waterMaterial.GetColor("_ColorTop");
      surfaceWaterBottom = waterMaterial.GetColor("_ColorBottom");
    }

    /// <summary>
    /// Mirrors CreateSurfaceOcean for the cup but with the cup material. No colours are cached
    /// here.
    /// </summary>
    private void CreateCupOcean(Transform parent, Mesh mesh, float scale, Vector3 position)
    {
      cupOceanVisual = new GameObject(Registry.GetChildName(Registry.ChildObject.OceanCup));
      cupOceanVisual.transform.SetParent(parent, false);
      cupOceanVisual.transform.localScale = Vector3.one * scale;
      cupOceanVisual.transform.position += position;
      cupOceanVisual.transform.localRotation = Quaternion.identity;

      cupMeshFilter = cupOceanVisual.AddComponent<MeshFilter>();
      cupMeshRenderer = cupOceanVisual.AddComponent<MeshRenderer>();
      Material waterMaterial = MaterialCreator.GetOceanCupMaterial();
      cupMeshRenderer.sharedMaterial = waterMaterial;
      cupMeshFilter.mesh = mesh;
    }

    #region waves
    /// <summary>
    /// Builds one live wave per base wave, snapping amplitude straight to its target. Example at
    /// wind intensity 1: main 0.07, each side and the main sub-wave 0.028, each side sub-wave
    /// 0.0112.
    /// </summary>
    private void InitWaves(Weather weather)
    {
      waves = new List<Wave>();
      float mainWaveMaxHeight = GetMainWaveMaxHeigth(weather);
      for(int i = 0; i < this.baseWaves.Count; i++)
      {
        BaseWave baseWave = baseWaves[i];
        Wave wave = new Wave();
        float expectedHeight = mainWaveMaxHeight * baseWave.percentage;
        wave.amplitude = expectedHeight;
        wave.direction = CalculateWaveDirection(weather, baseWave);
        wave.baseWave = baseWave;
        waves.Add(wave);
      }
    }

    /// <summary>
    /// Each frame closes the fraction dt / changeSpeed of the remaining gap, for both amplitude and
    /// heading, which gives an exponential approach. With changeSpeed 1, about 37% of a step change
    /// remains after one second. If dt reaches 1, MoveTowards lands exactly on the target.
    /// </summary>
    private void UpdateWaves(Weather weather, float dt)
    {
      float changeSpeed = 1;
      float maxHeigth = GetMainWaveMaxHeigth(weather);
      for (int i = 0;i < waves.Count;i++)
      {
        Wave wave = waves[i];
        // Compute target
        float targetHeigth = maxHeigth * wave.baseWave.percentage;
        float diff = targetHeigth - wave.amplitude;
        float absDiff = Abs(diff);
        float step = absDiff / changeSpeed * dt;
        wave.amplitude = MoveTowards(wave.amplitude, targetHeigth, step);

        // Compose direction
        float tAngle = CalculateWaveAngleInDeg(weather, wave.baseWave);
        // The current heading is recovered from the stored unit vector and wrapped into [0, 360)
        // before comparison.
        float oAngle = Repeat(CalculateAngleToNorth(wave.direction),360f);
        // Shifts the target by ±360 so the turn takes the short way. Example: current 350, target
        // 10 becomes target 370, and the heading moves upward through 360.
        float deltaAngle = GetDeltaTargetAngle(oAngle, tAngle);
        tAngle += deltaAngle;
        float currentDif = Abs(tAngle - oAngle);
        float currentStep = currentDif / changeSpeed * dt;
        float cAngle = MoveTowards(oAngle, tAngle, currentStep);
        
        float radAngle = Deg2Rad * cAngle;
        // 0° maps to +Z and 90° to +X, the same sin/cos convention used for every heading in this
        // class.
        wave.direction = new Vector3(Sin(radAngle), 0f, Cos(radAngle));
        // Wave is a struct, so the modified copy must be written back into the list or the change
        // is lost.
        waves[i] = wave;
      }
      
      
    }

    /// <summary>
    /// Wind heading from CalculateAngleToNorth plus the base wave's fixed offset, e.g. ±45° for the
    /// side waves.
    /// </summary>
    private float CalculateWaveAngleInDeg(Weather weather, BaseWave baseWave)
    {
      return CalculateAngleToNorth(weather.InterpolatedWindDirection) + baseWave.angle;
    }

    private Vector3 CalculateWaveDirection(Weather weather, BaseWave baseWave)
    {
      float angleToNorth = CalculateWaveAngleInDeg(weather, baseWave);
      float angleToNorthInRad = Deg2Rad * angleToNorth;
      return new Vector3(Sin(angleToNorthInRad), 0, Cos(angleToNorthInRad));
    }
    #endregion

    /// <summary>
    /// Sets the boat's pose at once, without easing. Sampling at time - 0.5 matches what
    /// UpdateKarveOrientation targets, so the first eased frame starts from a consistent pose.
    /// </summary>
    public void InitKarve(Weather weather, float time)
    {
      if (miniKarve == null)
        return;

      karveCourseAngle = CalculateKarveCourseAngle(weather);
      karvePitchAngle = CalculateKarvePitchAngle(weather, karveCourseAngle, time - 0.5f);
      karveRollAngle = CalculateKarveRollAngle(weather, karveCourseAngle, time - 0.5f);

      miniKarve.transform.localRotation = CalculateKarveRotation(karveCourseAngle, karvePitchAngle, karveRollAngle);
    }

    /// <summary>
    /// Orientation is updated before heave; the two write separate transform properties.
    /// </summary>
    private void UpdateKarve(Weather weather, float time, float dt)
    {
      UpdateKarveOrientation(weather, time, dt);
      UpdateKarveHeave(weather, time,dt);
    }

    /// <summary>
    /// Returns the amount to add to the target so that it ends within 180° of current. Example:
    /// current 10, target 350, difference 340, current smaller, so -360 makes the target -10.
    /// </summary>
    private float GetDeltaTargetAngle(float current, float target)
    {
      if (Mathf.Abs(current - target) <= 180)
      {
        return 0;
      }
      else if (current > target)
      {
        return 360;
      }
      else
      {
        return -360;
      }

    }
    /// <summary>
    /// Each angle closes a fraction of its gap per frame, equal to dt divided by its speed
    /// constant. Course uses 1, roll 0.3 and pitch 0.1. At 60 fps, pitch covers about a sixth of
    /// its gap per frame and course about a sixtieth. Pitch and roll targets use the
    /// already-updated course.
    /// </summary>
    private void UpdateKarveOrientation(Weather weather, float time, float dt)
    {
      if (miniKarve == null)
        return;

      float changeSpeed = 1f;

      float pitchSpeed = 0.1f;
      float rollSpeed = 0.3f;

      float targetCourseAngle = CalculateKarveCourseAngle(weather);

      float deltaAngle = GetDeltaTargetAngle(karveCourseAngle, targetCourseAngle);
      targetCourseAngle += deltaAngle;
      float currentDif = Mathf.Abs(targetCourseAngle - karveCourseAngle);
      float currentStep = currentDif / changeSpeed * dt;
      // MoveTowardsAngle handles wrap on its own as well. Repeat keeps the stored course in [0,
      // 360) for the next frame's comparison.
      karveCourseAngle = Mathf.Repeat(Mathf.MoveTowardsAngle(karveCourseAngle, targetCourseAngle, currentStep), 360);
      
 
      float targetPitchAngle = CalculateKarvePitchAngle(weather, karveCourseAngle, time - 0.5f);
      float targetRollAngle = CalculateKarveRollAngle(weather,karveCourseAngle, time-0.5f);

      currentStep = Abs(targetPitchAngle - karvePitchAngle) / pitchSpeed * dt;
      karvePitchAngle = MoveTowards(karvePitchAngle, targetPitchAngle, currentStep);

      currentStep = Abs(targetRollAngle - karveRollAngle) / rollSpeed * dt;
      karveRollAngle = MoveTowards(karveRollAngle, targetRollAngle, currentStep);

      miniKarve.transform.localRotation = CalculateKarveRotation(karveCourseAngle, karvePitchAngle, karveRollAngle);
    }

    /// <summary>
    /// Samples the displaced water under bow and stern, each half the boat length (0.25) from
    /// centre along the course. The angle is atan2 of their height difference over the fixed 0.5
    /// length, so stern above bow gives a positive value.
    /// </summary>
    private float CalculateKarvePitchAngle(Weather weather, float karveCourseAngle, float time)
    {
      float halfLengthOfBoat = boatLength * 0.5f;
      float radAngle = Deg2Rad * karveCourseAngle;
      float radAngleAft = Deg2Rad * (karveCourseAngle + 180);
      Vector3 bowPosition = new Vector3(halfLengthOfBoat * Sin(radAngle), 0, halfLengthOfBoat * Cos(radAngle));
      Vector3 sternPosition = new Vector3(halfLengthOfBoat * Sin(radAngleAft), 0, halfLengthOfBoat * Cos(radAngleAft));

      Vector3 bowPoint = CalculateAtPosition(bowPosition, time);
      Vector3 sternPoint = CalculateAtPosition(sternPosition, time);

      float angle = Atan2(sternPoint.y - bowPoint.y, halfLengthOfBoat * 2) * Rad2Deg;
      UpdateDebugBall(ballBow, bowPoint);
      UpdateDebugBall(ballStern, sternPoint);

      return angle;
    }
    /// <summary>
    /// Samples port (course - 90) and starboard (course + 90) points 0.075 from centre. It adds a
    /// constant heel of 20° per unit of wind intensity; for example, intensity 0.5 adds 10°.
    /// </summary>
    private float CalculateKarveRollAngle(Weather weather, float karveCourseAngle, float time)
    {
      float halfWidthOfBoat = boatWidth * 0.5f;
      float radAnglePortSide = Deg2Rad * (karveCourseAngle - 90);
      float radAngleStarboard = Deg2Rad * (karveCourseAngle + 90);
      Vector3 pPosition = new Vector3(halfWidthOfBoat * Sin(radAnglePortSide), 0f, halfWidthOfBoat * Cos(radAnglePortSide));
      Vector3 sPosition = new Vector3(halfWidthOfBoat * Sin(radAngleStarboard), 0f, halfWidthOfBoat * Cos(radAngleStarboard));

      Vector3 portPoint = CalculateAtPosition(pPosition, time);
      Vector3 starboardPoint = CalculateAtPosition(sPosition, time);

      float bias = weather.InterpolatedWindIntensity * 20f; // HardCoded
      float angle = (Atan2(starboardPoint.y - portPoint.y, halfWidthOfBoat * 2) * Rad2Deg) + bias;
      UpdateDebugBall(ballPort, portPoint);
      UpdateDebugBall(ballStarboard, starboardPoint);

      return angle;
    }

    /// <summary>
    /// Example: wind along +X gives 90°, and a course offset of 30 then yields 120, wrapped into
    /// [0, 360).
    /// </summary>
    public static float CalculateKarveCourseAngle(Weather weather)
    {
      return Repeat(CalculateAngleToNorth(weather.InterpolatedWindDirection) + ThoracleMod.GetCourseOffset(), 360f);
    }

    /// <summary>
    /// Signed angle in (-180, 180] around world up, measured from +Z; a direction along +X returns
    /// 90.
    /// </summary>
    private static float CalculateAngleToNorth(Vector3 direction)
    {
      return Vector3.SignedAngle(Vector3.forward, direction, Vector3.up);
    }

    /// <summary>
    /// Quaternion.Euler applies roll about Z, then pitch about X, then yaw about Y. Its yaw follows
    /// the same 0° = +Z, 90° = +X convention as the course angle.
    /// </summary>
    private Quaternion CalculateKarveRotation(float courseDegrees, float pitchDegrees, float rollDegrees)
    {
      return Quaternion.Euler(pitchDegrees, courseDegrees, rollDegrees);
    }

    private void UpdateDebugBall(GameObject ball, float angle, float time)
    {
      if (ball != null)
      {
        float halfLengthOfBoat = boatLength * 0.5f;
        Vector3 relativePoint = GetRelativePoint(time, karveCourseAngle, boatLength * 0.5f);
        ball.transform.localPosition = new Vector3(Sin(angle * Deg2Rad) * halfLengthOfBoat, relativePoint.y + horizon, Cos(angle * Deg2Rad) * halfLengthOfBoat);
      }
    }

    private void UpdateDebugBall(GameObject ball, Vector3 pos)
    {
      if (ball != null)
      {
        ball.transform.localPosition = pos;
      }
    }

    /// <summary>
    /// Samples the wave at the polar point given by distance and angle in degrees. It keeps the
    /// displaced direction but sets the length to the average of the still and displaced distances
    /// from the origin.
    /// </summary>
    private Vector3 GetRelativePoint(float time, float dist, float angle)
    {
      Vector3 position = new Vector3(Sin(angle * Deg2Rad) * dist, 0f, Cos(angle * Deg2Rad) * dist);
      Vector3 dirVector = CalculateWave(position, time);
      float density = 0.5f;
      float postMagnitude = dirVector.magnitude;
      float preMagnitude = position.magnitude;
      return dirVector.normalized * ((preMagnitude * density) + ((1 - density) * postMagnitude));
    }

    /// <summary>
    /// Keeps the boat at the horizontal centre and sets its height to the wave height at the origin
    /// plus a fixed 0.08 lift.
    /// </summary>
    private void UpdateKarveHeave(Weather weather, float time, float dt)
    {
      if (miniKarve == null)
        return;

      Vector3 centerWave = CalculateWave(Vector3.zero, time);
      miniKarve.transform.localPosition = new Vector3(0f, centerWave.y + 0.08f, 0f);
    }

    /// <summary>
    /// Sums all waves in Gerstner form. Vertical offset is amplitude * sin(phase). Horizontal
    /// offset is steepness / (k * waveCount) along the wave direction, times cos(phase). Because
    /// the time term is baseWave.speed * k, crests travel at baseWave.speed units per second.
    /// Example: the central wave adds at most 0.3 / (5 * 6) = 0.01 sideways.
    /// </summary>
    public Vector3 CalculateWave(Vector3 orig, float time)
    {
      // Only simulates Gerstner waves if the K factor is above 0.0001 otherwise its not needed
      float nx = orig.x;
      float nz = orig.z;
      float ox = 0f;
      float oz = 0f;
      float y = 0;
      foreach (Wave wave in waves)
      {
        float kFactor = wave.baseWave.kFactor;
        float crestCutoff = GetCrestCutoff(wave);
        if (kFactor < 0.0001f)
        {
          continue;
        }
        Vector3 dir = wave.direction;
        float speed = wave.baseWave.speed * kFactor;
        float phase = (kFactor * wave.direction.x * nx) + (kFactor * wave.direction.z * nz) - (speed * time);
        float cosPhase = Cos(phase);
        float sinPhase = Sin(phase);

        y += wave.amplitude * sinPhase;
        float steepness = wave.baseWave.steepness / (kFactor * waves.Count);
        ox = ox + (steepness * dir.x * cosPhase);
        oz = oz + (steepness * dir.z * cosPhase);
      }
      // orig.y passes straight through, so the result's y is the input height plus the summed wave
      // height.
      return new Vector3(nx + ox, y + orig.y, nz + oz);
    }

    private float GetCrestCutoff(Wave wave)
    {
      return 0.98f;
    }

    /// <summary>
    /// True only for the central Main wave; the side waves and every sub-wave have other types.
    /// </summary>
    private bool HasCrest(Wave wave)
    {
      return wave.baseWave.waveType == WaveType.Main;
    }

    #region surface visuals
    /// <summary>
    /// Builds a flat disc of surfaceRings + 1 concentric rings at the horizon height, with radii
    /// spaced linearly from 0 to horizonRadius (about 0.981 * radius). Only the outermost ring is
    /// dropped by 2% of the radius. Ring 0 collapses to the centre, so its triangles are
    /// degenerate. Vertex r, v sits at index r * (segments + 1) + v, giving 19 * 65 = 1235
    /// vertices.
    /// </summary>
    private Mesh CreateSurfaceMesh(string name, float radius)
    {
      Mesh mesh = new Mesh();
      mesh.name = name;

      // Calculate depth so it matches the lower cup
      float depth = -radius * 0.02f;
      List<Vector3> verticesList = new List<Vector3>();
      List<Vector2> UVList = new List<Vector2>();
      List<int> trianglesList = new List<int>();

      float horizonAngle = PI * surfaceRings / totalRings; // Horizon is determined by the number of rings not segments
      float horizonRadius = radius * Sin(horizonAngle);
      float height = radius * Cos(horizonAngle);
      for (int ring = 0; ring <= surfaceRings; ring++)
      {
        float ringPercent = horizonRadius * ((float)ring / (float)surfaceRings);
        float yOffset = ring == surfaceRings ? depth : 0;
        for (int vert = 0; vert <= segments; vert++)
        {
          float h = (float)vert / (float)segments;
          float xPos = ringPercent * Sin(h * 2 * PI);
          float zPos = ringPercent * Cos(h * 2 * PI);
          Vector3 vertex = new Vector3(xPos, height + yOffset, zPos);
          verticesList.Add(vertex);

          // Planar projection over the full diameter: u = x / (2 * radius) + 0.5, so the disc
          // spans about 0.01 to 0.99.
          float u = xPos / (radius * 2) + 0.5f;
          float v = zPos / (radius * 2) + 0.5f;
          Vector2 uvPoint = new Vector2(u, v);
          UVList.Add(uvPoint);

        }
      }
      // Indices
      for (int ring = 0; ring < surfaceRings; ring++)
      {
        int ringStart = ring * (segments + 1);
        for (int vert = 0; vert < segments; vert++)
        {
          int innerLeft = ringStart + vert;
          int innerRight = ringStart + vert + 1;
          int outerLeft = ringStart + segments + 1 + vert;
          int outerRight = ringStart + segments + 1 + vert + 1;

          // we want clockwise for upwards facing just like the generator
          // Bot face up
          trianglesList.Add(innerLeft);
          trianglesList.Add(outerLeft);
          trianglesList.Add(innerRight);

          trianglesList.Add(innerRight);
          trianglesList.Add(outerLeft);
          trianglesList.Add(outerRight);
        }
      }

      mesh.vertices = verticesList.ToArray();
      mesh.triangles = trianglesList.ToArray();
      mesh.SetUVs(0, UVList);
      mesh.RecalculateNormals();
      return mesh;
    }

    /// <summary>
    /// The first ring is a rim matching the surface's lowered outer ring. Below it come rings 20 to
    /// 32 on the sphere of the given radius, at angle π * ring / 32; ring 20 sits at 112.5° and
    /// ring 32 collapses to the bottom pole. That gives 14 rings joined by 13 strips, as the index
    /// loop counts.
    /// </summary>
    private Mesh CreateCupMesh(string name, float radius)
    {
      Mesh mesh = new Mesh();
      mesh.name = name;

      // Calculate depth so it matches the lower cup
      float depth = -radius * 0.02f;
      List<Vector3> verticesList = new List<Vector3>();
      List<Vector2> UVList = new List<Vector2>();
      List<int> trianglesList = new List<int>();
      float horizonAngle = PI * surfaceRings / totalRings; // Horizon is determined by the number of rings not segments
      float horizonRadius = radius * Sin(horizonAngle);
      float height = radius * Cos(horizonAngle);
      for (int vert = 0; vert <= segments; vert++)
      {
        float h = (float)vert / (float)segments;
        float xPos = horizonRadius * Sin(h * 2 * PI);
        float zPos = horizonRadius * Cos(h * 2 * PI);
        Vector3 vertex = new Vector3(xPos, height + depth, zPos);
        verticesList.Add(vertex);
        float u = xPos / (radius * 2) + 0.5f;
        float v = zPos / (radius * 2) + 0.5f;
        Vector2 uvPoint = new Vector2(u, v);
        UVList.Add(uvPoint);

      }

      //Rest of the cup to cover the frustum
      for (int ring = 2 + surfaceRings; ring <= totalRings; ring++)
      {
        float ringAngle = PI * ring / totalRings;
        float ringCos = radius * Cos(ringAngle);
        float ringSin = radius * Sin(ringAngle);
        int lineIndex = 0;

        for (int vert = 0; vert <= segments; vert++)
        {
          float h = (float)vert / (float)segments;
          float xPos = ringSin * Sin(h * 2 * PI);
          float zPos = ringSin * Cos(h * 2 * PI);
          Vector3 vertex = new Vector3(xPos, ringCos, zPos);
          verticesList.Add(vertex);
          float u = xPos / (radius * 2) + 0.5f;
          float v = zPos / (radius * 2) + 0.5f;
          UVList.Add(new Vector2(u, v));
          lineIndex++;
        }
      }

      for (int ring = 0; ring < totalRings - surfaceRings - 1; ring++)
      {
        int ringStart = ring * (segments + 1);
        for (int vert = 0; vert < segments; vert++)
        {
          int innerLeft = ringStart + vert;
          int innerRight = ringStart + vert + 1;
          int outerLeft = ringStart + segments + 1 + vert;
          int outerRight = ringStart + segments + 1 + vert + 1;

          // we want clockwise for upwards facing just like the generator
          // Bot face up
          trianglesList.Add(innerLeft);
          trianglesList.Add(outerLeft);
          trianglesList.Add(innerRight);

          trianglesList.Add(innerRight);
          trianglesList.Add(outerLeft);
          trianglesList.Add(outerRight);
        }
      }

      mesh.vertices = verticesList.ToArray();
      mesh.triangles = trianglesList.ToArray();
      mesh.uv = UVList.ToArray();
      mesh.RecalculateNormals();
      return mesh;
    }

    /// <summary>
    /// Only a switch from active to vision-inactive calls SetActive(false). Waves are eased first
    /// so the meshes, texture and boat all use this frame's amplitudes and one shared time value.
    /// </summary>
    public void Update()
    {
      if (!visionControllerOcean.IsVisionActive()&& active)
      {
        SetActive(false);
        return;
      }

      Weather weather = visionControllerOcean.GetWeather();
      if (weather == null)
        return;


      float time = Time.time;
      
      UpdateWaves(weather, Time.deltaTime);
      UpdateSurfaceMesh(surfaceMesh, surfaceBaseVertices, time,weather);
      UpdateCupMesh(cupMesh, cupBaseVertices, time, weather);
      UpdateWaterTexture(weather, time, Time.deltaTime);
      UpdateKarve(weather, time, Time.deltaTime);
    }

    /// <summary>
    /// Foam scrolls against the wind's horizontal direction. Example: wind (1, 0, 0), intensity 1,
    /// foamSpeed 0.3 and dt 0.02 move the offset by -0.006 in x. The C# remainder keeps the sign,
    /// so offsets stay within (-100, 100).
    /// </summary>
    private void UpdateWaterTexture(Weather weather, float time, float dt)
    {
      if (surfaceMeshRenderer.sharedMaterial == null)
      {
        Debug.Log("UpdateWaterTexture, waterMaterial ist null ");
        return;
      }

      Vector3 wind = weather.InterpolatedWindDirection;
      Vector2 windForeFoam = -new Vector2(wind.x, wind.z);
      currentFoamOffset += windForeFoam * weather.InterpolatedWindIntensity * (foamSpeed * dt);


      currentFoamOffset.x %= 100.0f;
      currentFoamOffset.y %= 100.0f;
      surfaceMeshRenderer.sharedMaterial.SetVector("_FoamUVOffset", currentFoamOffset);

      // Set the Custom Time
      surfaceMeshRenderer.sharedMaterial.SetFloat("_RealTime", time);

      // Rain
      float rainIntensity = weather.ClearToRain;
      surfaceMeshRenderer.sharedMaterial.SetFloat("_RainIntensity", rainIntensity);

      // Wind
      surfaceMeshRenderer.sharedMaterial.SetVector("_CustomWindDir", new Vector4(windForeFoam.x, windForeFoam.y, 0, 0));

      // Sky Colors / ToD
      surfaceMeshRenderer.sharedMaterial.SetColor("_AmbientZenithColor", weather.SkyColors.ZenithColor);
      surfaceMeshRenderer.sharedMaterial.SetColor("_AmbientHorizonColor", weather.SkyColors.HorizonColor);

      // A 60% blend from white toward the zenith colour; zenith (0.5, 0.7, 1) gives foam (0.7,
      // 0.82, 1).
      Color targetFoamColor = Color.Lerp(Color.white, weather.SkyColors.ZenithColor, 0.6f);
      surfaceMeshRenderer.sharedMaterial.SetColor("_FoamColor", targetFoamColor);
      

      // Top and bottom get the same 60% blend from black, so zenith (0.5, 0.7, 1) gives (0.3,
      // 0.42, 0.6) for both.
      Color targetWaterColorTop = Color.Lerp(Color.black, weather.SkyColors.ZenithColor, 0.6f);
      Color targetWaterColorBottom = Color.Lerp(Color.black, weather.SkyColors.ZenithColor, 0.6f);
      surfaceMeshRenderer.sharedMaterial.SetColor("_ColorTop", targetWaterColorTop);
      surfaceMeshRenderer.sharedMaterial.SetColor("_ColorBottom", targetWaterColorBottom);

      // The cup receives the same ambient and water colours so its rim matches the surface.
      if (cupMeshRenderer != null)
      {
        cupMeshRenderer.sharedMaterial.SetColor("_AmbientZenithColor", weather.SkyColors.ZenithColor);
        cupMeshRenderer.sharedMaterial.SetColor("_AmbientHorizonColor", weather.SkyColors.HorizonColor);
        cupMeshRenderer.sharedMaterial.SetColor("_ColorTop", targetWaterColorTop);
        cupMeshRenderer.sharedMaterial.SetColor("_ColorBottom", targetWaterColorBottom);
      }
        
      
    }

    /// <summary>
    /// The density factor reduces to distance / horizonRadius, since the ring-count terms cancel.
    /// It weights the still distance against the displaced distance, like the ring-fraction blend
    /// in UpdateSurfaceMesh. Example: a boat point 0.25 out with horizonRadius 0.952 uses about
    /// 0.26 still and 0.74 displaced.
    /// </summary>
    private Vector3 CalculateAtPosition(Vector3 pos, float time)
    {
      float horizonAngle = PI * surfaceRings / totalRings; // Horizon is determined by the number of rings not segments
      float horizonRadius = radius * Sin(horizonAngle);
      float preMagnitude = pos.magnitude;
      float densityFactor = (((preMagnitude / horizonRadius) * surfaceRings) / surfaceRings);
      Vector3 dirVector = CalculateWave(pos, time);
      float postMagnitude = dirVector.magnitude;
      Vector3 newAfterPos = dirVector.normalized * ((preMagnitude * densityFactor) + ((1 - densityFactor) * postMagnitude));

      return newAfterPos;
    }

    /// <summary>
    /// Computes the bow marker height with the same blend as CalculateAtPosition, logs it and
    /// positions the markers from GetBoatEdgeVertices.
    /// </summary>
    private void UpdateDebugBalls(float time)
    {
      float halfLengthOfBoat = boatLength * 0.5f;
      float horizonAngle = PI * surfaceRings / totalRings; // Horizon is determined by the number of rings not segments
      float horizonRadius = radius * Sin(horizonAngle);
      float densityFactor = (((halfLengthOfBoat / horizonRadius) * surfaceRings) / surfaceRings);
      Vector3 bowPosition = new Vector3(halfLengthOfBoat* Sin(karveCourseAngle * Deg2Rad), 0, halfLengthOfBoat * Cos(karveCourseAngle * Deg2Rad));

      // Calculate new positions for every vertex only the ones pertaining to the edges will be used but avoids for loop
      Vector3 dirVector = CalculateWave(bowPosition, time);
      float postMagnitude = dirVector.magnitude;
      float preMagnitude = bowPosition.magnitude;
      // Interpolates between the normal position of a ring on the mesh (if the ocean was still) and original position (with waves) with percentage density
      Vector3 newAfterPos = dirVector.normalized * ((preMagnitude * densityFactor) + ((1 - densityFactor) * postMagnitude));
      Vector3 bowBallPosition = new Vector3(bowPosition.x, newAfterPos.y, bowPosition.z);

      Debug.Log("Temp2.y " + newAfterPos.y);

      int[] edges = GetBoatEdgeVertices(surfaceMesh.vertices);

      for (int vertId = 0; vertId < edges.Length; vertId++)
      {
        int workingIndex = edges[vertId];
        Vector3 workingVertex = surfaceMesh.vertices[vertId];

        switch (vertId)
        {
          case 0:
            UpdateDebugBall(ballBow, bowBallPosition);
            break;
          case 1:
            UpdateDebugBall(ballStarboard, workingVertex);
            break;
          case 2:
            UpdateDebugBall(ballStern, workingVertex);
            break;
          case 3:
            UpdateDebugBall(ballPort, workingVertex);
            break;
        }
      }
    }


    private float GetMainWaveMaxHeigth(Weather weather)
    {
      // Example: wind intensity 0.5 gives a main crest height of 0.035.
      return weather.InterpolatedWindIntensity * WIND_TO_WAVE_FACTOR;
    }

    /// <summary>
    /// Fixed 0.098, used by UpdateSurfaceMesh to turn height changes into foam UVs.
    /// </summary>
    private float GetOverallMaxHeigth()
    {
      return WIND_TO_WAVE_FACTOR * 1.4f;
    }

    /// <summary>
    /// Finds, for bow, starboard, stern and port in that slot order, the mesh vertex nearest in XZ
    /// to the hull point. Bow and stern are half the length along the course; starboard and port
    /// are half the width at +90 and +270. Vertex 0 only seeds the distances, and a strict
    /// comparison keeps the earliest vertex on ties. An empty array returns the pre-set indices.
    /// </summary>
    private int[] GetBoatEdgeVertices(Vector3[] meshBaseVertices)
    {
      float courseAngle = karveCourseAngle;
      float halfLengthOfBoat = boatLength * 0.5f;

      // Pre Init
      int indexBow = 0;
      int indexStern = 0;
      int indexStarboard = 1;
      int indexPort = 0;

      int[] baseBoatEdgeVertices = new int[]
      {
        indexBow,indexPort,indexStern,indexStarboard
      };

      // Calculate the boat edge positions for each cardinal direction
      Vector2 bowPosition = new Vector2(Sin(courseAngle * Deg2Rad) * halfLengthOfBoat, Cos(courseAngle * Deg2Rad) * halfLengthOfBoat);
      courseAngle += 90f;
      halfLengthOfBoat = boatWidth * 0.5f;
      Vector2 starboardPosition = new Vector2(Sin(courseAngle * Deg2Rad) * halfLengthOfBoat, Cos(courseAngle * Deg2Rad) * halfLengthOfBoat);
      courseAngle += 90f;
      halfLengthOfBoat = boatLength * 0.5f;
      Vector2 sternPosition = new Vector2(Sin(courseAngle * Deg2Rad) * halfLengthOfBoat, Cos(courseAngle * Deg2Rad) * halfLengthOfBoat);
      courseAngle += 90f;
      halfLengthOfBoat = boatWidth * 0.5f;
      Vector2 portPosition = new Vector2(Sin(courseAngle * Deg2Rad) * halfLengthOfBoat, Cos(courseAngle * Deg2Rad) * halfLengthOfBoat);

      Vector2[] basePositions = new Vector2[]
      {
        bowPosition,starboardPosition,sternPosition,portPosition
      };

      float[] baseShortestDistance = new float[4];

      for (int i = 0; i < meshBaseVertices.Length; i++)
      {
        Vector2 workingVertexPos = new Vector2(meshBaseVertices[i].x, meshBaseVertices[i].z);

        if (i == 0)
        {
          for (int j = 0; j < 4; j++)
          {
            baseShortestDistance[j] = Vector2.Distance(workingVertexPos, basePositions[j]);
          }
        }
        else
        {
          for (int j = 0; j < 4; j++)
          {
            float distance = Vector2.Distance(workingVertexPos, basePositions[j]);
            if (distance < baseShortestDistance[j])
            {
              baseShortestDistance[j] = distance;
              baseBoatEdgeVertices[j] = i;
            }
          }
        }
      }

      return baseBoatEdgeVertices;
    }
    /// <summary>
    /// Horizontal distance in the XZ plane, ignoring height.
    /// </summary>
    private float distance2d(Vector3 a, Vector3 b)
    {
      Vector2 va = new Vector2(a.x, a.z);
      Vector2 vb = new Vector2(b.x, b.z);
      return Vector2.Distance(va, vb);
    }

    /// <summary>
    /// Expects rest vertices in ring-major order, (surfaceRings + 1) * (segments + 1) of them. Each
    /// vertex is displaced by CalculateWave, then its length is blended with density = ring / 18.
    /// At the centre the full wave is kept. At the rim the length stays at its rest distance, so
    /// rim vertices only slide along their sphere and meet the cup rim.
    /// </summary>
    private void UpdateSurfaceMesh(Mesh mesh, Vector3[] meshBaseVertices, float time, Weather weather)
    {
      if (mesh == null || meshBaseVertices == null) { return; }

      List<Vector2> foamUVs = new List<Vector2>();
      List<Vector3> rings = new List<Vector3>();

      float maxHeight = GetOverallMaxHeigth();
      float crestThreshold = MaterialCreator.GetCrestThreshold() ;
      int workingIndex = 0;
      for (int ring = 0; ring <= surfaceRings; ring++)
      {
        float density = ((float)ring / (float)surfaceRings);

        for (int vert = 0; vert <= segments; vert++)
        {
          // Set the dummy init vertice
          Vector3 workingVertex = surfaceBaseVertices[workingIndex++];

          // Calculate new positions for every vertex only the ones pertaining to the edges will be used but avoids for loop
          Vector3 dirVector = CalculateWave(workingVertex, time);
          float postMagnitude = dirVector.magnitude;
          float preMagnitude = workingVertex.magnitude;

          // Interpolates between the normal position of a ring on the mesh (if the ocean was still) and original position (with waves) with percentage density
          Vector3 newAfterPos = dirVector.normalized * ((preMagnitude * density) + ((1 - density) * postMagnitude));

          float diffInHeight = newAfterPos.y - workingVertex.y;

          // Getting a UV that mirrors the current height of vertex to be used in the material where 0 is lowest point and 1 is highest point
          Vector2 foamUV = new Vector2(diffInHeight / maxHeight, 0f);

          foamUVs.Add(foamUV);
          rings.Add(newAfterPos);
        }


      }
      int crestVertexCount = 0;
      int uvCount = foamUVs.Count;
      foreach (Vector2 uv in foamUVs)
      {
        if (uv.x > crestThreshold)
        {
          crestVertexCount++;
        }
        
      }

      mesh.SetUVs(1, foamUVs); // heights
      // Same vertex count as before, so the existing triangles stay valid; normals are rebuilt
      // after every move.
      mesh.vertices = rings.ToArray();
      mesh.RecalculateNormals();
    }
    /// <summary>
    /// The rim ring uses density 1, the same rule as the surface's outer ring, so both edges move
    /// together. Lower rings add the rim vertex's y times 1 - cupRing / 14 and renormalise to their
    /// original radius. Ring 20 gets about 0.857 of it and the pole at ring 32 none. The rest array
    /// needs 65 * 14 = 910 vertices in that order.
    /// </summary>
    private void UpdateCupMesh(Mesh mesh, Vector3[] meshBaseVertices, float time, Weather weather)
    {
      if (mesh == null || meshBaseVertices == null) { return; }

      List<Vector2> foamUVs = new List<Vector2>();
      List<Vector3> rings = new List<Vector3>();
      List<Vector3> rimVertices = new List<Vector3>();
      int frustumRings = totalRings - Ocean.surfaceRings;

      int workingIndex = 0;
      float density = 1;

      for (int vert = 0; vert <= segments; vert++)
      {
        Vector3 baseVertex = meshBaseVertices[workingIndex++];
        Vector3 dirVector = CalculateWave(baseVertex, time);
        float postMagnitude = dirVector.magnitude;
        float preMagnitude = baseVertex.magnitude;
        Vector3 newAfterPos = dirVector.normalized * ((preMagnitude * density) + ((1 - density) * postMagnitude));
        rings.Add(newAfterPos);
        rimVertices.Add(newAfterPos);
      }
      for (int ring = 2 + Ocean.surfaceRings; ring <= totalRings; ring++)
      {
        int cupRing = ring - Ocean.surfaceRings;
        for (int vert = 0; vert <= segments; vert++)
        {

          density = 1 - ((float)cupRing / (float)frustumRings);
          float height = rimVertices[vert].y * density;

          Vector3 baseVertex = meshBaseVertices[workingIndex++];
          float baseMagnitude = baseVertex.magnitude;
          Vector3 newPos = baseVertex;
          newPos.y += height;
          rings.Add(newPos.normalized * baseMagnitude);
        }
      }


      mesh.vertices = rings.ToArray();
      mesh.RecalculateNormals();
    }

    /// <summary>
    /// Follows the NewWave model via GetDeltaFromWaves rather than CalculateWave. The boat sits 0.2
    /// below the sampled height. Pitch and roll come from height differences to points 0.3 back
    /// along world Z and world X, not along the boat's own axes. Yaw is the current course.
    /// </summary>
    public void UpdateKarvePosition(GameObject miniKarve, float time)
    {
      if (miniKarve == null) { return; }
      Vector3 workingPosition = miniKarve.transform.localPosition;
      Vector3 waveInfluence = GetDeltaFromWaves(workingPosition.x, workingPosition.z, time);
      miniKarve.transform.localPosition = new Vector3(workingPosition.x, waveInfluence.y - 0.2f, workingPosition.z);

      float distance = -0.3f;
      Vector3 waveInfluenceZ = GetDeltaFromWaves(workingPosition.x, workingPosition.z + distance, time);
      Vector3 waveInfluenceX = GetDeltaFromWaves(workingPosition.x + distance, workingPosition.z, time);


      float pitch = Atan2(waveInfluence.y - waveInfluenceZ.y, -distance) * Rad2Deg;
      float roll = Atan2(waveInfluence.y - waveInfluenceX.y, -distance) * Rad2Deg;

      miniKarve.transform.localRotation = Quaternion.Euler(pitch, karveCourseAngle, roll);
    }

    #endregion

    #region common
    public GameObject GetMainObject()
    {
      return surfaceOceanVisual;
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
    /// Returns whether the state changed, and false when called before the surface object exists.
    /// Deactivation also calls Reset.
    /// </summary>
    public bool SetActive(bool active)
    {
      if (surfaceOceanVisual == null) { return false; }
      bool change = this.active != active;
      this.active = active;
      surfaceOceanVisual.SetActive(active);

      if (cupOceanVisual != null)
      {
        cupOceanVisual.SetActive(active);
      }

      if (miniKarve != null)
      {
        miniKarve.SetActive(active);
      }
      
      if (!active)
      {
        Reset();
      }

      return change;
    }

    private void Reset()
    {
    }
    #endregion

    #region waves copy
    /// <summary>
    /// Parameters read by GetDeltaFromWaves, whose argument is omega * time - kVector · position.
    /// </summary>
    internal struct NewWave
    {
      public Vector2 kVector; //	direction vector * (2.f * PI / wavelength)
      public float omega;     // 2PI/T        - angular frequency of the wave
      public float variance;  // Directional variance factor
      public float amplitude; // Height of the waves
      public WaveType type;
    }

    /// <summary>
    /// InitBaseWaves assigns Main and Side, and CreateSubWave assigns SubMain and SubSide.
    /// GetDeltaFromWaves only reacts to PureNoise, Noise and Main.
    /// </summary>
    public enum WaveType
    {
      PureNoise, Noise, Main,Side,SubMain,SubSide
    }

    /// <summary>
    /// Static shape of one wave. kFactor is the wave number and angle the degree offset from the
    /// wind heading. percentage is this wave's share of the main height.
    /// </summary>
    public struct BaseWave
    {
      public float kFactor;
      public float speed;
      public float steepness;
      public float angle;
      public float percentage; // 0- 1
      public WaveType waveType;
      public string waveId;
    }

    /// <summary>
    /// Live per-vision state: a unit XZ direction and an amplitude, both eased by UpdateWaves.
    /// </summary>
    public struct Wave
    {
      public Vector3 direction;
      public float amplitude;
      public BaseWave baseWave;
    }

    /// <summary>
    /// Defines six waves. The central one has k 5, steepness 0.3 and share 1. Right and left have k
    /// 7.5, steepness 0.9, share 0.4 and ±45°. Each gets a sub-wave with triple k and steepness and
    /// 0.4 of the share, so the side sub-waves end at k 22.5 and share 0.16.
    /// </summary>
    private void InitBaseWaves()
    {
      float angle = 45f; // HardCoded
      baseWaves = new List<BaseWave>();
      BaseWave centralWave = new BaseWave();
      centralWave.kFactor = 5f;
      centralWave.steepness = 0.3f;
      centralWave.percentage = 1f;
      centralWave.angle = 0;
      centralWave.waveType = WaveType.Main;
      centralWave.waveId = "Central";
      centralWave.speed = CalculateSpeedFromWaveLenght(centralWave);
      baseWaves.Add(centralWave);

      BaseWave rightWave = new BaseWave();
      rightWave.kFactor = centralWave.kFactor * 1.5f;
      rightWave.steepness = centralWave.steepness * 3;
      rightWave.percentage = 0.4f;
      rightWave.angle = angle;
      rightWave.waveType = WaveType.Side;
      rightWave.waveId = "Right";
      rightWave.speed = CalculateSpeedFromWaveLenght(rightWave);
      baseWaves.Add(rightWave);

      BaseWave leftWave = new BaseWave();
      leftWave.kFactor = centralWave.kFactor * 1.5f;
      leftWave.steepness = centralWave.steepness * 3;
      leftWave.percentage = 0.4f;
      leftWave.angle = -angle;
      leftWave.waveType = WaveType.Side;
      leftWave.waveId = "Left";
      leftWave.speed = CalculateSpeedFromWaveLenght(leftWave);
      baseWaves.Add(leftWave);

      baseWaves.Add(CreateSubWave(centralWave));
      baseWaves.Add(CreateSubWave(rightWave));
      baseWaves.Add(CreateSubWave(leftWave));
    }

    /// <summary>
    /// A base type other than Side or Main leaves the enum default, PureNoise. The speed assigned
    /// first is replaced by the later CalculateSpeedFromWaveLenght result for the tripled k.
    /// </summary>
    private BaseWave CreateSubWave(BaseWave baseWave)
    {
      BaseWave newWave = new BaseWave();
      newWave.kFactor = baseWave.kFactor * 3;
      newWave.speed = baseWave.speed * 2;
      newWave.steepness = baseWave.steepness * 3;
      newWave.percentage = baseWave.percentage * 0.4f;
      newWave.angle = baseWave.angle;
      if(baseWave.waveType == WaveType.Side)
      {
        newWave.waveType = WaveType.SubSide;
      }else if(baseWave.waveType == WaveType.Main)
      {
        newWave.waveType = WaveType.SubMain;
      }
      newWave.waveId = baseWave.waveId+" Sub";
      newWave.speed = CalculateSpeedFromWaveLenght(newWave);
      return newWave;
    }

    private float CalculateSpeedFromWaveLenght(BaseWave wave)
    {
      // Evaluates sqrt(k * 9.81 / 2 / π) / 25. Example: k 5 gives about 0.112, k 7.5 about 0.137
      // and k 15 about 0.194.
      return Sqrt(wave.kFactor * 9.81f/2f /PI)/25f; // Dividing this by 25 seems like that gets the speed up to snuff
      
    }

    /// <summary>
    /// Heights are averaged separately over the noise waves and the Main waves, and the two
    /// averages are added; other wave types are ignored. Only y is filled. An empty list leaves
    /// both counts at zero and returns Vector3.zero.
    /// </summary>
    private Vector3 GetDeltaFromWaves(float x, float z, float time)
    {
      Vector2 pos = new Vector2(x, z);
      Vector3 result = Vector3.zero;
      float waveWeight = 1f / newWaves.Count;

      // Noise
      float noiseSum = 0;

      // Main gravity based waves were the magic happens
      float mainSum = 0;

      int noiseCount = 0;
      int mainCount = 0;

      foreach (NewWave wave in newWaves)
      {
        float argument = wave.omega * time - Vector2.Dot(wave.kVector, pos);
        // Directional variance
        float kValue = Vector2.Dot(new Vector2(-wave.kVector.y, wave.kVector.x), pos) * wave.variance;

        switch (wave.type)
        {
          case WaveType.PureNoise:
            noiseCount++;
            float scalingFactor = 5f;

            float noise = Mathf.PerlinNoise(argument, kValue * scalingFactor);
            // Perlin output is centred by subtracting 0.5, so this term swings about ±2.5 times
            // the amplitude.
            noiseSum += (noise - 0.5f) * wave.amplitude * 5;
            break;
          case WaveType.Noise:
            noiseCount++;
            // A small Perlin jitter of at most ±0.05 radians on the phase roughens an otherwise
            // regular sine.
            float noise1 = (Mathf.PerlinNoise(argument * 2, kValue * 20) - 0.5f) * 0.1f;

            noiseSum += Mathf.Sin(argument + noise1) * wave.amplitude;
            break;
          case WaveType.Main:
            mainCount++;
            mainSum += Mathf.Sin(argument) * wave.amplitude;
            break;
        }
      }

      float noiseInfluence = noiseCount > 0 ? (noiseSum / noiseCount) : 0;
      float mainInfluence = mainCount > 0 ? (mainSum / mainCount) : 0;

      result.y = noiseInfluence + mainInfluence;

      return result;
    }



    #endregion
  }
}
