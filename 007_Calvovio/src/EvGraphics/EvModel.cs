/*
 * Wraps an XNA Model as a drawable component that loads it through a ContentManager, keeps its
 * world matrix and scale, and draws it with the engine's camera and lighting for a given
 * split-screen view. LoadContent loads the model, builds a merged bounding sphere and writes the
 * engine's light values into the effects. SetLightColor, ResetLightColor and CacheEffectParameters
 * read the model without checking it, so they must not run before that. Draw culls the whole model
 * against the view's frustum, optionally draws a flattened planar shadow, then calls Render, which
 * culls each mesh and sets effect parameters through SetupEffect.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Diagnostics;
using EvSharedStruct;

namespace Calvovio.EvGraphics
{
	/// <summary>
	/// Wrapper around the XNA model class to hold other meta data related to rendering.
	/// </summary>
	public class EvModel : DrawableGameComponent, IEvEditable, IEvDrawableComponent
	{
		#region Variables
		private Model m_model;
		/// <summary>
		/// Stays a default sphere until LoadContent; it is in model space, with neither World nor
		/// ScaleFactor applied.
		/// </summary>
		private BoundingSphere m_bounding_sphere = new BoundingSphere();
		/// <summary>
		/// Position reads and writes the Translation of this field directly.
		/// </summary>
		private Matrix m_world;
		private EvEngine m_engine;
		/// <summary>
		/// Selects the editor search path in LoadContent instead of the content model directory.
		/// </summary>
		private bool m_loaded_from_editor;

		/// <summary>
		/// Planar shadows: counter-clockwise culling and a small depth bias.
		/// </summary>
		private static readonly RasterizerState s_shadow_rasterizer_state = new RasterizerState
		{
			CullMode = CullMode.CullCounterClockwiseFace,
			DepthBias = -0.0001f,
		};
        
        /// <summary>
        /// Render adds one to MeshesCount for each mesh it examines and one to DrawnMeshesCount for
        /// each mesh that passes culling; both are static, so they sum over every EvModel.
        /// </summary>
        public static int DrawnMeshesCount {get;set;}
        public static int MeshesCount { get; set; }

		#region Information about shaders

		/// <summary>
		/// maintains teh bound for testing against the view frustrum
		/// </summary>
		public float Radius
		{
			// Radius of the model-space sphere; it does not include ScaleFactor or any scale in
			// World.
			get
			{
				return m_bounding_sphere.Radius;
			}
		}

		/// <summary>
		/// Filled by CacheEffectParameters, where each effect overwrites the previous one's values.
		/// </summary>
		private EffectParameter m_world_matrix_effect;
		private EffectParameter m_view_matrix_effect;
		private EffectParameter m_projection_matrix_effect;

		// Lighting

		private EffectParameter m_eye_position_effect;
		private EffectParameter m_dir_light_direction_effect;
		private EffectParameter m_dir_light_diffuse_effect;
		private EffectParameter m_hemi_direction_effect;
		private EffectParameter m_sky_color_effect;
		private EffectParameter m_ground_color_effect;
		#endregion

		#region Content
		private string m_model_name = "";
		ContentManager m_content;
		#endregion
		#endregion

		#region Get,Set

		/// <summary>
		/// Applied as a scale before World by Draw, DrawPlanarShadows and the full Render;
		/// Render(int) ignores it and draws at scale 1.
		/// </summary>
		private float m_scale_factor = 1f; 
		public float ScaleFactor
		{
			get { return m_scale_factor; }
			set { m_scale_factor = value; }
		}

		public Matrix World { get => m_world; set => m_world = value; }
        public BoundingSphere BoundingSphere { get => m_bounding_sphere; }

        internal bool LoadedFromEditor { set => m_loaded_from_editor = value; }

        /// <summary>
        /// When set, Draw first draws the model's planar shadow on the ground.
        /// </summary>
        public bool DrawShadows { get; set; }
        public Model Model { get => m_model; }
		public string ModelName { get => m_model_name; }

        #endregion

        #region Constructors
        /// <summary>
        /// The world starts as identity, so the model sits at the origin unscaled until World or
        /// Position is set. A null content manager makes LoadContent throw.
        /// </summary>
        internal EvModel(String a_model_name, Game a_game, ContentManager a_content, EvEngine an_engine)
			: base(a_game)
		{
			m_engine = an_engine;
			m_model_name = a_model_name;
			m_content = a_content;
			m_world = Matrix.Identity;
		}
		#endregion

		#region Loading
		/// <summary>
		/// Automatically called by the game scrren manager and game.components to allocate resources.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
		}
		/// <summary>
		/// For this to work, the model must conatin only Effect files named "standard"
		/// Go in model.cs to see more.
		/// </summary>
		public void CacheEffectParameters()
		{
			// Needs a loaded model. Because every effect overwrites the cached fields, after the
			// loop they refer to the last effect of the last mesh, while the light values set
			// along the way reach every effect that has those parameters.
			foreach (ModelMesh mesh in m_model.Meshes)
			{
				foreach (Effect effect in mesh.Effects)
				{
					m_world_matrix_effect = effect.Parameters["World"];
					m_view_matrix_effect = effect.Parameters["View"];
					m_projection_matrix_effect = effect.Parameters["Projection"];
					if (effect.Parameters["EyePosition"] != null)
						m_eye_position_effect = effect.Parameters["EyePosition"];
					
					// An effect that has DirLight0Direction must also have DirLight0DiffuseColor,
					// because that parameter is used without a check. Likewise, HemiDirection
					// requires SkyColor and GroundColor.
					if (effect.Parameters["DirLight0Direction"] != null)
					{
						m_dir_light_direction_effect = effect.Parameters["DirLight0Direction"];
						m_dir_light_direction_effect.SetValue(m_engine.LightDirection);
						m_dir_light_diffuse_effect = effect.Parameters["DirLight0DiffuseColor"];
						m_dir_light_diffuse_effect.SetValue(m_engine.DirectionalColor);
					}

					if (effect.Parameters["HemiDirection"] != null)
					{
						m_hemi_direction_effect = effect.Parameters["HemiDirection"];
						m_hemi_direction_effect.SetValue(m_engine.HemiDirection);
						
						m_sky_color_effect = effect.Parameters["SkyColor"];
						m_sky_color_effect.SetValue(m_engine.SkyColor);
						
						m_ground_color_effect = effect.Parameters["GroundColor"];
						m_ground_color_effect.SetValue(m_engine.GroundColor);
					}
				}
			}
		}

		/// <summary>
		/// Loads a model from content manager boundling spheres, test draw?
		/// </summary>
		protected override void LoadContent()
		{
			if (m_content != null)
			{
				// In the game, model names are relative to ContentModelDirectory.
				if (!m_loaded_from_editor)
				{
					// Names such as "Stadium\\jumpboard" use '\\', which is no separator on Linux.
					String load_path = System.IO.Path.Combine(EvSharedStruct.EvDirectories.ContentModelDirectory, m_model_name.Replace('\\', '/'));
					m_model = m_content.Load<Model>(load_path);
				}
				else
				{
                    //load the contentmodel if it exists otherwise try to load bin files
					String model_name = m_model_name.Substring(m_model_name.LastIndexOf("\\") + 1);
					String essai = System.IO.Path.Combine(EvDirectories.ContentDirectory, model_name);
					
					if (System.IO.File.Exists(essai))
					{
						m_model = m_content.Load<Model>(essai);
					}	
					else if (System.IO.File.Exists(essai + "_0")) 
					{
						m_model = m_content.Load<Model>(essai + "_0");
					}
					else
					{
						essai = System.IO.Path.Combine(EvDirectories.ContentDirectory, m_model_name);
						m_model = m_content.Load<Model>(essai);				
					}
				}
			}
			else
			{
				// Fails before any load is attempted.
				throw new NullReferenceException();
			}
			// Both steps read m_model, so they must follow the load.
			CalculateBoundingSphere();
			CacheEffectParameters();
		}

        #endregion

        #region Update and Draw

        public void Render(int a_split_screen_index)
		{
			// Draws at scale 1 with per-mesh culling, ignoring ScaleFactor.
			Render(1f, a_split_screen_index, true);
		}

		[Conditional("DEBUG")]
		private void DebugDraw()
		{
		}

		/// <summary>
		/// Draws the mesh but preforms a View frustrum test before
		/// </summary>
		/// <param name="gameTime"></param>
		public virtual void Draw(GameTime gameTime, int a_split_screen_index)
		{
			if (Visible)
			{
				BoundingSphere bounding_sphere;
				// Culled with the scale that Render draws with.
				Matrix world = Matrix.CreateScale(m_scale_factor) * World;
				BoundingSphere.Transform(ref world, out bounding_sphere);
                // A model that intersects the frustum counts as visible; only one lying wholly
                // outside it (Disjoint) is skipped. The shadow is drawn first so that the model is
                // drawn over it.
                bool contained = m_engine.GetCameraManager(a_split_screen_index).Frustrum.Contains(bounding_sphere) != ContainmentType.Disjoint;
                if (contained)
				{
					if (DrawShadows)
					{
						DrawPlanarShadows(m_scale_factor, a_split_screen_index);
					}
					Render(m_scale_factor, a_split_screen_index, true);
				}
			}
            
            // Runs even when the model is hidden or culled.
            base.Draw(gameTime);
		}

		/// <summary>
		/// Draws the mesh with a shadow on a horizontal plane
		/// </summary>
		/// <param name="a_scale_factor"></param>
		internal void DrawPlanarShadows(float a_scale_factor, int a_split_screen_index)
		{
			// Nothing to draw without a model, or when its first mesh has no parts.
			if (m_model == null || m_model.Meshes.Count == 0 || m_model.Meshes[0].MeshParts.Count == 0)
			{
				return;
			}

			Matrix local_world;
			// At a factor of exactly 1 the world matrix is used as it is.
			if (a_scale_factor != 1f)
				local_world = Matrix.CreateScale(a_scale_factor) * m_world;
			else
				local_world = m_world;

			if (Visible)
			{
				BoundingSphere bounding_sphere;
				BoundingSphere.Transform(ref local_world, out bounding_sphere);

				// Depth test and depth writes are turned off so the flat shadow draws over the
				// ground without z-fighting; only the rasterizer state (cull mode and bias) is
				// restored afterwards, so the depth flags stay changed for later draws.
				GraphicsDevice.DepthStencilState = DepthStencilState.None;

				// Kept so that it can be put back after the shadow meshes are drawn.
				RasterizerState previous_bias = GraphicsDevice.RasterizerState;
				GraphicsDevice.RasterizerState = s_shadow_rasterizer_state;

				Matrix scaling_matrix = local_world;
				// The ground is the plane y = 0.
				Plane ground_plane = new Plane(Vector3.Up, 0f);

                // CreateShadow flattens geometry onto the plane along the given light direction;
                // the engine's light direction is passed negated and normalized.
                Matrix direction = Matrix.CreateShadow(Vector3.Normalize(-m_engine.LightDirection), ground_plane);
                // Up / 50 lifts the shadow 0.02 units above the plane.
                Matrix shadow_position = Matrix.CreateTranslation(ground_plane.Normal / 50);

                Matrix view_matrix = EvEngine.GetViewMatrix(a_split_screen_index);
                Matrix projection_matrix = EvEngine.ProjectionMatrix;
                // XNA matrices apply left to right, so scale and world come first, then
                // flattening, then the lift.
                local_world = scaling_matrix * (direction * shadow_position);

				foreach (ModelMesh mesh in m_model.Meshes)
				{
					foreach (Effect effect in mesh.Effects)
					{
                        effect.Parameters[(int)EvEffectParameterIndex.WorldMatrix].SetValue(local_world);
                        effect.Parameters[(int)EvEffectParameterIndex.ViewMatrix].SetValue(view_matrix);
                        effect.Parameters[(int)EvEffectParameterIndex.ProjectionMatrix].SetValue(projection_matrix);

                        if (effect.Parameters["EyePosition"] != null)
							effect.Parameters["EyePosition"].SetValue(m_engine.CameraPosition);
						
						if (effect.Parameters[(int)EvEffectParameterIndex.DirLight0Direction] != null)
						{
							//thisshould be black
                            effect.Parameters[(int)EvEffectParameterIndex.DirLight0Direction].SetValue(Color.Black.ToVector3());
                            effect.Parameters[(int)EvEffectParameterIndex.DirLight0DiffuseColor].SetValue(Color.Black.ToVector3());
						}

						if (effect.Parameters[(int)EvEffectParameterIndex.HemiDirection] != null)
						{
							effect.Parameters[(int)EvEffectParameterIndex.HemiDirection].SetValue(Color.Black.ToVector3());
                            effect.Parameters[(int)EvEffectParameterIndex.SkyColor].SetValue(Color.Black.ToVector4());

							effect.Parameters[(int)EvEffectParameterIndex.GroundColor].SetValue(Color.Black.ToVector4());
						}
					}
					mesh.Draw();
				}
				GraphicsDevice.RasterizerState = previous_bias;
			}
		}

		/// <summary>
		/// Renders the model one mesh at a time,
		/// A queuing strategy is maybe best for each mesh
		/// Therefore sorting could happen
		/// 
		/// uses a world frustrum test
		/// </summary>
		/// <param name="a_scale_factor">The scale factor for the mesh</param>
		/// <param name="a_split_screen_index"></param>
		/// <param name="a_frustrum_test">Should a world frustrum test be achieved?</param>
		public void Render(float a_scale_factor, int a_split_screen_index, bool a_frustrum_test)
		{
			// Same guard as DrawPlanarShadows.
			if (m_model == null || m_model.Meshes.Count == 0 || m_model.Meshes[0].MeshParts.Count == 0)
			{
				return;
			}

			Matrix local_world;
			if (a_scale_factor != 1f)
				local_world = Matrix.CreateScale(a_scale_factor) * m_world;
			else
				local_world = m_world;

            BoundingSphere frustrum_test_bounding_sphere;

			foreach (ModelMesh mesh in m_model.Meshes)
			{
                MeshesCount++;
                // Each mesh is tested with its own sphere moved into world space, which is finer
                // than the whole-model test in Draw.
                mesh.BoundingSphere.Transform(ref local_world, out frustrum_test_bounding_sphere);
				// With a_frustrum_test false, every mesh is drawn.
				if (!a_frustrum_test || m_engine.GetCameraManager(a_split_screen_index).Frustrum.Contains(frustrum_test_bounding_sphere) != ContainmentType.Disjoint)
				{
					foreach (Effect effect in mesh.Effects)
					{
                        SetupEffect(effect, ref local_world, a_split_screen_index);
                    }
					mesh.Draw();
                    DrawnMeshesCount++;
                }
			}
		}

        /// <summary>
        /// Sets parameters by the fixed indices in EvEffectParameterIndex, so each effect's
        /// parameter order must match that enum; only EyePosition is looked up by name. It is
        /// virtual, so subclasses can change how each effect is set up.
        /// </summary>
        public virtual void SetupEffect(Effect effect, ref Matrix world, int a_split_screen_index)
        {
            Matrix view_matrix = EvEngine.GetViewMatrix(a_split_screen_index);
            Matrix projection_matrix = EvEngine.ProjectionMatrix;

            effect.Parameters[(int)EvEffectParameterIndex.WorldMatrix].SetValue(world); 
            effect.Parameters[(int)EvEffectParameterIndex.ViewMatrix].SetValue(view_matrix);
            effect.Parameters[(int)EvEffectParameterIndex.ProjectionMatrix].SetValue(projection_matrix);

            if (effect.Parameters["EyePosition"] != null)
                effect.Parameters["EyePosition"].SetValue(m_engine.CameraPosition);

            if (effect.Parameters[(int)EvEffectParameterIndex.DirLight0Direction] != null)
            {
                effect.Parameters[(int)EvEffectParameterIndex.DirLight0Direction].SetValue(m_engine.LightDirection);
                effect.Parameters[(int)EvEffectParameterIndex.DirLight0DiffuseColor].SetValue(m_engine.DirectionalColor);
            }

            if (effect.Parameters[(int)EvEffectParameterIndex.HemiDirection] != null)
            {
                effect.Parameters[(int)EvEffectParameterIndex.HemiDirection].SetValue(m_engine.HemiDirection);
                effect.Parameters[(int)EvEffectParameterIndex.SkyColor].SetValue(m_engine.SkyColor);
                effect.Parameters[(int)EvEffectParameterIndex.GroundColor].SetValue(m_engine.GroundColor);
            }
        }

        #endregion

        #region Helpers
        /// <summary>
        /// Sets the diffuse colour and, for hemispheric effects, both sky and ground to the same
        /// colour. The base SetupEffect writes the engine's values again on each Render for effects
        /// that have DirLight0Direction or HemiDirection.
        /// </summary>
        public void SetLightColor(Color a_color)
		{
			foreach (ModelMesh mesh in m_model.Meshes)
			{
				Vector3 vector = a_color.ToVector3();

				foreach (Effect effect in mesh.Effects)
				{
					EffectParameter color = effect.Parameters["DirLight0DiffuseColor"];
					if (color != null)
						color.SetValue(vector);

					if (effect.Parameters["HemiDirection"] != null)
					{
						effect.Parameters["SkyColor"].SetValue(a_color.ToVector4());
						effect.Parameters["GroundColor"].SetValue(a_color.ToVector4());
					}
				}
			}
		}

		/// <summary>
		/// Puts back the engine's diffuse, sky and ground colours that SetLightColor replaced.
		/// </summary>
		public void ResetLightColor()
		{
			foreach (ModelMesh mesh in m_model.Meshes)
			{
				foreach (Effect effect in mesh.Effects)
				{
					EffectParameter color = effect.Parameters["DirLight0DiffuseColor"];
					if (color != null)
						color.SetValue(m_engine.DirectionalColor);

					if (effect.Parameters["HemiDirection"] != null)
					{
						effect.Parameters["SkyColor"].SetValue(m_engine.SkyColor);
						effect.Parameters["GroundColor"].SetValue(m_engine.GroundColor);
					}
				}
			}
		}
		#endregion

		#region IEvEditable
		
		/// <summary>
		/// Calculates the bounding sphere of all the meshes of the model
		/// </summary>
		void CalculateBoundingSphere()
		{
			// Starts from a default sphere (centre at the origin, radius 0) and merges each mesh's
			// sphere into it, so the result always contains the origin.
			m_bounding_sphere = new BoundingSphere();
			foreach (ModelMesh mesh in m_model.Meshes)
			{
				m_bounding_sphere = BoundingSphere.CreateMerged(m_bounding_sphere, mesh.BoundingSphere);
			}
		}

        public string Name { get => ModelName; }
        /// <summary>
        /// Because m_world is a struct field, setting Translation changes it in place and keeps its
        /// rotation and scale.
        /// </summary>
        public Vector3 Position 
        { 
            get 
            { 
                return m_world.Translation; 
            } 
            set 
            { 
                m_world.Translation = value; 
            } 
        }

        public void ResetCounters()
        {
        }
        #endregion
    }
}
