// Stand-in: imports hand-written GLSL effects (.glfx) and packs them into MonoGame's MGFX format (OpenGL profile).
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace EffectPipeline
{
    [ContentImporter(".glfx", DisplayName = "GLSL Effect Importer (stand-in)", DefaultProcessor = nameof(GlslEffectProcessor))]
    public class GlslEffectImporter : ContentImporter<EffectContent>
    {
        public override EffectContent Import(string filename, ContentImporterContext context)
            => new EffectContent { EffectCode = File.ReadAllText(filename), Identity = new ContentIdentity(filename) };
    }

    /// <summary>
    /// .glfx lines: "param NAME float|float2|float3|float4|matrix|matrix[N]|texture", then per technique
    /// "technique NAME", "input NAME Usage Index" (vertex attributes), "vertex" and "pixel" each followed by GLSL
    /// (a technique without "pixel" reuses the previous one). Parameters are reached in GLSL by name
    /// (an array as NAME(i)); textures are sampler2D uniforms.
    /// </summary>
    [ContentProcessor(DisplayName = "GLSL Effect Processor (stand-in)")]
    public class GlslEffectProcessor : ContentProcessor<EffectContent, CompiledEffectContent>
    {
        // MonoGame's VertexElementUsage names, in enum order.
        static readonly string[] Usages = { "Position", "Color", "TextureCoordinate", "Normal", "Binormal", "Tangent", "BlendIndices", "BlendWeight" };
        record Param(string Name, string Type, int Count);
        record Shader(bool Vertex, string Name, string Code, List<int> Used, List<(string Name, int Usage, int Index)> Inputs);

        public override CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
        {
            var prms = new List<Param>();
            var shaders = new List<Shader>();
            var techs = new List<(string Name, int Vs, int Ps)>();
            string tech = null, stage = null;
            var inputs = new List<(string, int, int)>();
            var code = new Dictionary<string, StringBuilder>();
            void EndTechnique()
            {
                if (tech == null) return;
                var vs = Add(true, tech, code["vertex"].ToString(), inputs);
                var ps = code.TryGetValue("pixel", out var p) ? Add(false, tech, p.ToString(), null) : techs[^1].Ps;
                techs.Add((tech, vs, ps));
                inputs = new(); code.Clear();
            }
            int Add(bool vertex, string name, string glsl, List<(string, int, int)> ins)
            {
                var used = Enumerable.Range(0, prms.Count).Where(i => Regex.IsMatch(glsl, $@"\b{prms[i].Name}\b")).ToList();
                shaders.Add(new Shader(vertex, name + (vertex ? "_vs" : "_ps"), glsl, used, ins ?? new()));
                return shaders.Count - 1;
            }
            foreach (var line in input.EffectCode.Split('\n'))
            {
                var w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                var key = w.Length > 0 && !char.IsWhiteSpace(line[0]) ? w[0] : null;
                if (key == "param")
                {
                    var m = Regex.Match(w[2], @"^(float[234]?|matrix|texture)(?:\[(\d+)\])?$");
                    if (!m.Success) throw new InvalidContentException("Unknown parameter type " + w[2], input.Identity);
                    prms.Add(new Param(w[1], m.Groups[1].Value, m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0));
                }
                else if (key == "technique") { EndTechnique(); tech = w[1]; stage = null; }
                else if (key == "input")
                    inputs.Add((w[1], Array.IndexOf(Usages, w[2]) is var u and >= 0 ? u : throw new InvalidContentException("Unknown usage " + w[2], input.Identity), int.Parse(w[3])));
                else if (key == "vertex" || key == "pixel") code[stage = key] = new StringBuilder();
                else if (stage != null) code[stage].AppendLine(line.TrimEnd('\r'));
            }
            EndTechnique();
            return new CompiledEffectContent(Write(prms, shaders, techs, Path.GetFileName(input.Identity.SourceFilename)));
        }

        static int Registers(Param p) => p.Type == "texture" ? 0 : p.Type == "matrix" ? 4 * Math.Max(1, p.Count) : 1;

        // GLSL 1.10 text: the constant buffer as one vec4 array, a #define per parameter, samplers, attributes, then the body.
        static string Glsl(Shader s, List<Param> prms)
        {
            var sb = new StringBuilder();
            var cb = s.Vertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4";
            var r = 0;
            foreach (var p in s.Used.Select(i => prms[i]))
            {
                string C(int k) => $"{cb}[{r}+{k}]";
                if (p.Type == "texture") { sb.AppendLine($"uniform sampler2D {p.Name};"); continue; }
                sb.AppendLine(p.Type switch
                {
                    "matrix" when p.Count > 0 => $"#define {p.Name}(i) mat4({cb}[{r}+4*(i)],{cb}[{r}+4*(i)+1],{cb}[{r}+4*(i)+2],{cb}[{r}+4*(i)+3])",
                    "matrix" => $"#define {p.Name} mat4({C(0)},{C(1)},{C(2)},{C(3)})",
                    "float" => $"#define {p.Name} {C(0)}.x",
                    "float2" => $"#define {p.Name} {C(0)}.xy",
                    "float3" => $"#define {p.Name} {C(0)}.xyz",
                    _ => $"#define {p.Name} {C(0)}",
                });
                r += Registers(p);
            }
            if (r > 0) sb.Insert(0, $"uniform vec4 {cb}[{r}];\n");
            if (!s.Vertex) return sb.Append(s.Code).ToString();
            sb.AppendLine("uniform vec4 posFixup;");
            foreach (var a in s.Inputs) sb.AppendLine($"attribute vec4 {a.Name};");
            // MonoGame's own ending: flip for render targets, then D3D depth range to GL.
            return sb.Append(Regex.Replace(s.Code, @"\bvoid\s+main\s*\(\s*\)", "void main_()"))
                .Append("void main() { main_(); gl_Position.y = gl_Position.y * posFixup.y; gl_Position.xy += posFixup.zw * gl_Position.ww;" +
                        " gl_Position.z = gl_Position.z * 2.0 - gl_Position.w; }\n").ToString();
        }

        static byte[] Write(List<Param> prms, List<Shader> shaders, List<(string Name, int Vs, int Ps)> techs, string file)
        {
            var body = new MemoryStream();
            var w = new BinaryWriter(body);
            var buffers = shaders.Select(s => s.Used.Where(i => prms[i].Type != "texture").ToList()).ToList();
            w.Write(buffers.Count(b => b.Count > 0));
            foreach (var (b, s) in buffers.Zip(shaders).Where(x => x.First.Count > 0))
            {
                w.Write(s.Vertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4");
                w.Write((short)(16 * b.Sum(i => Registers(prms[i]))));
                w.Write(b.Count);
                var offset = 0;
                foreach (var i in b) { w.Write(i); w.Write((ushort)offset); offset += 16 * Registers(prms[i]); }
            }
            w.Write(shaders.Count);
            var cbIndex = 0;
            var textures = prms.Where(p => p.Type == "texture").ToList();
            for (var k = 0; k < shaders.Count; k++)
            {
                var s = shaders[k];
                w.Write(s.Vertex); w.Write(file); w.Write(s.Name);
                var glsl = Encoding.ASCII.GetBytes(Glsl(s, prms));
                w.Write(glsl.Length); w.Write(glsl);
                var samplers = s.Vertex ? new List<int>() : s.Used.Where(i => prms[i].Type == "texture").ToList();
                w.Write((byte)samplers.Count);
                foreach (var i in samplers)
                {
                    var slot = (byte)textures.IndexOf(prms[i]);
                    // The false marks every sampler as having no sampler state of its own, where
                    // MonoGame's effect processor stores any sampler_state block that the .fx
                    // declares for that sampler.
                    w.Write((byte)0); w.Write(slot); w.Write(slot); w.Write(false); w.Write(prms[i].Name); w.Write((byte)i);
                }
                if (buffers[k].Count > 0) { w.Write((byte)1); w.Write((byte)cbIndex++); } else w.Write((byte)0);
                w.Write((byte)s.Inputs.Count);
                foreach (var a in s.Inputs) { w.Write(a.Name); w.Write((byte)a.Usage); w.Write((byte)a.Index); w.Write((short)0); }
            }
            w.Write(prms.Count);
            foreach (var p in prms) WriteParam(w, p.Name, p.Type, p.Count);
            w.Write(techs.Count);
            foreach (var t in techs)
            {
                w.Write(t.Name); w.Write(0); w.Write(1);
                // Each technique is written with exactly one pass, named P0, whereas effects built
                // by MonoGame's own processor keep every pass that a technique declares.
                w.Write("P0"); w.Write(0); w.Write(t.Vs); w.Write(t.Ps);
                w.Write(false); w.Write(false); w.Write(false); // blend, depth and rasterizer states: none
            }
            var bytes = body.ToArray();
            var result = new MemoryStream();
            var h = new BinaryWriter(result);
            h.Write(Encoding.ASCII.GetBytes("MGFX")); h.Write((byte)11); h.Write((byte)0);
            h.Write(bytes.Aggregate(-2128831035, (x, b) => (x ^ b) * 16777619)); // effect cache key
            h.Write(bytes); h.Write(Encoding.ASCII.GetBytes("MGFX"));
            return result.ToArray();
        }

        // class, type, name, semantic, annotations, rows, columns, elements, struct members, initial data (zeros).
        static void WriteParam(BinaryWriter w, string name, string type, int count)
        {
            var (cls, ptype, rows, cols) = type switch
            {
                "texture" => (3, 7, 0, 0),
                "matrix" => (2, 3, 4, 4),
                "float" => (0, 3, 1, 1),
                _ => (1, 3, 1, type[^1] - '0'),
            };
            w.Write((byte)cls); w.Write((byte)ptype); w.Write(name); w.Write(""); w.Write(0);
            w.Write((byte)rows); w.Write((byte)cols);
            w.Write(count);
            for (var i = 0; i < count; i++) WriteParam(w, "", type, 0);
            w.Write(0);
            if (count == 0 && ptype == 3) w.Write(new byte[4 * rows * cols]);
        }
    }
}
