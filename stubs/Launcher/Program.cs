// Plain stand-in for the mod loader and the game, which can't be had here. As the loader, it hands
// the game's Assembly-CSharp.dll from its own folder to every patcher there that targets it, then
// loads the patched game; as the game, it opens the menu, changes the expression and reads the
// palette, printing what a player would see.
using System.Reflection;
using System.Runtime.Loader;
using Mono.Cecil;
using UnityEngine;

string dir = AppContext.BaseDirectory;
AssemblyDefinition game = AssemblyDefinition.ReadAssembly(Path.Combine(dir, "Assembly-CSharp.dll"));
foreach (string dll in Directory.GetFiles(dir, "*.dll"))
    foreach (Type type in Assembly.LoadFrom(dll).GetExportedTypes())
        if (type.GetField("TargetAssemblyNames")?.GetValue(null) is string[] targets && targets.Contains("Assembly-CSharp.dll"))
            type.GetMethod("Patch").Invoke(null, new object[] { game });
MemoryStream patched = new MemoryStream();
game.Write(patched);
patched.Position = 0;
Assembly patchedGame = new GameContext(dir, patched).Game;

Type menuType = patchedGame.GetType("RagdollMenu");
object menu = Activator.CreateInstance(menuType);
Run("Awake");
foreach (string name in new[] { "Eye_BG_L", "Eye_BG_R", "Pupil_L", "Pupil_R" })
{
    GameObject eye = (GameObject)Field(name);
    MeshRenderer renderer = eye.GetComponent<MeshRenderer>();
    Vector3 scale = eye.GetComponent<Transform>().localScale;
    Console.WriteLine($"{name}: {Show(renderer.material.mainTexture)}, renderer enabled: {renderer.enabled}, scale: {scale.x} {scale.y} {scale.z}");
}
Run("SetExpression_CheeseGrin");
Run("SetExpression_Scared");
Run("SetExpression_WTF");
foreach (Color c in (Color[])patchedGame.GetType("PlayerColors").GetField("colors").GetValue(null))
    Console.WriteLine($"Player colour: {Math.Round(c.r * 255)},{Math.Round(c.g * 255)},{Math.Round(c.b * 255)},{Math.Round(c.a * 255)}");

void Run(string method)
{
    menuType.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(menu, null);
    Console.WriteLine($"Face after {method}: {Show(((Material)Field("faceMaterial")).mainTexture)}");
}

object Field(string name) => menuType.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);

static string Show(Texture texture) => texture == null ? "none" : $"{texture.width}x{texture.height}";

// The patched game and the mod's plugin bind to each other here; the engine stays the launcher's own.
class GameContext : AssemblyLoadContext
{
    private readonly string dir;
    public readonly Assembly Game;

    public GameContext(string dir, Stream game)
    {
        this.dir = dir;
        Game = LoadFromStream(game);
    }

    protected override Assembly Load(AssemblyName name)
    {
        if (name.Name == Game.GetName().Name) return Game;
        string path = Path.Combine(dir, name.Name + ".dll");
        return name.Name != "UnityEngine" && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
    }
}
