/*
 * Rewrites the static constructor of the game type PlayerColors so that its built-in color values
 * come from this class's color table. Patch first calls LoadColors, which may replace table
 * entries 1 to 4 with values from a Colors.txt file. Each line of that file is parsed by
 * StringToColor from comma-separated 0–255 integers. Patch then walks the constructor's IL and
 * overwrites the float operands after each ldelema, using table entries in order. Any exception
 * ends the patch silently.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using UnityEngine;

namespace SYBEVAN.Coloring.Patcher
{
    public static class ColoringPatcher
    {
        public static readonly string[] TargetAssemblyNames = { "Assembly-CSharp.dll" };

        /// <summary>
        /// Entry 0 stays white, since LoadColors only writes entries 1 to 4.
        /// </summary>
        private static Color[] colors = new Color[5] {
            new Color(1,1,1,1),
            new Color(1.000f, 0.573f, 0.831f, 1.0f),
            new Color(1.000f, 0.796f, 0.314f, 1.0f),
            new Color(0.294f, 0.698f, 0.314f, 1.0f),
            new Color(0.5412f, 0.4350f, 0.596f, 1.0f)
        };

        public static void Patch(AssemblyDefinition assembly)
        {
            try
            {
                LoadColors();

                TypeDefinition playerColors = assembly.MainModule.GetType("PlayerColors");
                if (playerColors == null) return;
                MethodDefinition playerColorsConstructor = playerColors.Methods.First(meth => meth.Name == ".cctor");
                if (playerColorsConstructor == null) return;
                ILProcessor ilProcessor = playerColorsConstructor.Body.GetILProcessor();

                int colorIndex = 0;
                for (int i = 0; i < playerColorsConstructor.Body.Instructions.Count; i++)
                {
                    // Each ldelema is taken as the start of one color assignment, and the next
                    // four instructions are treated as the r, g, b and a loads. The third ldelema
                    // therefore receives colors[2].
                    if (playerColorsConstructor.Body.Instructions[i].OpCode == OpCodes.Ldelema)
                    {
                        playerColorsConstructor.Body.Instructions[i + 1].Operand = colors[colorIndex].r;
                        playerColorsConstructor.Body.Instructions[i + 2].Operand = colors[colorIndex].g;
                        playerColorsConstructor.Body.Instructions[i + 3].Operand = colors[colorIndex].b;
                        playerColorsConstructor.Body.Instructions[i + 4].Operand = colors[colorIndex].a;
                        colorIndex++;
                    }
                }
            }
            catch (Exception) { }
        }

        private static int Clamp(int value, int min, int max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }
        private static int ParseOrDefault(string text, int defaultValue)
        {
            int col;
            if (!int.TryParse(text, out col)) col = defaultValue;
            return col;
        }

        private static Color StringToColor(string text)
        {
            string[] values = text.Split(',');
            // Components are divided by 255, so "255,128,0" gives r 1, g about 0.502, b 0 and
            // alpha 1. Missing or unparseable parts default to 0, or to 255 for alpha.
            var r = values.Length > 0 ? ParseOrDefault(values[0], 0) / 255f : 0f;
            var g = values.Length > 1 ? ParseOrDefault(values[1], 0) / 255f : 0f;
            var b = values.Length > 2 ? ParseOrDefault(values[2], 0) / 255f : 0f;
            var a = values.Length > 3 ? ParseOrDefault(values[3], 255) / 255f : 1f;
            return new Color(r, g, b, a);
        }

        private static void LoadColors()
        {
            // The file is looked up in the folder of the executing assembly.
            String fileLoc = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Colors.txt");
            if (File.Exists(fileLoc))
            {
                var lines = File.ReadAllLines(fileLoc);
                for (int i = 0; i < 4; i++)
                {
                    // Line i fills entry i + 1, and blank or absent lines keep the built-in color.
                    if (lines.Length > i && !string.IsNullOrEmpty(lines[i])) colors[i + 1] = StringToColor(lines[i]);
                }
            }
        }
    }
}
