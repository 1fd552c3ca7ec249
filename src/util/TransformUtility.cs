/*
 * Static helpers for Unity transform hierarchies. AttachWithFixedScale parents a child so that its
 * offset and size cancel the parent's scale. FindRecursive searches a whole hierarchy by name.
 * PrintFullTree builds an indented text dump of every object, listing its components, materials,
 * collider layers and skinned mesh data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Thoracle
{
    class TransformUtility
    {
        /// <summary>
        /// Divides per axis by the parent's localScale, e.g. parent scale 2 and offset (0,1,0) give
        /// localPosition (0,0.5,0), which is 1 unit in parent space. Only the direct parent's scale
        /// is cancelled, and a zero scale axis gives an infinite value.
        /// </summary>
        public static void AttachWithFixedScale(Transform child, Transform parent, Vector3 unscaledOffset, Vector3 unscaledSize)
        {
            child.SetParent(parent, false);
            Vector3 parentScale = parent.localScale;
            child.localPosition = new Vector3(unscaledOffset.x / parentScale.x, unscaledOffset.y / parentScale.y, unscaledOffset.z / parentScale.z);
            child.localScale = new Vector3(unscaledSize.x / parentScale.x, unscaledSize.y / parentScale.y, unscaledSize.z / parentScale.z);
        }


        /// <summary>
        /// Returns the dump whether or not it is also logged.
        /// </summary>
        public static string PrintFullTree(Transform transform, bool print)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Hierarchie-Analysis for: " + transform.name);

            BuildTreeString(transform, sb, 0);
            string result = sb.ToString();
            if (print)
            {
                Debug.Log(result);
            }
            return result;
        }

                


        /// <summary>
        /// Depth-first, indenting 4 spaces per level. The type checks form an else-if chain, so
        /// each component gets at most one kind of detail line.
        /// </summary>
        static void BuildTreeString(Transform current, StringBuilder sb, int indent)
        {
            // Erzeugt die Einrückung
            string indentStr = new string(' ', indent * 4);

            // Ermittle aktiven Zustand
            GameObject currentGO = current.gameObject;
            string activeState;
            if (currentGO != null)
            {
                activeState = currentGO.activeSelf ? "active = true" : "active = false";
            }
            else
            {
                activeState = "active <null>";
            }

            // GameObject-Ausgabe
            sb.AppendLine(indentStr + "GameObject: [" + current.name + "] " + activeState);

            // GetComponents
            Component[] components = current.GetComponents<Component>();
            foreach (Component comp in components)
            {
                // Skips null entries, which is how Unity reports components whose script cannot be
                // loaded.
                if (comp == null) continue;
                sb.AppendLine($"{indentStr}  - Component: {comp.GetType().Name}");

                // Renderer?
                if (comp is Renderer rend)
                {
                    sb.AppendLine($"{indentStr}       -Type {comp.GetType()} " );
                    
                    Material mat = rend.sharedMaterial;
                    if (mat != null)
                    {
                        sb.AppendLine(indentStr + "     - Material : " + GetMaterialString(mat));
                    }
                    else
                    {
                        sb.AppendLine(indentStr + "     - Renderer without Material: ");
                    }
                    
                    // Writes every vertex and triangle index as lines shaped like C# assignments;
                    // the triangle counter restarts for each submesh.
                    if (comp is SkinnedMeshRenderer smr)
                    {
                        Debug.Log("SkinnedMeshRenderer found");
                        Mesh sharedMesh = smr.sharedMesh;
                        List<Vector3> vertices = new List<Vector3>();
                        
                        sharedMesh.GetVertices(vertices);
                        int subMeshCount = sharedMesh.subMeshCount;

                        Debug.Log("SkinnedMeshRenderer found " + smr.bones.Length + ", vertices " + vertices.Count);
                        sb.AppendLine(string.Format("{0}    - Mesh, no of vertices {1}",indentStr, vertices.Count));
                        sb.AppendLine("Begin Mesh vertices");
                        {
                            int idx = 0;
                            foreach (var vertex in vertices)
                            {
                                sb.AppendLine("vertices[idx] = new Vector3(" + vertex.x +", " + vertex.y + ", " + vertex.z +"); // idx =" + idx++ );
                            }
                        }
                        sb.AppendLine("End Mesh vertices");
                        sb.Append("Begin mesh triangles " + subMeshCount.ToString());
                        for (int submesh = 0; submesh < subMeshCount; submesh++)
                        {
                            int idx = 0;
                            foreach (var triangle in sharedMesh.GetTriangles(submesh))
                            {

                                sb.AppendLine("triangles[idx] = " + triangle + "; // idx=" + idx++);
                            }
                        }
                        sb.Append("End mesh triangles");
                    }
                }

                // Piece?
                else if (comp is Piece piece)
                {
                    sb.AppendLine(
                        $"{indentStr}     - Piece Name: {piece.m_name} | Category: {piece.m_category}");
                }

                // WearNTear?
                else if (comp is WearNTear wnt)
                {
                    sb.AppendLine($"{indentStr}     - WearNTear Health: {wnt.m_health}");
                }

                // Collider?
                else if (comp is Collider col)
                {
                    // The name comes from the collider object's layer; Unity returns an empty
                    // string for a layer without a name.
                    int number = col.gameObject.layer;
                   
                    String name = LayerMask.LayerToName(number);
                    
                    sb.AppendLine(indentStr + "     - Collider : " + name);
                }
            }

            // Kinder
            for (int i = 0; i < current.childCount; i++)
            {
                // Children are visited in sibling order, one indent level deeper.
                Transform child = current.GetChild(i);
                if (child == null) continue;
                BuildTreeString(child, sb, indent + 1);
            }
        }

        
        /// <summary>
        /// Appends the shader and main texture names only when they are present.
        /// </summary>
        static string GetMaterialString(Material mat)
        {
            string retString = "- Material: " + mat.name ;
            Texture tex = mat.GetTexture("_MainTex");
            Shader shader = mat.shader;
            if(shader != null && tex != null )
                return retString + " - Shader : " + shader.name + " - MainTex : " + tex.name ;
            else if(shader != null && tex == null )
                return retString + " - Shader : " + shader.name ;
            else if(shader == null && tex != null )
                return retString + " - MainTex : " + tex.name ;
            else 
                return retString ;
        }
        
        /// <summary>
        /// Includes inactive objects and the parent itself, and returns the first match in
        /// GetComponentsInChildren order, or null if none matches.
        /// </summary>
        public static Transform FindRecursive(Transform parent, string name)
        {
            var allTransforms = parent.GetComponentsInChildren<Transform>(true);
            foreach (var t in allTransforms)
            {
                if (t.name == name)
                {
                    return t; // Treffer
                }
            }
            return null;
        }
    }
}
