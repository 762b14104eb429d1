/*
 * Builds the folder paths the game and editor use to find content. Each Content* path starts from
 * the title location, read once from StorageContainer.TitleLocation when the type is first used.
 * Each property then nests one more folder with Path.Combine, so the string is rebuilt on every
 * call. The Exe* paths are relative instead: they climb three levels from the process's current
 * directory, so their result depends on where the program is started.
 */
using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace EvSharedStruct
{
    public class EvDirectories
    {
        /*  
         *  Conteudo do jogo e do editor.
         */
        #region GAME_DIRECTORIES
        /*  Diretorio de Execucao do jogo
         *  C:\\Usuario\\Documentos\\Pasta do Projeto ou Instalacao\\
         * */
        public static readonly string s_game_directory = 
            StorageContainer.TitleLocation;

        /* Diretorio de conteudo dentro do diretorio do jogo
         * */
        public static string ContentDirectory
        {
            // Every other Content* path derives from this one, so changing it moves all of them.
            get { return Path.Combine(s_game_directory, "Content"); }
        }

        /* Diretorio das fontes utilizadas nos textos do jogo
         * */
        public static string ContentFontDirectory
        {
            get { return Path.Combine(ContentDirectory, "Fonts"); }
        }

        /* Diretorio com as texturas
         * */
        public static string ContentTextureDirectory
        {
            get
            {
                return Path.Combine(ContentDirectory, "Textures");
            }
        }

        /* Diretorio das curvas usadas no mapeamento de noise
         * */
        public static string ContentCurveDirectory
        {
            get
            {
                return Path.Combine(ContentDirectory, "Curves"); 
            }
        }

        /* Diretorio 2D
         * */
        public static string ContentTexture2DDirectory
        {
            // Two levels down: Content\Textures\2D.
            get { return Path.Combine(ContentTextureDirectory, "2D"); }
        }
            
        /* Diretorio com as texturas dos botoes
         * */
        public static string ContentTextureButtonsDirectory
        {
            get
            {
                // Three levels under Content: Content\Textures\2D\Buttons.
                return Path.Combine(ContentTexture2DDirectory,"Buttons");
            }
        }

        /* Diretorio com as texturas de flare
         * */
        public static string ContentTextureFlareDirectory
        {
            get
            {
                // Sits directly under Textures, not under 2D: Content\Textures\flare.
                return Path.Combine(ContentTextureDirectory, "flare");
            }
        }
        
        /* Diretorio com os arquivos dos tracados
         * */
        public static string ContentTrackDirectory
        {
            get
            {
             return Path.Combine(ContentDirectory , "Tracks"); 
            }
        }

        /* Diretorio com os shaders (arquivos .fx)
         * */
        public static string ContentShaderDirectory
        {
            get { return Path.Combine(ContentDirectory, "Shaders"); }
        }

        /* Diretorio com os arquivos de audio
         * */
        public static string ContentSoundDirectory
        {
            get { return Path.Combine(ContentDirectory, "Sound"); }
        }

        public static string ContentModelDirectory
        {
            get { return Path.Combine(ContentDirectory, "Models"); }
        }

        public static string ContentParticlesDirectory
        {
            // The folder is spelled "particles" here but "Particles" in
            // ExeContentParticlesDirectory. The two match only where paths ignore case.
            get { return Path.Combine(ContentDirectory, "particles"); }
        }
        
        public static string ContentAnimationDirectory
        {
            get { return Path.Combine(ContentDirectory, "Animations"); }
        }
        
        public static string ContentAnimationEventsDirectory
        {
            // Nested under animations: Content\Animations\Events.
            get { return Path.Combine(ContentAnimationDirectory, "Events"); }
        }

        public static string ExeContentDirectory
        {
            // Relative to the working directory, not the title location, and it already ends in a
            // separator. Path.Combine therefore adds no extra one: ExeContentModelDirectory gives
            // .\..\..\..\Content\Models.
            get { return ".\\..\\..\\..\\Content\\"; }
        }

        public static string ExeContentModelDirectory
        {
            get
            {
                return Path.Combine(ExeContentDirectory, "Models");
            }
        }

        public static string ExeContentParticlesDirectory
        {
            get
            {
                return Path.Combine(ExeContentDirectory, "Particles");
            }
        }

        public static string ExeContentTrackDirectory
        {
            get
            {
                return Path.Combine(ExeContentDirectory, "Tracks");
            }
        }

        public static string ContentSettingsDirectory
        {
            get
            {
                // Content\Settings, next to the other top-level content folders.
                return Path.Combine(ContentDirectory ,"Settings");
            }
        }

        public static string ContentTextureHUDDirectory
        {
            get
            {
                // The HUD textures sit under the 2D folder: Content\Textures\2D\HUD.
                return Path.Combine(ContentTexture2DDirectory, "HUD");
            }
        }

        public static string ContentAvatarDirectory
        {
            get
            {
                // Content\Avatars, a sibling of Models and Animations.
                return Path.Combine(ContentDirectory, "Avatars");
            }
        }

        #endregion
    }
}
