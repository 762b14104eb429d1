using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Calvovio.EvGraphics
{
   public class EvSkybox : EvGraphics.EvModel
   {
      /// <summary>
      /// Linear filtering with mirrored addressing.
      /// </summary>
      private static readonly SamplerState s_sky_sampler_state = new SamplerState
      {
         Filter = TextureFilter.Linear,
         AddressU = TextureAddressMode.Mirror,
         AddressV = TextureAddressMode.Mirror,
      };

      public EvSkybox(string a_model_name, ContentManager a_content, EvEngine an_engine)
            : base(a_model_name, an_engine.Game, a_content, an_engine)
      {
      }

      protected override void LoadContent()
      {
         base.LoadContent();
         // Black light colour leaves the backdrop's look to its own texture.
         this.SetLightColor(Color.Black);
      }

      public override void Initialize()
      {
         base.Initialize();
      }

      public override void Draw( GameTime gameTime,int a_split_screen_index )
      {
         // Depth testing and writing are off so the backdrop never hides scene geometry and the
         // scene is never clipped against the sky.
         GraphicsDevice.DepthStencilState = DepthStencilState.None;
         // Linear filtering; mirror addressing keeps texture seams at the model's edges from
         // showing; both modes are put back to Wrap after rendering.
         GraphicsDevice.SamplerStates[0] = s_sky_sampler_state;

         this.Render( this.ScaleFactor ,a_split_screen_index, false);

         GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
         // Depth and culling are restored afterwards so the models drawn later are not drawn with
         // the sky's settings.
         GraphicsDevice.DepthStencilState = DepthStencilState.Default;
         GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
      }
   }
}
