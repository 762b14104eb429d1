/*
 * Defines a boss-style knife-thrower enemy that carries a paddle and launches paper planes as
 * projectiles. InitModels builds a fixed pool of plane models. Each attack then hands those models
 * one by one to the game's projectile spawner on a timer. When the life of the NPC drops past
 * successive thresholds during an attack, the hero is teleported away, all projectiles are cleared
 * and the NPC returns to standing. StateDeadEnd restores life and the threshold counter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Calvovio;
using Calvovio.EvFiniteStateMachine;
using Calvovio.EvGraphics;
using Calvovio.EvHelpers;
using Calvovio.EvSound;
using EvSharedStruct;

namespace AvatarKungFu.Games.GameObjects
{
	internal class NPCGeek : NPCKnifeThrower
	{
		// models file names
		private static readonly string PADDLE_DESC_FILE_NAME = "mannette";
		private static readonly string GEEK_DESC_FILE_NAME = "NirdGuy";
		private static readonly string PLANE_FILE_NAME = "plane";

		public static readonly int[] NPC_GEEK_ANIMATION_ARRAY = new int[]{ 0, 4, 9, 17, 18, 28, 29, 34 };

		/// <summary>
		/// Heights above the NPC for placing a plane. One is picked at random by
		/// EvRandom.GetRandomInt(0, 3) each attack frame.
		/// </summary>
		private static readonly float[] SPAWN_ALTITUDE = new float[]{ 0.5f,1.25f,1.75f};

		/// <summary>
		/// Seats the paddle model on the right middle-finger bone. StateAttackUpdate reapplies it
		/// through SetCarriedObject every frame.
		/// </summary>
		private static readonly Matrix HANDLING_PADDLE_BONE_OFFSET = Matrix.CreateRotationX(MathHelper.ToRadians(144.183f)) * Matrix.CreateRotationY(MathHelper.ToRadians(-5.994f)) * Matrix.CreateRotationZ(MathHelper.ToRadians(99.03f)) * Matrix.CreateTranslation(0.01867f, -0.021470001f, 0.02427f);

		private const float PLANE_LIFE_DURATION = 7f;

		/// <summary>
		/// Seconds between launches. It is also the delay before the first plane of an attack.
		/// </summary>
		private const float DEFAULT_TIME_BETWEEN_SPAWN = 1f;

		/// <summary>
		/// Size of the plane pool. An attack ends after this many successful launches.
		/// </summary>
		public const int MAX_PLANES = 7;

		private float m_time_to_wait_since_last_spawn;

		private const float GEEK_MIN_ATTACK_RADIUS = 2f;

		private const float GEEK_MAX_ATTACK_RADIUS = 10f;

		private int m_plane_index;

		private const float PLANE_SPEED = 3.825f;

		private EvModel[] m_planes_array = new EvModel[MAX_PLANES];
		private const AvatarBone BONE_HANDLING_PADDLE = AvatarBone.FingerMiddle3Right;

		/// <summary>
		/// Counts the teleports done since the last death. It selects which life threshold
		/// StateAttackUpdate checks.
		/// </summary>
		private int m_life_slice;
		public NPCGeek( Calvovio.EvEngine a_engine, SpawnManager a_manager ) : base( a_engine, a_manager )
		{
			// initialize NPC avatar type
			m_npc_type = SpwanConfigSettings.NPCType.GEEK;

            m_avatar_desc_file_name = GEEK_DESC_FILE_NAME;
            m_weapon_name = PADDLE_DESC_FILE_NAME;
			m_weapon_offset = HANDLING_PADDLE_BONE_OFFSET;
			m_weapon_bone = AvatarBone.FingerMiddle3Right;

			m_min_attack_range = GEEK_MIN_ATTACK_RADIUS;
			m_max_attack_range = GEEK_MAX_ATTACK_RADIUS;


			m_on_hit_enable = false;
			// Base for the life thresholds: 700 * 0.7 = 490 for the first teleport and 700 * 0.27
			// = 189 for the second.
			StartLife = 700f;
			m_animation_array = NPC_GEEK_ANIMATION_ARRAY;

		}

		public override void InitModels()
		{
			base.InitModels();
			for( int i = 0; i < m_planes_array.Length; i++ )
			{
				m_planes_array[i] = m_engine.CreateModel( PLANE_FILE_NAME, m_manager.Game.ContentManager, false );
				((Microsoft.Xna.Framework.DrawableGameComponent)m_planes_array[i]).Visible = false;
				// Parks each plane hidden far below the level until it is launched.
				m_planes_array[i].Position = new Vector3( 0f, -1000f, 0f );
			}

			m_life_slice = 0;
		}
		


		protected override void StateStandBegin( )
		{
			m_avatar.PlayAnimation( 34, true, 0.08f );
			m_avatar.RemoveCurrentAnimationCallback( EvAnimationEventName.NONE );
			m_avatar.CurrentAnimationSpeedFactor = 1f;
			((Microsoft.Xna.Framework.DrawableGameComponent)m_weapon_model).Visible = true;
		}

		protected override void StateStandUpdate( GameTime a_game_time )
		{
			GetCloseAndAttack();
		}

		protected override void StateAttackBegin( )
		{
			m_avatar.PlayAnimation( 34, true, 0.08f );
			m_avatar.RemoveCurrentAnimationCallback( EvAnimationEventName.NONE );
			m_avatar.CurrentAnimationSpeedFactor = 1f;
			((Microsoft.Xna.Framework.DrawableGameComponent)m_weapon_model).Visible = true;


			m_time_to_wait_since_last_spawn = DEFAULT_TIME_BETWEEN_SPAWN;
			// Restarting at zero lets every attack reuse the same pool of planes.
			m_plane_index = 0;
		}

		protected override void StateAttackUpdate( GameTime a_game_time )
		{
			m_avatar.SetCarriedObject( m_weapon_model, m_weapon_offset, m_weapon_bone );
			((Microsoft.Xna.Framework.DrawableGameComponent)m_weapon_model).Visible = true;

			base.StateAttackUpdate( a_game_time );

			m_time_to_wait_since_last_spawn -= (float)a_game_time.ElapsedGameTime.TotalSeconds;

			// The current plane is repositioned every frame. Its height is rerolled until the
			// frame the timer expires, so that frame fixes its launch height.
			m_planes_array[m_plane_index].Position = Position + (m_manager.Game.LevelDirection * 4f) + SPAWN_ALTITUDE[EvRandom.GetRandomInt( 0, 3 )] * Vector3.UnitY;

			if( m_time_to_wait_since_last_spawn < 0f )
			{
				// The velocity runs along Z only, and its sign and scale come from Direction.
				Projectile Knife = m_manager.Game.SpawnProjectile( PLANE_SPEED * Direction * Vector3.UnitZ, m_planes_array[m_plane_index], m_planes_array[m_plane_index].Position, 5f, 
                    ( Direction < 0f ) ? KNIFE_ORIENTATION_TURNED_AROUND : KNIFE_ORIENTATION, // set knife orientattion
					KNIFE_RADIUS, false, 150f, Quaternion.CreateFromYawPitchRoll(0f,0f,MathHelper.ToRadians(7f)));
				
				// On a null result the timer stays negative, so the next frame retries with the
				// same plane.
				if( Knife != null )
				{
					m_time_to_wait_since_last_spawn = DEFAULT_TIME_BETWEEN_SPAWN;
					m_plane_index++;

					if( m_plane_index >= MAX_PLANES )
					{
						m_FSM.GoToState( m_state_stand );
					}
				}
			}
			else
			{
				float life_percent = 0f;
				switch( m_life_slice )
				{
				case 0: life_percent = 0.7f; break;
				case 1: life_percent = 0.27f; break;
				// Slice 2 needs life below -700 to pass. Any slice past 2 falls through with 0, so
				// life must drop below zero.
				case 2: life_percent = -1f; break;
				}
				
				if( m_total_life < StartLife * life_percent )
				{
					// Moves the hero 17 units (10 * 1.7) behind the NPC along the level direction.
					m_manager.TeleportHero( Position- m_manager.Game.LevelDirection*GEEK_MAX_ATTACK_RADIUS*1.7f );
					m_engine.SoundManager.Play3DCue( "teleportation" , this );

					m_life_slice++;

					m_manager.Game.KillAllProjectiles();
					m_FSM.GoToState( m_state_stand );
				}


			}
		}
		
		protected override void StateDeadEnd( )
		{
			base.StateDeadEnd();
			// Restores full life and the threshold counter, so a respawned NPC repeats every
			// phase. The cue suffix is the level modulo 5; for example, level 7 plays "Boss2".
			m_total_life = StartLife;
			m_engine.SoundManager.Play3DCue( "Boss" + m_manager.Game.CurrentLevel%5 , this );
			m_life_slice = 0;
		}
		
	}
}
