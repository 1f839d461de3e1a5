/*
 * Loads five face and eye images once from a "FaceReplacement" folder beside the running assembly,
 * then applies them to a RagdollMenu by reading its non-public fields through reflection.
 * LoadTextures is the entry point: it caches the textures in static fields so later calls only
 * reapply them, and it sets the face material before touching the four eye objects.
 */
using UnityEngine;
using System;
using System.IO;
using System.Reflection;

namespace SYBEVAN.FaceReplacement.Plugin
{
    public static class FaceReplacementPlugin
    {
        public static Texture2D Face_CheeseGrin_NoEyes;
        public static Texture2D Face_Scared_NoEyes;
        public static Texture2D Face_WTF_NoEyes;
        public static Texture2D Face_Eye;
        public static Texture2D Face_Eye_Pupil;

        private static bool initialized = false;

        public static void LoadTextures(RagdollMenu menu)
        {
            // Loading runs only on the first call; a missing or unreadable file leaves its field
            // null, and that null is kept and assigned on every later call without a retry.
            if (!initialized)
            {
                Face_CheeseGrin_NoEyes = LoadTexture("player_face_cheeseGrin_noeye.png");
                Face_Scared_NoEyes = LoadTexture("player_face_scared_noeyes.png");
                Face_WTF_NoEyes = LoadTexture("player_face_wtf_noeyes.png");
                Face_Eye = LoadTexture("player_face_eye.png");
                Face_Eye_Pupil = LoadTexture("player_face_eye_pupil.png");
                initialized = true;
            }

            // Any exception ends the remaining assignments silently, so a failure at an earlier
            // step leaves the later eye objects unchanged.
            try
            {
                SetFaceTexture(menu, Face_CheeseGrin_NoEyes);
                SetTexture(menu, "Eye_BG_L", Face_Eye);
                SetTexture(menu, "Eye_BG_R", Face_Eye);
                SetTexture(menu, "Pupil_L", Face_Eye_Pupil);
                SetTexture(menu, "Pupil_R", Face_Eye_Pupil);
            }
            catch (Exception) { }
        }

        private static Texture2D LoadTexture(string fileName)
        {
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FaceReplacement", fileName);
            if (!File.Exists(path)) return null;
            try
            {
                byte[] data = File.ReadAllBytes(path);
                // The 2x2 size is only a starting size; LoadImage resizes the texture to the
                // decoded image.
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(data);
                return tex;
            }
            catch (Exception) { return null; }
        }

        private static void SetTexture(RagdollMenu menu, string fieldName, Texture2D tex)
        {
            FieldInfo field = menu.GetType().GetField(fieldName,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.SetField);
            GameObject eyeGo = (GameObject)field.GetValue(menu);
            MeshRenderer renderer = eyeGo.GetComponent<MeshRenderer>();
            if (renderer == null) return;
            renderer.material.mainTexture = tex;
            // Besides being retextured, the eye object is hidden and shrunk to a tenth, e.g. a
            // scale of (1,1,1) becomes (0.1,0.1,0.1); each repeated call shrinks it by a tenth
            // again.
            renderer.enabled = false;
            Transform t = eyeGo.GetComponent<Transform>();
            t.localScale = t.localScale * 0.1f;
        }

        private static void SetFaceTexture(RagdollMenu menu, Texture2D tex)
        {
            FieldInfo field = menu.GetType().GetField("faceMaterial",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.SetField);
            // The texture is set on the material object the menu holds, not on a copy made here.
            Material mat = (Material)field.GetValue(menu);
            mat.mainTexture = tex;
        }
    }
}
