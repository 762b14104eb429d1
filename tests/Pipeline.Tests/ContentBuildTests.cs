using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using EvSharedStruct;
using Xunit;

namespace Pipeline.Tests
{
    /// <summary>
    /// Settings XML built by mgcb through EvPipeline's writers, then loaded by a ContentManager
    /// through EvSharedStruct's readers, as a game's content build and its game do.
    /// </summary>
    public class ContentBuildTests
    {
        /// <summary>
        /// WORLD_MATRIX lists 16 floats with 4 5 6 in the fourth row, which the test reads back as
        /// the translation (4, 5, 6). The empty lists must load as empty lists, since Assert.Empty
        /// needs a collection.
        /// </summary>
        const string WORLD = @"<?xml version='1.0' encoding='utf-8'?>
<XnaContent xmlns:Ev='EvSharedStruct'>
  <Asset Type='Ev:EvGraphicWorldSettings'>
    <DIRECTIONAL_COLOR>0.5 0.25 1</DIRECTIONAL_COLOR>
    <DIRECTIONAL_DIRECTION>0 -1 0</DIRECTIONAL_DIRECTION>
    <SKY_COLOR>0.1 0.2 0.3 0.4</SKY_COLOR>
    <GROUND_COLOR>0.4 0.3 0.2 0.1</GROUND_COLOR>
    <HEMI_DIRECTION>0 -1 0</HEMI_DIRECTION>
    <LIGHT_POSITION>1 2 3</LIGHT_POSITION>
    <SKY_BOX_NAME>sky</SKY_BOX_NAME>
    <ASTEROIDS_LIST />
    <BACKGROUND_OBJECTS_LIST />
    <PLANETS_LIST />
    <AI_SHIP_LIST />
    <STARTING_BLOCK_OBJECTS_LIST>
      <Item>
        <TYPE>PILES</TYPE>
        <ENTITY_ID>NONE</ENTITY_ID>
        <WORLD_MATRIX>1 0 0 0 0 1 0 0 0 0 1 0 4 5 6 1</WORLD_MATRIX>
        <HIDDEN>false</HIDDEN>
      </Item>
    </STARTING_BLOCK_OBJECTS_LIST>
    <LOCATOR_LIST>
      <Item>
        <YAW>0.5</YAW>
        <PITCH>0</PITCH>
        <ROLL>0</ROLL>
        <POSITION>7.5 0 -3</POSITION>
      </Item>
    </LOCATOR_LIST>
  </Asset>
</XnaContent>";

        /// <summary>
        /// {0} is filled by string.Format with the field elements. The template holds no other
        /// braces.
        /// </summary>
        const string ENGINE = @"<?xml version='1.0' encoding='utf-8'?>
<XnaContent xmlns:Ev='EvSharedStruct'>
  <Asset Type='Ev:EvEngineSettings'>
    {0}
  </Asset>
</XnaContent>";

        [Fact]
        public void WorldSettingsBuiltByMgcbLoadWithTheSameValues()
        {
            ContentManager content = Build("world", WORLD);
            EvGraphicWorldSettings world = content.Load<EvGraphicWorldSettings>("world");

            Assert.Equal(new Vector3(0.5f, 0.25f, 1f), world.DIRECTIONAL_COLOR);
            Assert.Equal(new Vector4(0.1f, 0.2f, 0.3f, 0.4f), world.SKY_COLOR);
            Assert.Equal("sky", world.SKY_BOX_NAME);
            Assert.Empty(world.ASTEROIDS_LIST);
            EvStartingBlockSettings block = Assert.Single(world.STARTING_BLOCK_OBJECTS_LIST);
            Assert.Equal(EvStartingBlockSettings.EvStartingBlockType.STARTING_BLOCK_PIN_POSITION, block.TYPE);
            Assert.Equal(EvStartingBlockSettings.EvStartingEntityBlockID.NONE, block.ENTITY_ID);
            Assert.Equal(new Vector3(4, 5, 6), block.WORLD_MATRIX.Translation);
            Assert.False(block.HIDDEN);
            EvLocatorSettings locator = Assert.Single(world.LOCATOR_LIST);
            Assert.Equal(0.5f, locator.YAW);
            Assert.Equal(new Vector3(7.5f, 0, -3), locator.POSITION);
        }

        [Fact]
        public void EngineSettingsKeepTheirFontSpacing()
        {
            // Every field of EvEngineSettings is required in XML, in declaration order.
            System.Text.StringBuilder fields = new System.Text.StringBuilder();
            foreach (System.Reflection.FieldInfo field in typeof(EvEngineSettings).GetFields())
            {
                // "2" parses as either an int or a float field, so one value serves every non-bool
                // field. FONT_1_SPACING therefore reads back as 2.
                string value = field.FieldType == typeof(bool) ? "false" : "2";
                if (field.Name == "FONT_0_SPACING") value = "1.5";
                fields.AppendFormat("<{0}>{1}</{0}>", field.Name, value);
            }
            ContentManager content = Build("Calvovio", string.Format(ENGINE, fields));
            EvEngineSettings settings = content.Load<EvEngineSettings>("Calvovio");

            Assert.Equal(1.5f, settings.FONT_0_SPACING);
            Assert.Equal(2f, settings.FONT_1_SPACING);
        }

        /// <summary>
        /// Builds one XML asset with mgcb and the EvPipeline beside this test, and returns a
        /// content manager rooted at the output.
        /// </summary>
        static ContentManager Build(string a_name, string a_xml)
        {
            // Each build gets its own fresh directory, so builds and their outputs never share
            // files.
            string dir = Path.Combine(Path.GetTempPath(), "evpipeline-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, a_name + ".xml"), a_xml);
            string pipeline = Path.Combine(AppContext.BaseDirectory, "EvPipeline.dll");
            ProcessStartInfo start = new ProcessStartInfo("dotnet",
                "mgcb /quiet /platform:DesktopGL /reference:\"" + pipeline + "\" /importer:XmlImporter /processor:PassThroughProcessor" +
                " /workingDir:\"" + dir + "\" /outputDir:\"" + Path.Combine(dir, "bin") + "\" /intermediateDir:\"" + Path.Combine(dir, "obj") +
                "\" /build:" + a_name + ".xml");
            // "dotnet mgcb" finds the tool from the working directory, so it runs from the
            // repository root, not the test folder.
            start.WorkingDirectory = RepositoryRoot();
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process mgcb = Process.Start(start))
            {
                // Both streams are read to their end before WaitForExit. Their text becomes the
                // failure message when mgcb exits non-zero.
                string output = mgcb.StandardOutput.ReadToEnd() + mgcb.StandardError.ReadToEnd();
                mgcb.WaitForExit();
                Assert.True(mgcb.ExitCode == 0, output);
            }
            GameServiceContainer services = new GameServiceContainer();
            // The ContentManager asks for this service, even though loading settings never draws.
            services.AddService(typeof(IGraphicsDeviceService), new NoGraphicsDevice());
            return new ContentManager(services, Path.Combine(dir, "bin"));
        }

        static string RepositoryRoot()
        {
            string dir = AppContext.BaseDirectory;
            // This walks up from the test binaries to the first directory holding AvatarGames.sln.
            while (!File.Exists(Path.Combine(dir, "AvatarGames.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }

        /// <summary>
        /// Settings need no graphics device, only the service that the content manager asks for.
        /// </summary>
        class NoGraphicsDevice : IGraphicsDeviceService
        {
            /// <summary>
            /// There is no device, and the events have empty accessors because nothing is ever
            /// raised.
            /// </summary>
            public GraphicsDevice GraphicsDevice { get { return null; } }
            public event EventHandler<EventArgs> DeviceCreated { add { } remove { } }
            public event EventHandler<EventArgs> DeviceDisposing { add { } remove { } }
            public event EventHandler<EventArgs> DeviceReset { add { } remove { } }
            public event EventHandler<EventArgs> DeviceResetting { add { } remove { } }
        }
    }
}
