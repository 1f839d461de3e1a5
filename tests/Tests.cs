using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using SYBEVAN.Coloring.Patcher;
using SYBEVAN.FaceReplacement.Patcher;
using SYBEVAN.FaceReplacement.Plugin;
using UnityEngine;
using Xunit;

public class FaceReplacementPatcherTests
{
    [Fact]
    public void AwakeEndsByLoadingTexturesAndExpressionsUseThePluginFaces()
    {
        AssemblyDefinition game = AssemblyDefinition.ReadAssembly(Path.Combine(AppContext.BaseDirectory, "Assembly-CSharp.dll"));
        FaceReplacementPatcher.Patch(game);
        // Writing and reading back checks the IL as a saved assembly shows it, not only Cecil's
        // in-memory objects.
        MemoryStream written = new MemoryStream();
        game.Write(written);
        written.Position = 0;
        TypeDefinition menu = AssemblyDefinition.ReadAssembly(written).MainModule.GetType("RagdollMenu");

        // Only the last three instructions are checked, so Awake must end by passing the menu to
        // LoadTextures.
        Instruction[] awake = menu.Methods.Single(m => m.Name == "Awake").Body.Instructions.TakeLast(3).ToArray();
        Assert.Equal(new[] { Code.Ldarg_0, Code.Call, Code.Ret }, awake.Select(i => i.OpCode.Code));
        Assert.Equal("System.Void SYBEVAN.FaceReplacement.Plugin.FaceReplacementPlugin::LoadTextures(RagdollMenu)", awake[1].Operand.ToString());

        foreach (string face in new[] { "CheeseGrin", "Scared", "WTF" })
        {
            Instruction[] body = menu.Methods.Single(m => m.Name == "SetExpression_" + face).Body.Instructions.ToArray();
            Assert.Equal(new[] { Code.Ldarg_0, Code.Ldfld, Code.Ldsfld, Code.Callvirt, Code.Ret }, body.Select(i => i.OpCode.Code));
            Assert.Equal("faceMaterial", ((FieldReference)body[1].Operand).Name);
            Assert.Equal($"UnityEngine.Texture2D SYBEVAN.FaceReplacement.Plugin.FaceReplacementPlugin::Face_{face}_NoEyes", body[2].Operand.ToString());
        }
    }
}

public class FaceReplacementPluginTests
{
    [Fact]
    public void LoadTexturesPutsTheImagesOnTheMenuAndAMissingOneGivesNull()
    {
        string folder = Path.Combine(Path.GetDirectoryName(typeof(FaceReplacementPlugin).Assembly.Location), "FaceReplacement");
        Directory.CreateDirectory(folder);
        WritePng(folder, "player_face_cheeseGrin_noeye.png", 3, 4);
        WritePng(folder, "player_face_scared_noeyes.png", 5, 6);
        // Deleting the file keeps the missing-image case even if an earlier run left one there.
        File.Delete(Path.Combine(folder, "player_face_wtf_noeyes.png"));
        WritePng(folder, "player_face_eye.png", 7, 8);
        WritePng(folder, "player_face_eye_pupil.png", 9, 10);
        RagdollMenu menu = new RagdollMenu();

        FaceReplacementPlugin.LoadTextures(menu);

        // The menu never ran Awake, so a 3x4 texture here shows that LoadTextures sets the face
        // itself.
        Assert.Equal((3, 4), Size(((Material)Field(menu, "faceMaterial")).mainTexture));
        Assert.Equal((5, 6), Size(FaceReplacementPlugin.Face_Scared_NoEyes));
        Assert.Null(FaceReplacementPlugin.Face_WTF_NoEyes);
        foreach ((string name, int width, int height) in new[] { ("Eye_BG_L", 7, 8), ("Eye_BG_R", 7, 8), ("Pupil_L", 9, 10), ("Pupil_R", 9, 10) })
        {
            GameObject eye = (GameObject)Field(menu, name);
            Assert.Equal((width, height), Size(eye.GetComponent<MeshRenderer>().material.mainTexture));
            Assert.False(eye.GetComponent<MeshRenderer>().enabled);
            Assert.Equal(0.1f, eye.GetComponent<Transform>().localScale.x, 5);
        }
    }

    // Only the PNG header: the engine stand-in takes the size from it.
    private static void WritePng(string folder, string name, int width, int height) =>
        File.WriteAllBytes(Path.Combine(folder, name), new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, (byte)width, 0, 0, 0, (byte)height });

    private static (int, int) Size(Texture texture) => (texture.width, texture.height);

    private static object Field(RagdollMenu menu, string name) => typeof(RagdollMenu).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);
}

public class ColoringPatcherTests
{
    [Fact]
    public void PaletteTakesTheFileLinesAfterWhiteWithDefaultsForGaps()
    {
        File.WriteAllLines(Path.Combine(Path.GetDirectoryName(typeof(ColoringPatcher).Assembly.Location), "Colors.txt"),
            new[] { "255,0,51,102", "", "red,255,0,255", "51,102,153" });
        AssemblyDefinition game = AssemblyDefinition.ReadAssembly(Path.Combine(AppContext.BaseDirectory, "Assembly-CSharp.dll"));

        ColoringPatcher.Patch(game);

        IList<Instruction> cctor = game.MainModule.GetType("PlayerColors").Methods.Single(m => m.Name == ".cctor").Body.Instructions;
        // Each ldelema is followed by four ldc.r4 (r, g, b, a), so the next four operands make one
        // colour.
        double[] palette = cctor.Where(i => i.OpCode == OpCodes.Ldelema)
            .SelectMany(i => new[] { i.Next, i.Next.Next, i.Next.Next.Next, i.Next.Next.Next.Next })
            .Select(i => Math.Round((float)i.Operand, 3)).ToArray();
        // Entry 0 is white. Then 255,0,51,102 divides by 255 to 1,0,0.2,0.4; the empty line gives
        // 1,0.796,0.314,1; red becomes 0 before 1,0,1; and the three-value line takes alpha 1.
        Assert.Equal(new[] { 1, 1, 1, 1, 1, 0, 0.2, 0.4, 1, 0.796, 0.314, 1, 0, 1, 0, 1, 0.2, 0.4, 0.6, 1 }, palette);
    }
}
