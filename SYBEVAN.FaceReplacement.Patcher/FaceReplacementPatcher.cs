/*
 * Rewrites the game's RagdollMenu class with Mono.Cecil so that it uses a separate plugin assembly
 * found next to this one. Patch first appends a call to the plugin's LoadTextures at the end of
 * Awake. It then redirects three expression methods so each loads a static texture field from the
 * plugin. Each edit sits in its own try block, so a failed step is skipped and the later edits
 * still run.
 */
using Mono.Cecil;
using Mono.Cecil.Cil;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SYBEVAN.FaceReplacement.Patcher
{
    public static class FaceReplacementPatcher
    {
        /// <summary>
        /// Patch only edits RagdollMenu in this assembly's main module.
        /// </summary>
        public static readonly string[] TargetAssemblyNames = { "Assembly-CSharp.dll" };

        public static void Patch(AssemblyDefinition assembly)
        {
            try
            {
                TypeDefinition td = assembly.MainModule.GetType("RagdollMenu");
                MethodDefinition md = td.Methods.First(meth => meth.Name == "Awake");
                if (md == null) return;
                Instruction ret = md.Body.Instructions.Last();
                ILProcessor ilp = md.Body.GetILProcessor();

                // The plugin DLL must sit in the same directory as the running patcher; if it is
                // absent, Awake is left unchanged.
                string loc = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SYBEVAN.FaceReplacement.Plugin.dll");
                if (!File.Exists(loc)) return;
                TypeDefinition plugin = AssemblyDefinition.ReadAssembly(loc).MainModule.Types.First(t => t.Name == "FaceReplacementPlugin");
                if (plugin == null) return;
                MethodDefinition loadTextures = plugin.Methods.First(meth => meth.Name == "LoadTextures");

                // Import creates a reference inside the game module, so the call resolves from
                // there.
                Instruction call = ilp.Create(OpCodes.Call, md.Module.Import(loadTextures));

                // Turning the old ret into a nop keeps any branch that targets it valid, and those
                // branches now fall through into the appended code.
                ret.OpCode = OpCodes.Nop;
                // Each insert goes directly after the nop, so inserting in reverse gives nop,
                // ldarg.0, call, ret; ldarg.0 passes the RagdollMenu instance to LoadTextures.
                ilp.InsertAfter(ret, ilp.Create(OpCodes.Ret));
                ilp.InsertAfter(ret, call);
                ilp.InsertAfter(ret, ilp.Create(OpCodes.Ldarg_0));
            }
            catch (Exception) { }

            ReplaceTexMethod(assembly, "SetExpression_CheeseGrin", "Face_CheeseGrin_NoEyes");
            ReplaceTexMethod(assembly, "SetExpression_Scared", "Face_Scared_NoEyes");
            ReplaceTexMethod(assembly, "SetExpression_WTF", "Face_WTF_NoEyes");
        }

        private static void ReplaceTexMethod(AssemblyDefinition assembly, string methodName, string refFieldName)
        {
            try
            {
                TypeDefinition td = assembly.MainModule.GetType("RagdollMenu");
                MethodDefinition md = td.Methods.First(meth => meth.Name == methodName);
                if (md == null) return;
                ILProcessor ilp = md.Body.GetILProcessor();

                string loc = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SYBEVAN.FaceReplacement.Plugin.dll");
                if (!File.Exists(loc)) return;
                TypeDefinition plugin = AssemblyDefinition.ReadAssembly(loc).MainModule.Types.First(t => t.Name == "FaceReplacementPlugin");
                if (plugin == null) return;
                FieldDefinition refTex = plugin.Fields.First(fld => fld.Name == refFieldName);

                // Index 3 is overwritten before index 2 is removed, so the new ldsfld ends up at
                // index 2. Removing first would shift the list and overwrite a different
                // instruction.
                md.Body.Instructions[3] = ilp.Create(OpCodes.Ldsfld, md.Module.Import(refTex));

                md.Body.Instructions.RemoveAt(2);
            }
            catch (Exception) { }
        }
    }
}
