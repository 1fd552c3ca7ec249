/*
 * Builds the altar's visual GameObject in code, once per instance: a rescaled sphere hull with a
 * ZNetView and a ThoracleAltar, plus child parts. Some parts are cloned from game prefabs (logs,
 * poles, a mace mesh, a serpent trophy, a seagull) and one is generated (a bumped hoop).
 * GetPieceObject calls CreatePieceThoracle, which adds the hull's components first and then passes
 * the hull transform to four builders that place children in its local space. Prefab clones go
 * through the private Instantiate helpers, which strip WearNTear, Piece and ZNetView from each
 * clone's root, so the hull's ZNetView is the only one added here. The lower frame also creates
 * nine SacrificeHook children and registers them in the altar's m_attachPoints, so the altar
 * component must exist before the builders run.
 */
using BepInEx;
using System.Collections.Generic;
using UnityEngine;
using Valheim.SettingsGui;
using static Location;
using static UnityEngine.ParticleSystem;
using static ZoneSystem;

namespace Thoracle
{
    /// <summary>
    /// Each instance caches its own built object in pieceThoracle, so two instances build two
    /// separate hulls.
    /// </summary>
    public class Thoracle : IBuildPiece
    {
        /// <summary>
        /// Returns a new instance with nothing built yet; construction waits until the first
        /// GetPieceObject call.
        /// </summary>
        public static Thoracle CreateThoracle() { return new Thoracle(); }

        /// <summary>
        /// Null until the first GetPieceObject call; after that it holds the hull returned by
        /// CreatePieceThoracle, and nothing in this class resets it.
        /// </summary>
        GameObject pieceThoracle;
        /// <summary>
        /// Also used as the GameObject name of the root sphere created in CreatePieceThoracle.
        /// </summary>
        public static string pieceName = "$Thoracle_Piece_Altar";
        public static string pieceDescription = "$Thoracle_Piece_Description";

        /// <summary>
        /// Names given to the generated seagull and serpent decoration objects.
        /// </summary>
        public static string Seagull = "SeagullDecoration";
        public static string Serpent = "SerpentDecoration";
        public class Trigger { }

        /// <summary>
        /// Material names passed to MaterialCreator.GetMaterialByName: finewood for the stand
        /// copies, tin for the seagull, and roundlog for the serpent and the hoop.
        /// </summary>
        string finewood = "finewood_log";
        string tin = "tin";
        string bronze = "bronze";
        string bronzenails = "bronzenails";
        string corewood = "roundlog";
        string normalWood = "woodpole";

        string thunderstone = "ThunderStone_mat";
        /// <summary>
        /// Builds only on the first call, so the parent argument matters only then; later calls
        /// return the cached hull wherever it is parented.
        /// </summary>
        public GameObject GetPieceObject(Transform parent)
        {
            if (pieceThoracle == null)
            {
                pieceThoracle = CreatePieceThoracle(parent);
            }
                return pieceThoracle;
        }
        /// <summary>
        /// Returns the prefab asset of the first location whose m_prefabName equals locationName,
        /// or null when no entry matches.
        /// </summary>
        private static GameObject GetLocationAsset(ZoneSystem zoneSystem, string locationName)
        {
            ZoneLocation goal = zoneSystem.m_locations.Find(
               delegate (ZoneLocation l)
               {
                   return l.m_prefabName == locationName;
               });
            if (goal != null)
            {
                // WaitForLoadToComplete blocks the caller until the asynchronous load ends, so the
                // asset can be read immediately afterwards.
                goal.m_prefab.LoadAsync();
                goal.m_prefab.WaitForLoadToComplete();
                return goal.m_prefab.Asset;
            }
            return null;
        }
   
        private GameObject CreatePieceThoracle(Transform parent)
        { 
            GameObject hull = CreateSphere(parent, Thoracle.pieceName);
            ZNetView netView = hull.AddComponent<ZNetView>();
            // The altar component must be on the hull before CreateLowerPerthro runs:
            // CreateSacrificeStands fetches it with GetComponent on this transform, and if it were
            // missing, no m_attachPoints slot or SacrificeHook.ParentAltar would be filled.
            ThoracleAltar thoracleAltar = hull.AddComponent<ThoracleAltar>();
            netView.m_persistent = true;
            hull.transform.localRotation = Quaternion.identity;

            // Base rotation combined into each part's rotation; because it is identity, each
            // part's own rotation is used as given.
            Quaternion DeltaRotation = Quaternion.identity;

            // Worked placements: lower frame centred at (0, -1.35, -0.5), back frame at (0, -0.8,
            // -1.31), seagull at (0, 0.68, 0.35) with scale 0.25, serpent at (0, -0.76, 0.25) with
            // scale 0.15.
            CreateLowerPerthro(hull.transform, Vector3.down * 1.35f + Vector3.back * 0.5f, Vector3.one, DeltaRotation);
            CreateBackPerthro(hull.transform, Vector3.down * 0.8f + Vector3.back * 1.31f, Vector3.one, DeltaRotation);
            CreateSeagull(hull.transform, 0.35f * Vector3.forward + Vector3.up * 0.8f - Vector3.up * 0.12f, new Vector3(0.25f, 0.25f, 0.25f), DeltaRotation * Quaternion.Euler(-110f, 180f, 0f));

            CreateSerpent(hull.transform, Vector3.down * 0.76f + 0.25f * Vector3.forward, new Vector3(0.15f, 0.15f, 0.15f), DeltaRotation * Quaternion.Euler(-60f, 0f, 0f));

            return hull;
        }

        /// <summary>
        /// Places a coloured sphere of diameter size at o * dist under parent; for example o =
        /// Vector3.up, dist 2 and size 0.1 gives a small marker two units above the parent's
        /// origin.
        /// </summary>
        private GameObject AddDebugSphere(Transform parent, Vector3 o, Color color, float dist, float size)
        {
            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere.transform.localScale = Vector3.one * size;
            sphere.transform.SetParent(parent, false);
            sphere.transform.localPosition = o * dist;

            // Every collider, including inactive ones, is removed so the marker is visual only.
            foreach (Collider c in sphere.GetComponentsInChildren<Collider>(true))
            {
                GameObject.DestroyImmediate(c);
            }

            // A new Material is made from the outer-sphere material, so setting _Color tints only
            // this marker.
            Material material = new Material(MaterialCreator.GetOuterSphereMaterial());
            material.SetColor("_Color", color);
            MeshRenderer renderer = sphere.GetComponent<MeshRenderer>();
            renderer.material = material;
            renderer.sharedMaterial = material;
            return sphere;
        }
        /// <summary>
        /// Builds the lower frame: a horizontal wall log, two shortened pole arms one unit to each
        /// side, a generated hoop and the ring of sacrifice stands. With localPosition (0, -1.35,
        /// -0.5) and unit scale, the beam goes to (0, -1.6, -0.5) and the arms to (±1, -1.134,
        /// -0.5).
        /// </summary>
        private void CreateLowerPerthro(Transform parent, Vector3 localPosition, Vector3 localScale, Quaternion localRotation)
        {
            GameObject woodPoleLog = ZNetScene.instance.GetPrefab("wood_pole_log");
            GameObject woodWallLog = ZNetScene.instance.GetPrefab("wood_wall_log");

            float woodPowerCentralBeamSectionWidth = 1.0f;
            float woodPoleCentralThickness =0.25f;

            Vector3 scale = new Vector3(localScale.x* woodPowerCentralBeamSectionWidth, localScale.y, localScale.z);
            Vector3 position = localPosition + Vector3.down * woodPoleCentralThickness;
            GameObject centralBeam = Instantiate(woodWallLog, parent, position, scale);
            centralBeam.transform.localRotation = localRotation;
            centralBeam.name = "LowerPerthroCentralBeam";

            float woodPoleArmsSectionWidth = 0.25f;
            float estimatedCircleRadius = 0.1f;
            float heigthCofiEOnArms = 0.66f;
            // Lowers the arms to allow for their 0.66 height scale and the pole thickness: (0.1 *
            // (1 - 0.66) + 0.25) * 1 = 0.284 at unit scale.
            float verticalCorrectionForArmThickness = (estimatedCircleRadius*(1.0f- heigthCofiEOnArms) + woodPoleArmsSectionWidth) * localScale.y;
            Vector3 scaleOnArms = new Vector3(localScale.x, localScale.y * heigthCofiEOnArms, localScale.z);

            Vector3 leftOffsetDirection = Vector3.left * woodPowerCentralBeamSectionWidth;
            Vector3 rightOffsetDirection = Vector3.right * woodPowerCentralBeamSectionWidth;
            // Net upward shift of both arms: 0.66 - 0.284 - 0.16 = 0.216 at unit scale.
            Vector3 offset = Vector3.up * heigthCofiEOnArms - Vector3.up * verticalCorrectionForArmThickness - Vector3.up * localScale.y * 0.16f;

            Vector3 leftArmPosition = localPosition + leftOffsetDirection + offset;
            GameObject leftArm = Instantiate(woodPoleLog, parent, leftArmPosition, scaleOnArms);
            leftArm.name = "LowerPerthroLeftArm";
            leftArm.transform.localRotation = localRotation;
            Vector3 rightArmPosition = localPosition + rightOffsetDirection + offset;
            GameObject rightArm = Instantiate(woodPoleLog, parent, rightArmPosition, scaleOnArms);
            // The right arm is turned 180 degrees about Y so it mirrors the left arm.
            rightArm.transform.localRotation = localRotation*Quaternion.Euler(0f,180f,0f);
            rightArm.name = "LowerPerthroRightArm";

            float elementHeigth = 0.15f;
            // Uses only the y of localPosition, so the hoop sits on the hull's vertical axis
            // rather than at the frame's z of -0.5; for the default call y = -1.35 + 1.32 - 0.284
            // - 0.15 = -0.464.
            Vector3 hoopPosition   = new Vector3(0, localPosition.y,0) + 2f * Vector3.up * heigthCofiEOnArms - Vector3.up * verticalCorrectionForArmThickness- Vector3.up * elementHeigth;
            float spaceBetweenHooks= 0.06f;
            float loopDiameter = 0.94f * woodPowerCentralBeamSectionWidth;
            int numberOfBumps = 9;
            float bumpsRelativeheigth=0.18f;
            // The generator receives 0.94 as its radius argument, 0.15 as width, 0.06 as
            // thickness, 256 segments and nine bumps of relative height 0.18.
            GameObject hoop = CreateHoop(loopDiameter, elementHeigth, spaceBetweenHooks,256, numberOfBumps, bumpsRelativeheigth);
            // The hoop is built as a parentless template; the copy made by Instantiate is what
            // stays under parent, and the template is destroyed right after copying.
            hoop.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
            Instantiate(hoop, parent, hoopPosition, localScale);
            GameObject.DestroyImmediate(hoop);
            
            float armHookSlope = 20.0f;
            float bumpSlopeOffset = 10.0f;
            // One stand per bump; the loop gives 10, 30, 50 and so on up to 170 degrees (i = 8
            // gives 8 * 20 + 10), nine angles across a half circle.
            float[] angles = new float[numberOfBumps];
            for (int i = 0; i < numberOfBumps; i++)
            {
                angles[i] = i * armHookSlope;
                angles[i] = i * armHookSlope + bumpSlopeOffset;
            }
            // Distance is 0.94 + 0.06 = 1.0 here, and the centre passed in is the hoop position
            // lowered by half an element height, (0, -0.539, 0) for the default call.
            CreateSacrificeStands(parent, angles, 0.94f*woodPowerCentralBeamSectionWidth+spaceBetweenHooks, hoopPosition - Vector3.up*elementHeigth*0.5f, localScale, localRotation);
        }
        /// <summary>
        /// Builds the back frame: two vertical pole logs stacked along y and four tilted wall logs,
        /// two near the back poles and two further forward. For the default call, localPosition is
        /// (0, -0.8, -1.31).
        /// </summary>
        private void CreateBackPerthro(Transform parent, Vector3 localPosition, Vector3 localScale, Quaternion localRotation) {
            string name = "VerticalPerthro";
            GameObject woodPoleLog = ZNetScene.instance.GetPrefab("wood_pole_log");
            GameObject woodWallLog = ZNetScene.instance.GetPrefab("wood_wall_log");

            float woodPowerCentralBeamSectionWidth = 0.25f / 2.0f;
            float woodPoleCentralThickness =  woodPowerCentralBeamSectionWidth ;

            // The poles keep their full width and are stretched to 1 - 0.125 = 0.875 of the
            // frame's y scale; the lower pole sits at y -0.8625 and the upper one at -0.8 + (2 -
            // 0.3125) = 0.8875.
            Vector3 scale = AdaptWoodPoleLog(Vector3.one* localScale.y, 1.0f, 1.0f- woodPoleCentralThickness);
            GameObject lowerBackPole = Instantiate(woodPoleLog, parent, localPosition- woodPoleCentralThickness*0.5f*Vector3.up, scale);
            lowerBackPole.name = name + "LowerBackPole";

            GameObject upperBackPole =Instantiate(woodPoleLog, parent, localPosition +(2.0f- 2.5f * woodPoleCentralThickness) *Vector3.up,  scale);
            upperBackPole.name = name + "UpperBackPole";

            float woodPoleBackBeamWidth = 0.25f;
            float estimatedCircleRadius = 0.1f;
            float scaleXOffset = 1.0f;
            int angleInDegree = 10;

            //leftToRightBackBeam
            float cosinAngle = Mathf.Cos(Mathf.Deg2Rad * angleInDegree);
            // Beam length for a 10-degree tilt: (1.31 + 0.25) / cos 10° ≈ 1.584, halved on the
            // next line to about 0.792, the x scale of both back beams.
            scaleXOffset = (Mathf.Abs(localPosition.z) + woodPoleBackBeamWidth) / cosinAngle;
            scaleXOffset = scaleXOffset * 0.5f;
            // Height gained from the tilt, about 0.792 * 0.5 * sin 10° ≈ 0.069; it sets the front
            // beams' length and the heights of all four beams.
            float upperBackZOffset = scaleXOffset * 0.5f * Mathf.Sin(Mathf.Deg2Rad * angleInDegree);
            float backBeamZOffset = (Mathf.Abs(localPosition.z) + woodPoleBackBeamWidth) * 0.5f;
            // Vector3.back.z is -1, so subtracting it moves the beam forward: z = -1.31 + (0.78 -
            // 0.1) = -0.63, and y = -1.6 + 0.069 + 0.15 ≈ -1.381.
            Vector3 positionOffsetLeftToRightBackBeam = new Vector3(localPosition.x, (2.0f) * localPosition.y + upperBackZOffset + 1.5f * estimatedCircleRadius, localPosition.z - Vector3.back.z * (backBeamZOffset - estimatedCircleRadius));
            Vector3 scaleBackTopBeam = new Vector3(localScale.x * scaleXOffset, localScale.y, localScale.z);
            GameObject bottomHorizontalBack = Instantiate(woodWallLog, parent, positionOffsetLeftToRightBackBeam, scaleBackTopBeam);
            bottomHorizontalBack.name = name + "BottomHorizontalBack";
            bottomHorizontalBack.transform.localRotation = Quaternion.identity;
            bottomHorizontalBack.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
            // Turned 90 degrees about Y and then tilted -10 degrees about its own z; the top back
            // beam uses +10, so the two lean in opposite directions.
            bottomHorizontalBack.transform.localRotation *= Quaternion.Euler(0, 0f, -angleInDegree);

            //leftToRightFrontBeam
            int angle = 8 * angleInDegree;
            // The front beams tilt 80 degrees, so cos 80° ≈ 0.174 and their x scale becomes 0.069
            // / 0.174 * 0.9 ≈ 0.357.
            cosinAngle = Mathf.Cos(Mathf.Deg2Rad * angle);

            float scaleX = upperBackZOffset / cosinAngle;
            scaleX = scaleX * (1.0f - estimatedCircleRadius);

            // 2 * 0.68 + 0.357 * 0.5 ≈ 1.538, which puts the front beams at z ≈ 0.228 in the
            // default call.
            float frontBeamZOffset = 2 * (backBeamZOffset - estimatedCircleRadius) + scaleX * 0.5f;
            Vector3 scaleFrontBeam = new Vector3(localScale.x * scaleX, localScale.y, localScale.z);
            Vector3 positionOffsetLeftToRightFrontBeam = new Vector3(localPosition.x, (2.0f) * localPosition.y + upperBackZOffset + 1.5f * estimatedCircleRadius, localPosition.z - Vector3.back.z * frontBeamZOffset);
            GameObject bottomHorizontalFront = Instantiate(woodWallLog, parent, positionOffsetLeftToRightFrontBeam, scaleFrontBeam);
            bottomHorizontalFront.name = name + "BottomHorizontalFront";
            bottomHorizontalFront.transform.localRotation = Quaternion.identity;
            bottomHorizontalFront.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
            bottomHorizontalFront.transform.localRotation *= Quaternion.Euler(0, 0f, angle);

            //lowerToUpperBackBeam
            float distanceLowerAndUpper = 4.0f - 2.0f * Mathf.Abs(localPosition.y)-upperBackZOffset - 2.0f*woodPoleBackBeamWidth - 2.0f * woodPowerCentralBeamSectionWidth;
            // Top beam height is 4 - 2|y| - 0.069 - 0.5 - 0.25, about 1.581 for the default call;
            // for negative y, lowering the frame by d lowers these beams by 2d, as it does the
            // bottom beams.
            Vector3 positionBackUpperBackBeamPosition = new Vector3(localPosition.x, distanceLowerAndUpper, localPosition.z - Vector3.back.z * (backBeamZOffset - estimatedCircleRadius));
            GameObject topHorizontalBack = Instantiate(woodWallLog, parent, positionBackUpperBackBeamPosition, scaleBackTopBeam);
            topHorizontalBack.name = name + "TopHorizontalBack";
            topHorizontalBack.transform.localRotation = Quaternion.identity;
            topHorizontalBack.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
            topHorizontalBack.transform.localRotation *= Quaternion.Euler(0f, 0f, angleInDegree);

            //lowerToUpperFrontBeam
            Vector3 positionUpperFrontBeamPosition = new Vector3(localPosition.x, distanceLowerAndUpper, localPosition.z - Vector3.back.z * frontBeamZOffset);
            GameObject topHorizontalFront = Instantiate(woodWallLog, parent, positionUpperFrontBeamPosition, scaleFrontBeam);
            topHorizontalFront.name = name + "TopHorizontalFront";
            topHorizontalFront.transform.localRotation = Quaternion.identity;
            topHorizontalFront.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
            // Uses -80 degrees, mirroring the bottom front beam's +80.
            topHorizontalFront.transform.localRotation *= Quaternion.Euler(0, 0f, -angle);
        }
        /// <summary>
        /// Creates the hull: a primitive sphere (diameter 1) under parent at its origin, scaled by
        /// GetSphereDiameter to a diameter of 2.0, with its vertices turned -90 degrees about Y.
        /// </summary>
        private GameObject CreateSphere(Transform parent, string name)
        {
            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere.transform.SetParent(parent, false);
            sphere.transform.localPosition = Vector3.zero;
            sphere.transform.localRotation = Quaternion.identity;
            sphere.transform.localScale = Vector3.one * this.GetSphereDiameter();
            sphere.name = name;
            sphere.SetActive(true);

            // MeshFilter.mesh returns an instance owned by this object, so rewriting its vertices
            // leaves the built-in sphere mesh used by other primitives unchanged.
            Mesh mesh = sphere.GetComponent<MeshFilter>().mesh;

            List<Vector3> vertices = new List<Vector3>();
            mesh.GetVertices(vertices);
            List<Vector3> newvertices = new List<Vector3>();
            foreach (var v in vertices)
            {
                // Rotates each vertex about the mesh origin, turning the geometry itself while the
                // transform keeps an identity rotation.
                newvertices.Add(Quaternion.Euler(0.0f, -90.0f, 0.0f) * v);
            }
            mesh.vertices = newvertices.ToArray();

            MeshRenderer renderer = sphere.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = MaterialCreator.GetStaffShieldShardMaterial();

            VisionControllerOcean.CleanUp(sphere);

            return sphere;
        }
        private float GetSphereDiameter()
        {
            return 2.0f;
        }
        private float GetLocalScale()
        {
            // Reciprocal of the sphere diameter: 1 / 2.0 = 0.5.
            return 1.0f / GetSphereDiameter();
        }
        /// <summary>
        /// Clones prefab under parent through the stripping overload below, then passes the clone's
        /// transform, parent, offset and scale to TransformUtility.AttachWithFixedScale.
        /// </summary>
        private GameObject Instantiate(GameObject prefab, Transform parent, Vector3 offset, Vector3 scale) {
            var loadedObject = Instantiate(prefab, parent);
            TransformUtility.AttachWithFixedScale(loadedObject.transform, parent, offset, scale);
            return loadedObject;
        }
        /// <summary>
        /// Removes WearNTear, Piece and ZNetView from the clone's root object only; components on
        /// child objects remain, and each removal is skipped when that component is absent.
        /// </summary>
        private GameObject Instantiate(GameObject prefab, Transform parent) {
            var loadedObject = GameObject.Instantiate(prefab, parent);
            var componentOnPrefabInScene = loadedObject.GetComponent<WearNTear>();
            if (componentOnPrefabInScene != null) {
                GameObject.DestroyImmediate(componentOnPrefabInScene);
            }
            var componentPieceOnPrefabInScene = loadedObject.GetComponent<Piece>();
            if (componentPieceOnPrefabInScene != null) {
                GameObject.DestroyImmediate(componentPieceOnPrefabInScene);
            }
            var netView = loadedObject.GetComponent<ZNetView>();
            if (netView != null) {
                GameObject.DestroyImmediate(netView);
            }
            return loadedObject;
        }

        /// <summary>
        /// Adds a copy of the serpent trophy's mesh, recoloured with the roundlog material, only
        /// when the TrophySerpent prefab is found.
        /// </summary>
        private void CreateSerpent(Transform parent, Vector3 localPosition, Vector3 localScale, Quaternion localRotation)
        {
            {
                GameObject serpent = ZNetScene.instance.GetPrefab("TrophySerpent");
                if (serpent != null) {
                    Material woodMat = MaterialCreator.GetMaterialByName(normalWood);
                    woodMat = MaterialCreator.GetMaterialByName(corewood);

                    // The copy takes the trophy's shared mesh and nothing else, so it has no
                    // component beyond MeshFilter and MeshRenderer.
                    GameObject decoObj = CreateCopiedObject(serpent, Serpent, new Material(woodMat));
                    decoObj.transform.SetParent(parent, false);
                    decoObj.transform.localPosition = localPosition;
                    decoObj.transform.localRotation = Quaternion.Euler(-60f, 0f, 0f); ;
                    decoObj.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f);
                }

            }
        }
        /// <summary>
        /// Makes a static seagull figure: the skinned mesh of the Seagal prefab is posed with
        /// altered wing bones, baked to a plain mesh and shown under parent with the tin material;
        /// nothing is added when the prefab is missing.
        /// </summary>
        private void CreateSeagull(Transform parent, Vector3 localPosition, Vector3 localScale, Quaternion localRotation) {

            GameObject seagull = ZNetScene.instance.GetPrefab("Seagal");
            if (seagull != null)
            {
                // The animator and bones changed below belong to the prefab itself, not to a copy,
                // so each change is undone after baking.
                SkinnedMeshRenderer sourceSmr = seagull.GetComponentInChildren<SkinnedMeshRenderer>(true);

                // Disable Animator to freeze the pose
                Animator animator = seagull.GetComponentInChildren<Animator>(true);
                bool wasEnabled = false;
                if (animator != null)
                {
                    wasEnabled = animator.enabled;
                    animator.enabled = false;
                }

                // Save original rotations
                Transform leftWing1 = seagull.transform.Find("crow_anim/Armature/l_wing1");
                Transform rightWing1 = seagull.transform.Find("crow_anim/Armature/r_wing1");
                Transform leftWing2 = seagull.transform.Find("crow_anim/Armature/l_wing1/l_wing2");
                Transform rightWing2 = seagull.transform.Find("crow_anim/Armature/r_wing1/r_wing2");
                Transform leftWing3 = seagull.transform.Find("crow_anim/Armature/l_wing1/l_wing2/l_wing2_end");
                Transform rightWing3 = seagull.transform.Find("crow_anim/Armature/r_wing1/r_wing2/r_wing2_end");

                Quaternion originalLeftWing1Rot = Quaternion.identity;
                Quaternion originalRightWing1Rot = Quaternion.identity;
                Quaternion originalLeftWing2Rot = Quaternion.identity;
                Quaternion originalRightWing2Rot = Quaternion.identity;
                Quaternion originalLeftWing3Rot = Quaternion.identity;
                Quaternion originalRightWing3Rot = Quaternion.identity;


                // Bones are posed only when all six are found; if any is missing, the mesh is
                // baked in the prefab's current pose.
                if (leftWing1 != null && rightWing1 != null && leftWing2 != null && rightWing2 != null && leftWing3 != null && rightWing3 != null)
                {
                    originalLeftWing1Rot = leftWing1.localRotation;
                    originalRightWing1Rot = rightWing1.localRotation;
                    originalLeftWing2Rot = leftWing2.localRotation;
                    originalRightWing2Rot = rightWing2.localRotation;
                    originalLeftWing3Rot = leftWing3.localRotation;
                    originalRightWing3Rot = rightWing3.localRotation;

                    // Set specific bone rotations
                    leftWing1.localRotation *= Quaternion.Euler(-30.0f, 0, 0f);
                    rightWing1.localRotation *= Quaternion.Euler(-30.0f, 0, 0f); 
                    leftWing2.localRotation *= Quaternion.Euler(-35, 0, 0f);
                    rightWing2.localRotation *= Quaternion.Euler(-35, 0, 0f);
                    leftWing3.localRotation *= Quaternion.Euler(-30.0f, 0, 30.0f);
                    rightWing3.localRotation *= Quaternion.Euler(-30.0f, 0, 30.0f);
                }

                // Bake the pose into a static mesh
                Mesh bakedMesh = new Mesh();
                // BakeMesh records the current bone pose, so it must run after the rotations and
                // before they are restored.
                sourceSmr.BakeMesh(bakedMesh);

                // Reset transforms after baking
                if (leftWing1 != null && rightWing1 != null && leftWing2 != null && rightWing2 != null && leftWing3 != null && rightWing3 != null)
                {
                    // Puts back the six saved rotations so the prefab is left as it was found.
                    leftWing1.localRotation = originalLeftWing1Rot;
                    rightWing1.localRotation = originalRightWing1Rot;

                    leftWing2.localRotation = originalLeftWing2Rot;
                    rightWing2.localRotation = originalRightWing2Rot;

                    leftWing3.localRotation = originalLeftWing3Rot;
                    rightWing3.localRotation = originalRightWing3Rot;
                }


                // Restore animator state if it was disabled
                if (animator != null)
                {
                    animator.enabled = wasEnabled;
                }

                // Use the tin material for the decoration
                Material material = MaterialCreator.GetMaterialByName(tin);

                // Create the GameObject using the material and the baked mesh
                if (sourceSmr != null && material != null)
                {
                    // A plain object with only a MeshFilter and a MeshRenderer, so the figure has
                    // no animator, collider or network component.
                    GameObject decoObj = new GameObject(Seagull);
                    decoObj.transform.SetParent(parent, false);
                    MeshFilter meshFilter = decoObj.AddComponent<MeshFilter>();
                    MeshRenderer meshRenderer = decoObj.AddComponent<MeshRenderer>();

                    meshFilter.sharedMesh = bakedMesh;
                    meshRenderer.sharedMaterial = material;

                    // Position it relative to the parent
                    decoObj.transform.localPosition = localPosition;
                    decoObj.transform.localRotation = localRotation;
                    decoObj.transform.localScale = localScale;
                }
            }
        }

        /// <summary>
        /// Returns a parentless GameObject with a generated mesh and the roundlog material; the
        /// caller copies it and then destroys it.
        /// </summary>
        private GameObject CreateHoop(float radius, float width, float thickness, int segments, int bumps, float bumpHeight)
        {
            GameObject hoop = new GameObject("hoop");
            MeshFilter meshFilter = hoop.AddComponent<MeshFilter>();
            MeshRenderer meshRenderer = hoop.AddComponent<MeshRenderer>();
            Material material = MaterialCreator.GetMaterialByName(corewood);

            meshRenderer.sharedMaterial = material;
            Mesh hoopMesh = MeshCreator.CreateHoopMesh(radius, width, thickness, segments);
            // The mesh shown comes from MeshCreator.CreateSerpentMesh, which also takes the bump
            // count and bump height.
            hoopMesh = MeshCreator.CreateSerpentMesh(radius, width, thickness, segments, bumps, bumpHeight);
            meshFilter.mesh = hoopMesh;

            return hoop;
        }
        /// <summary>
        /// Builds a new parentless object showing the mesh of the first MeshFilter found on prefab
        /// or its children, with every material slot of the first MeshRenderer replaced; returns
        /// null when prefab is null or either component is missing.
        /// </summary>
        private static GameObject CreateCopiedObject(GameObject prefab, string targetName, Material targetMaterial) {
            if (prefab != null)
            {
                MeshFilter originalMeshFilter = prefab.GetComponentInChildren<MeshFilter>(true);
                MeshRenderer originalMeshRenderer = prefab.GetComponentInChildren<MeshRenderer>(true);

                if (originalMeshFilter != null && originalMeshRenderer != null)
                {
                    GameObject decoObj = new GameObject(targetName);
                    MeshFilter meshFilter = decoObj.AddComponent<MeshFilter>();
                    MeshRenderer meshRenderer = decoObj.AddComponent<MeshRenderer>();

                    // Only the slot count is used; each slot gets its own copy of targetMaterial,
                    // so changing one copy leaves the others and targetMaterial unchanged.
                    Material[] oldMaterial = originalMeshRenderer.sharedMaterials;
                    Material[] newMaterial = originalMeshRenderer.sharedMaterials;
                    for (int i = 0; i < oldMaterial.Length; ++i)
                    {
                        newMaterial[i] = new Material(targetMaterial);
                    }

                    meshFilter.sharedMesh = originalMeshFilter.sharedMesh;
                    meshRenderer.sharedMaterials = newMaterial;

                    return decoObj;
                }
            }
            return null;
        }
        /// <summary>
        /// Creates one SacrificeHook child per angle on a circle around the hull's y axis; each
        /// holds a scaled copy of a mace mesh recoloured with finewood and is recorded in the
        /// altar.
        /// </summary>
        private void CreateSacrificeStands(Transform parent, float[] angles, float distance, Vector3 central, Vector3 localScale, Quaternion localRotation)
        {
            ThoracleAltar altar = parent.GetComponent<ThoracleAltar>();
            GameObject offeringStandPrefab = ZNetScene.instance.GetPrefab("itemstand");
            // The visible stand uses the MaceSilver prefab's mesh; the template is made once,
            // cloned for every hook and destroyed after the loop.
            GameObject offeringStandPlaceholder = ZNetScene.instance.GetPrefab("MaceSilver");

            Material woodMat = MaterialCreator.GetMaterialByName(finewood);
            GameObject offeringStandTemplate = CreateCopiedObject(offeringStandPlaceholder, "offeringStandTemplate", woodMat);

            Vector3 scale = new Vector3(0.2f*localScale.x, 0.2f * localScale.y, 0.2f * localScale.z);

            for (int i = 0; i < angles.Length; ++i)
            {
                float angle = angles[i];
                // The radius is distance * 0.52: with distance 1.0, angle 10 gives x ≈ 0.512 and z
                // ≈ 0.090, and angle 90 gives x = 0 and z = 0.52; y = 0.5 * -0.539 - 0.025 ≈
                // -0.295.
                Vector3 position = 0.5f* central+ new Vector3(distance * 0.52f * Mathf.Cos(Mathf.Deg2Rad * angle), -0.025f, distance * 0.52f * Mathf.Sin(Mathf.Deg2Rad * angle));
                // A yaw of 90 - angle turns each stand with its position on the ring: 80 degrees
                // for the first stand and -80 for the last, at 170.
                Quaternion rotation =Quaternion.Euler(0.0f, 90.0f-angle, 0.0f);

                // Names end in the index 0 to 8, matching HookIndex and the m_attachPoints slot.
                GameObject offeringStand = new GameObject(Registry.GetChildName(Registry.ChildObject.SacrificeHook) + i.ToString());
                offeringStand.transform.SetParent(parent, false);
                offeringStand.transform.localPosition = position;
                offeringStand.transform.localRotation = localRotation * rotation;


                GameObject offeringStandAttachable = Instantiate(offeringStandTemplate, offeringStand.transform, Vector3.zero, scale);
                offeringStandAttachable.transform.localPosition = Vector3.zero;
                offeringStandAttachable.transform.localRotation =localRotation; 

                if (altar != null) {
                    // m_attachPoints must have at least as many entries as angles (nine here), or
                    // this indexing throws.
                    altar.m_attachPoints[i] = offeringStand.transform;
                }

                GameObject.DestroyImmediate(offeringStandAttachable.GetComponent<ItemStand>());
                GameObject.DestroyImmediate(offeringStandAttachable.GetComponent<ZNetView>());
                GameObject.DestroyImmediate(offeringStandAttachable.GetComponent<WearNTear>());
                GameObject.DestroyImmediate(offeringStandAttachable.GetComponent<Piece>());

                // A trigger collider, a 0.2 cube in the hook object's local units.
                BoxCollider boxCollider = offeringStand.AddComponent<BoxCollider>();
                boxCollider.size = new Vector3(0.2f, 0.2f, 0.2f);
                boxCollider.isTrigger = true;

                // HookIndex equals the attach point slot filled above, tying the hook to that
                // entry of its altar.
                SacrificeHook hook = offeringStand.AddComponent<SacrificeHook>();
                hook.HookIndex = i;
                hook.ParentAltar=altar;
            }
            // Destroyed only after the loop, because every stand is cloned from this template.
            GameObject.DestroyImmediate(offeringStandTemplate);
        }
        /// <summary>
        /// Scales x and z by thickness and y by stretch; for (1, 1, 1), 1.0 and 0.875 it returns
        /// (1, 0.875, 1).
        /// </summary>
        private static Vector3 AdaptWoodPoleLog(Vector3 orig, float thickness, float stretch) {
            return new Vector3(orig.x * thickness, orig.y* stretch, orig.z * thickness);
        }
    }
}
