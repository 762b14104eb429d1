/*
 * Turns imported model materials into effect materials that use the engine's shaders and textures.
 * MaterialProcessorHelper.ProcessMaterial checks which maps a material carries, copies them under
 * new keys, fills a missing diffuse or ambient map with black.dds from the engine content folder,
 * and reports which .fx file fits. MainShaderMaterialProcessor attaches that effect and passes the
 * result to EngineMaterialProcessor, which builds engine files under asset names relative to the
 * engine folder. MainShaderTextureProcessor passes textures through unchanged.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using System;
using System.IO;
using System.Diagnostics;
#endregion

namespace EvPipeline
{
    class MaterialProcessorHelper
    {
        /// <summary>
        /// Both paths come from the EV_ENGINE environment variable and are built once,
        /// when the class is first used.
        /// </summary>
        static readonly String SHADER_PATH = (Path.Combine(System.Environment.GetEnvironmentVariable("EV_ENGINE"), @"Content/Shaders/"));
        /// <summary>
        /// Both strings end in a slash, which ProcessMaterial relies on when it appends shader file
        /// names with plain string concatenation. If EV_ENGINE is not set, GetEnvironmentVariable
        /// returns null and Path.Combine throws, so the first use of the class fails with a
        /// TypeInitializationException.
        /// </summary>
        static readonly String CONTENT_PATH = (Path.Combine(System.Environment.GetEnvironmentVariable("EV_ENGINE"), @"Content/"));

        /// <summary>
        /// Returns the new effect material and, through an_effect_filename, the full path of the
        /// chosen shader. The first pass over the textures only sets flags; the second copies maps
        /// and throws InvalidContentException when neither a diffuse nor an ambient map exists.
        /// Example: Texture, Specular0 and Bump0 without Ambient0 or Reflection0 give diffuseMap, a
        /// black Ambient, Specular, NormalMap and SpecularNormalShader.fx.
        /// </summary>
        public static  EffectMaterialContent ProcessMaterial(MaterialContent an_input, ContentProcessorContext a_context, out String an_effect_filename)
        {
            Trace.WriteLine("shader path is : " + SHADER_PATH);
            bool a_useambient = false;
            // The specular, reflection and bump flags start true only if the material has any
            // texture, and the checks below clear each one whose map is missing or null; a
            // material with no textures ends with every flag false and gets DiffuseShader.fx.
            bool a_usespecular = an_input.Textures.Count > 0;
            bool a_usereflection = an_input.Textures.Count > 0;
            bool a_usebump = an_input.Textures.Count > 0;

            if (an_input.Textures.Count > 0)
            {
                if (an_input.Textures.ContainsKey("Texture") && (an_input.Textures["Texture"] != null))
                {
                    Trace.WriteLine("Texture found : " + an_input.Textures["Texture"].Filename);
                }
                if (an_input.Textures.ContainsKey("Ambient0") && (an_input.Textures["Ambient0"] != null))
                {
                    Trace.WriteLine("Ambient0 found: " + an_input.Textures["Ambient0"].Filename);
                    // Ambient is used only when there is no Texture key or its value is non-null;
                    // a Texture key holding null leaves a_useambient false, so the diffuse step
                    // below then throws.
                    if (!an_input.Textures.ContainsKey("Texture") || an_input.Textures["Texture"] != null)
                    {
                        a_useambient = true;
                    }
                }

                Trace.WriteLine("Specular0");
                if (an_input.Textures.ContainsKey("Specular0") && (an_input.Textures["Specular0"] != null))
                {
                    Trace.WriteLine("Specular0 found : " + an_input.Textures["Specular0"].Filename);
                }
                else
                {
                    a_usespecular = false;
                    Trace.WriteLine("No Specular0");
                }
                Trace.WriteLine("Reflection0");
                if (an_input.Textures.ContainsKey("Reflection0") && (an_input.Textures["Reflection0"] != null))
                {
                    Trace.WriteLine("Reflection0 found : " + an_input.Textures["Reflection0"].Filename);
                }
                else
                {
                    a_usereflection = false;
                    Trace.WriteLine("No Reflection0");
                }
                Trace.WriteLine("Bump0");
                if (an_input.Textures.ContainsKey("Bump0") && (an_input.Textures["Bump0"] != null))
                {
                    Trace.WriteLine("Bump0 found : " + an_input.Textures["Bump0"].Filename);
                }
                else
                {
                    a_usebump = false;
                    Trace.WriteLine("No Bump0");
                }
                if (an_input.OpaqueData.ContainsKey("SpecularPower"))
                {
                    Trace.WriteLine("Shininess  :  " + an_input.OpaqueData["SpecularPower"]);
                }
                Trace.Unindent();
            }
            EffectMaterialContent a_material = new EffectMaterialContent();
            Trace.Indent();
            // This second pass runs only for materials with textures; a material without any keeps
            // an empty texture set and receives only an effect file.
            if (an_input.Textures.Count > 0)
            {
                Trace.WriteLine("Texture");
                Trace.WriteLine("Texture");
                if (an_input.Textures.ContainsKey("Texture") && (an_input.Textures["Texture"] != null))
                {
                    // The imported Texture slot is stored under the key diffuseMap; the maps below
                    // are renamed the same way: Ambient0 to Ambient, Specular0 to Specular,
                    // Reflection0 to EnvMap and Bump0 to NormalMap.
                    a_material.Textures.Add("diffuseMap", an_input.Textures["Texture"]);
                }
                else if (a_useambient)
                {
                    a_context.Logger.LogImportantMessage("No diffuse map found, black map will be used");
                    // A material with only an ambient map gets black.dds from the engine content
                    // folder as its diffuse map, so on a normal return with textures the
                    // diffuseMap key is always filled.
                    String t_filename = Path.Combine(CONTENT_PATH, "black.dds");
                    a_material.Textures.Add("diffuseMap", new ExternalReference<TextureContent>(t_filename));
                }else
                {
                    throw new InvalidContentException("No diffuse and no ambient map found, material is invalid");
                }
                if(a_useambient){
                    if (an_input.Textures.ContainsKey("Ambient0") && (an_input.Textures["Ambient0"] != null))
                    {
                        a_material.Textures.Add("Ambient", an_input.Textures["Ambient0"]);
                    }
                }else{
                    // Without a usable Ambient0 the Ambient key gets black.dds, so like diffuseMap
                    // it is present for every material with textures.
                    a_context.Logger.LogImportantMessage("No ambient map found, black map will be used");
                    String t_filename = Path.Combine(CONTENT_PATH, "black.dds");
                    a_material.Textures.Add("Ambient", new ExternalReference<TextureContent>(t_filename));
                }

                if (an_input.Textures.ContainsKey("Specular0") && (an_input.Textures["Specular0"] != null))
                {
                    a_material.Textures.Add("Specular", an_input.Textures["Specular0"]);
                }
                if (an_input.Textures.ContainsKey("Reflection0") && (an_input.Textures["Reflection0"] != null))
                {
                    a_material.Textures.Add("EnvMap", an_input.Textures["Reflection0"]);
                }
                if (an_input.Textures.ContainsKey("Bump0") && (an_input.Textures["Bump0"] != null))
                {
                    a_material.Textures.Add("NormalMap", an_input.Textures["Bump0"]);
                }
                // The shininess value is copied as it stands; no default is supplied when
                // SpecularPower is absent.
                if (an_input.OpaqueData.ContainsKey("SpecularPower"))
                {
                    a_material.OpaqueData.Add("SpecularPower", an_input.OpaqueData["SpecularPower"]);
                }
                Trace.Unindent();
            }
            an_effect_filename = null;
            // Bump, specular and reflection give EnvMapNormalShader; bump and specular give
            // SpecularNormalShader; bump alone gives DiffuseNormalShader; specular and reflection
            // give EnvmapShader; specular alone gives SpecularShader; anything else gives
            // DiffuseShader. Reflection counts only together with specular, so a Reflection0 map
            // without Specular0 is still copied as EnvMap while a diffuse shader is chosen.
            if (a_usebump)
            {
                if (a_usespecular)
                {
                    if (a_usereflection)
                    {
                        an_effect_filename = Path.GetFullPath(SHADER_PATH + "EnvMapNormalShader.fx");
                    }
                    else
                    {
                        // This first message resolves the relative name against the build's
                        // current directory rather than SHADER_PATH; the second shows the path
                        // actually used.
                        a_context.Logger.LogImportantMessage("a_name is {0}", Path.GetFullPath("Shaders/SpecularNormalShader.fx"));
                        an_effect_filename = Path.GetFullPath(SHADER_PATH + "SpecularNormalShader.fx");
                        a_context.Logger.LogImportantMessage("a_name is {0}", an_effect_filename);

                    }
                }
                else
                {
                    an_effect_filename = Path.GetFullPath(SHADER_PATH + "DiffuseNormalShader.fx");
                }
            }
            else
            {
                if (a_usespecular)
                {
                    if (a_usereflection)
                    {
                        an_effect_filename = Path.GetFullPath(SHADER_PATH + "EnvmapShader.fx");
                    }
                    else
                    {
                        an_effect_filename = Path.GetFullPath(SHADER_PATH + "SpecularShader.fx");
                    }
                }
                else
                {
                    an_effect_filename = Path.GetFullPath(SHADER_PATH + "DiffuseShader.fx");
                }
            }
            
            return a_material;
        }
    }

    /// <summary>
    /// Converts every model material to the engine shader that MaterialProcessorHelper picks from
    /// the material's maps; MainShaderModelProcessor routes its materials here by name.
    /// </summary>
    [ContentProcessor(DisplayName = "Material - Calvovio Processor")]
    public class MainShaderMaterialProcessor : EngineMaterialProcessor
    {
        /// <summary>
        /// Effect has to be set before base.Process, because the base MaterialProcessor builds the
        /// effect and each texture of an EffectMaterialContent, and here that work goes through the
        /// BuildEffect and BuildTexture overrides of EngineMaterialProcessor.
        /// </summary>
        public override MaterialContent Process(MaterialContent a_input, ContentProcessorContext a_context)
        {
            String effect_filename;
            EffectMaterialContent material = MaterialProcessorHelper.ProcessMaterial(a_input, a_context, out effect_filename);
            material.Effect = new ExternalReference<EffectContent>(effect_filename);
            return base.Process(material, a_context);
        }
    }

    /// <summary>
    /// A material processor for materials that use the engine's shaders and textures (models,
    /// particle systems).
    /// </summary>
    [ContentProcessor(DisplayName = "Material - Calvovio engine assets")]
    public class EngineMaterialProcessor : MaterialProcessor
    {

        /// <summary>
        /// The engine's shaders lie outside the game's content folder: they are built under the
        /// name they have in the engine's content (Shaders/DiffuseShader...), inside the game's
        /// output, where the model's reference can reach them.
        /// </summary>
        protected override ExternalReference<CompiledEffectContent> BuildEffect(ExternalReference<EffectContent> an_effect, ContentProcessorContext a_context)
        {
            // The effect is compiled with the stock EffectImporter and EffectProcessor. For a file
            // outside the engine content folder EngineAssetName returns null, and that null is
            // passed on as the asset name, whereas BuildTexture falls back to the base behaviour
            // in that case.
            return a_context.BuildAsset<EffectContent, CompiledEffectContent>(an_effect, "EffectProcessor", null, "EffectImporter", EngineAssetName(an_effect.Filename));
        }

        /// <summary>
        /// Same for the engine's textures (black.dds).
        /// </summary>
        protected override ExternalReference<TextureContent> BuildTexture(string a_texture_name, ExternalReference<TextureContent> a_texture, ContentProcessorContext a_context)
        {
            string asset_name = EngineAssetName(a_texture.Filename);
            if (asset_name == null)
                return base.BuildTexture(a_texture_name, a_texture, a_context);
            // Engine textures are built with TextureProcessor and no importer name, so the
            // pipeline uses the default importer for the file's extension.
            return a_context.BuildAsset<TextureContent, TextureContent>(a_texture, "TextureProcessor", null, null, asset_name);
        }

        /// <summary>
        /// The asset name of a file of the engine's content folder (EV_ENGINE/Content), or null.
        /// </summary>
        static string EngineAssetName(string a_filename)
        {
            // The trailing separator makes the prefix test match only files inside the folder, not
            // a sibling folder such as ContentOld. Example: with EV_ENGINE set to E:\Engine,
            // E:\Engine\Content\Shaders\DiffuseShader.fx gives Shaders/DiffuseShader, and
            // E:\Engine\Content\black.dds gives black, because GetDirectoryName yields an empty
            // directory.
            string engine_content = Path.GetFullPath(Path.Combine(System.Environment.GetEnvironmentVariable("EV_ENGINE"), "Content")) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(a_filename);
            // StartsWith with a single string argument compares case-sensitively, so both paths
            // must spell the folder with the same letter case to be recognised.
            if (!full.StartsWith(engine_content))
                return null;
            string relative = full.Substring(engine_content.Length);
            return Path.Combine(Path.GetDirectoryName(relative), Path.GetFileNameWithoutExtension(relative)).Replace('\\', '/');
        }
    }

    [ContentProcessor(DisplayName = "Texture - Calvovio Processor")]
    public class MainShaderTextureProcessor : ContentProcessor<TextureContent, TextureContent>
    {
        /// <summary>
        /// Pass-through: the texture is logged and returned untouched, so no conversion or mipmap
        /// generation happens here.
        /// </summary>
        public override TextureContent Process(TextureContent input, ContentProcessorContext context)
        {
            Trace.WriteLine("MainShaderTextureProcessor processing texture " + input.Name + " Bla bla bla");
            return input;
        }
    }
}
