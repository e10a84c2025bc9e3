// Stand-in for Managed DirectX 9 (Microsoft.DirectX.Direct3D.Effect): reads the global parameters
// and the techniques with their string annotations from the effect source itself; it compiles no
// shader code and its values reach no renderer.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.DirectX.Direct3D
{
    public class EffectHandle
    {
        internal readonly string Name;
        internal readonly string Value;

        internal EffectHandle(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public static implicit operator EffectHandle(string name)
        {
            return new EffectHandle(name, null);
        }
    }

    public struct TechniqueDescription
    {
        public string Name;
    }

    public class Include
    {
    }

    public class EffectPool
    {
    }

    public class Effect : IDisposable
    {
        readonly List<EffectHandle> techniques = new List<EffectHandle>();
        readonly Dictionary<EffectHandle, List<EffectHandle>> annotations = new Dictionary<EffectHandle, List<EffectHandle>>();
        readonly List<string> parameters = new List<string>();

        public EffectHandle Technique { get; set; }

        public static Effect FromString(Device device, string sourceData, Include includeFile, string skipConstants, ShaderFlags flags, EffectPool pool, out string compilationErrors)
        {
            Effect effect = new Effect();
            string source = Regex.Replace(sourceData, @"//[^\n]*|/\*.*?\*/", " ", RegexOptions.Singleline);
            foreach (Match t in Regex.Matches(source, @"\btechnique\s+(\w+)\s*(?:<([^>]*)>)?\s*\{"))
            {
                EffectHandle technique = new EffectHandle(t.Groups[1].Value, null);
                List<EffectHandle> list = new List<EffectHandle>();
                foreach (Match a in Regex.Matches(t.Groups[2].Value, @"\bstring\s+(\w+)\s*=\s*""([^""]*)"""))
                    list.Add(new EffectHandle(a.Groups[1].Value, a.Groups[2].Value));
                effect.techniques.Add(technique);
                effect.annotations[technique] = list;
            }
            // The declarations outside all braces and annotations: "type name ..." up to each ';'.
            StringBuilder top = new StringBuilder();
            int depth = 0;
            foreach (char c in Regex.Replace(source, @"<[^<>{}]*>", " "))
            {
                if (c == '{' && depth++ == 0) top.Append(';');
                else if (c == '}') depth--;
                else if (depth == 0) top.Append(c);
            }
            foreach (string statement in top.ToString().Split(';'))
            {
                Match d = Regex.Match(statement, @"^\s*(?:(?:uniform|shared|extern|const)\s+)*(\w+)\s+(\w+)");
                if (d.Success && !statement.Contains("(") && Array.IndexOf(new[] { "technique", "struct", "static", "typedef" }, d.Groups[1].Value) < 0)
                    effect.parameters.Add(d.Groups[2].Value);
            }
            compilationErrors = "";
            if (effect.techniques.Count == 0)
            {
                compilationErrors = "effect has no technique";
                throw new InvalidOperationException(compilationErrors);
            }
            return effect;
        }

        public EffectHandle GetTechnique(int index)
        {
            return index < techniques.Count ? techniques[index] : null;
        }

        public TechniqueDescription GetTechniqueDescription(EffectHandle technique)
        {
            return new TechniqueDescription { Name = technique.Name };
        }

        public EffectHandle GetAnnotation(EffectHandle handle, string name)
        {
            // Only handles returned by GetTechnique are keys here, so a technique name converted
            // from a string throws. Managed DirectX accepts the name.
            return annotations[handle].Find(a => a.Name == name);
        }

        public string GetValueString(EffectHandle handle)
        {
            return handle.Value;
        }

        public EffectHandle GetParameter(EffectHandle parent, string name)
        {
            return parameters.Contains(name) ? new EffectHandle(name, null) : null;
        }

        /// <summary>
        /// Values set here are discarded, where Managed DirectX passes them to the effect's
        /// shaders.
        /// </summary>
        public void SetValue(EffectHandle parameter, Matrix value) { }

        public void SetValue(EffectHandle parameter, float value) { }

        public void SetValue(EffectHandle parameter, Vector4 value) { }

        public void SetValue(EffectHandle parameter, ColorValue value) { }

        public void SetValue(EffectHandle parameter, CubeTexture value) { }

        public void Begin(int flags) { }

        public void BeginPass(int pass) { }

        public void EndPass() { }

        public void End() { }

        public void OnLostDevice() { }

        public void OnResetDevice() { }

        public void Dispose() { }
    }
}
