// Plain stand-in for the game's own assembly (Assembly-CSharp), which can't be had here: only the
// members that the mod touches, with the IL shapes that the patchers rewrite.
using UnityEngine;

public class RagdollMenu
{
    private Material faceMaterial = new Material();
    private GameObject Eye_BG_L = Eye(), Eye_BG_R = Eye(), Pupil_L = Eye(), Pupil_R = Eye();
    private Texture2D face_CheeseGrin = new Texture2D(100, 100);
    private Texture2D face_Scared = new Texture2D(101, 101);
    private Texture2D face_WTF = new Texture2D(102, 102);

    private static GameObject Eye()
    {
        GameObject eye = new GameObject();
        eye.AddComponent<MeshRenderer>();
        return eye;
    }

    private void Awake()
    {
        SetExpression_CheeseGrin();
    }

    public void SetExpression_CheeseGrin() { faceMaterial.mainTexture = face_CheeseGrin; }

    public void SetExpression_Scared() { faceMaterial.mainTexture = face_Scared; }

    public void SetExpression_WTF() { faceMaterial.mainTexture = face_WTF; }
}

public static class PlayerColors
{
    public static Color[] colors = new Color[5];

    // Each entry is ldelema Color then four ldc.r4 (r, g, b, a), the shape the coloring patcher rewrites.
    static PlayerColors()
    {
        Set(ref colors[0], 0.5f, 0.5f, 0.5f, 0.5f);
        Set(ref colors[1], 0.1f, 0.2f, 0.3f, 0.5f);
        Set(ref colors[2], 0.2f, 0.3f, 0.4f, 0.5f);
        Set(ref colors[3], 0.3f, 0.4f, 0.5f, 0.5f);
        Set(ref colors[4], 0.4f, 0.5f, 0.6f, 0.5f);
    }

    private static void Set(ref Color color, float r, float g, float b, float a) => color = new Color(r, g, b, a);
}
