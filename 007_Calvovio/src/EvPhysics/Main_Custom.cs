using System;
using Microsoft.Xna.Framework;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace Calvovio.EvPhysics
{
	public class EvContacts
	{
		private EvRigidBody[] m_bodies = new EvRigidBody[2] { null, null };

		public Matrix m_contact_to_world = new Matrix();
		public Vector3[] m_relative_contact_position = new Vector3[2] { Vector3.Zero, Vector3.Zero };

		private const float ANGULAR_LIMIT = 0.2f;

		private float m_friction = 0.0f;
		private float m_restitution = 0.0f;

		public Vector3 m_contact_point = Vector3.Zero;
		public Vector3 m_contact_normal = Vector3.Zero;
		public float m_penetration = 0.0f;

		public Vector3 m_contact_velocity = Vector3.Zero;
		public float m_desired_delta_velocity = 0.0f;

		public void ApplyPositionChange( Vector3[] a_linear_change, Vector3[] an_angular_change, float a_penetration /* simpler to pass */ )
		{
			float[] angular_move = new float[2] { 0.0f, 0.0f };
			float[] linear_move = new float[2] { 0.0f, 0.0f };

			float total_inertia = 0.0f;
			float[] linear_inertia = new float[2];
			float[] angular_inertia = new float[2];

			//Calculte intertias
			for ( int i = 0; i < 2; ++i )
			{
				if ( m_bodies[i] != null )
				{
					Matrix inverse_inertia_tensor = m_bodies[i].InverseInertiaTensorWorld;
					Vector3 angular_inertia_world;
					Vector3.Cross( ref m_relative_contact_position[i], ref m_contact_normal, out angular_inertia_world );
					Vector3.Transform( ref angular_inertia_world, ref inverse_inertia_tensor, out angular_inertia_world );
					Vector3.Cross( ref angular_inertia_world, ref m_relative_contact_position[i], out angular_inertia_world );
					Vector3.Dot( ref angular_inertia_world, ref m_contact_normal, out angular_inertia[i] );

					linear_inertia[i] = m_bodies[i].InverseMass;

					total_inertia += linear_inertia[i] + angular_inertia[i];
				}
			}

			//apply movement
			for ( int i = 0; i < 2; ++i )
			{
				if ( m_bodies[i] != null )
				{
					float sign = ( i == 0 ) ? 1 : -1;
					// Share of the penetration taken by rotation is this body's angular inertia
					// over the total, so a heavier or stiffer body moves less; body 0 moves along
					// the normal and body 1 against it.
					angular_move[i] = sign * a_penetration * ( angular_inertia[i] / total_inertia );
					linear_move[i] = sign * a_penetration * ( linear_inertia[i] / total_inertia );

					// To avoid excesive angular movement
					Vector3 projection = new Vector3( m_relative_contact_position[i].X, m_relative_contact_position[i].Y, m_relative_contact_position[i].Z );

					float val;
					Vector3.Dot( ref m_relative_contact_position[i], ref m_contact_normal, out val );
					Calvovio.EvHelpers.EvMathHelper.AddScaledVector( ref m_contact_normal, -val, ref projection );

					// Caps how far rotation may carry the contact point at 0.2 times the distance
					// from the centre perpendicular to the normal; without it a contact far from
					// the centre would spin the body wildly.
					float max_magnitude = ANGULAR_LIMIT * projection.Length();

					if ( angular_move[i] < -max_magnitude )
					{

						// Any angular movement cut off by the limit is moved into the linear part,
						// so angular plus linear still equals this body's share of the
						// penetration.
						float total_move = angular_move[i] + linear_move[i];

						angular_move[i] = -max_magnitude;
						linear_move[i] = total_move - angular_move[i];
					}
					else if ( angular_move[i] > max_magnitude )
					{
						float total_move = angular_move[i] + linear_move[i];
						angular_move[i] = max_magnitude;
						linear_move[i] = total_move - angular_move[i];
					}

					if ( angular_move[i] == 0.0f )
					{
						an_angular_change[i] = Vector3.Zero;
					}
					else
					{
						//rotate because of inertia tensor
						Vector3 target_angular_dir;
						Vector3.Cross( ref m_relative_contact_position[i], ref m_contact_normal, out target_angular_dir );

						Matrix inverse_inertia_tensor_world = m_bodies[i].InverseInertiaTensorWorld;
						Vector3.Transform( ref target_angular_dir, ref inverse_inertia_tensor_world, out an_angular_change[i] );

						// Scales the unit-impulse rotation so that it moves the contact point by
						// exactly angular_move along the normal. angular_inertia[i] is nonzero
						// here, because a zero value gives a zero angular_move.
						an_angular_change[i] *= ( angular_move[i] / angular_inertia[i] );
					}

					//Move in in the direction of the contact's normal
					a_linear_change[i] = m_contact_normal * (float)linear_move[i];
					// The change is written into the caller's arrays before the body moves,
					// because the resolver reads them afterwards to update the penetration of
					// every other contact that shares this body.
					m_bodies[i].Position += m_contact_normal * linear_move[i];

					Quaternion orientation = m_bodies[i].Orientation;
					Calvovio.EvHelpers.EvMathHelper.AddScaledVector( ref orientation, ref an_angular_change[i], 1.0f, out orientation );
					m_bodies[i].Orientation = orientation;
				}

                // A sleeping body does not refresh its derived data in the normal update, so it is
                // recomputed here to keep the world transform in line with the new position and
                // orientation.
                if ( ( m_bodies[i] != null ) && ( m_bodies[i].Awake == false ) )
				{
					m_bodies[i].CalculateDerivedData();
				}
			}
		}

		public void ApplyVelocityChange(Vector3[] a_velocity_change, Vector3[] a_rotation_change)
		{
			//apply impulses. a velocity change happens these impulses are applied

			Matrix[] inverse_inertia_tensor = new Matrix[2];
			// Body 0 must be non-null here; CalculateInternals swaps the bodies so that a
			// single-body contact always keeps its body in slot 0.
			inverse_inertia_tensor[0] = m_bodies[0].InverseInertiaTensorWorld;

			//Second body is optional
			if ( m_bodies[1] != null )
			{
				inverse_inertia_tensor[1] = m_bodies[1].InverseInertiaTensorWorld;
			}

			Vector3 impulse_contact;

			if ( m_friction == 0.0f )
			{
				impulse_contact = CalculateFrictionlessImpulse( inverse_inertia_tensor );
			}
			else
			{
				impulse_contact = CalculateFrictionImpulse( inverse_inertia_tensor );
			}

			//convert impulse in world space (was in contact space)
			Vector3 impulse;
			Vector3.Transform( ref impulse_contact, ref m_contact_to_world, out impulse );

			//calculate rotation induced by the impulse
			Vector3 impulsive_torque;
			// Body 0 takes the impulse along the contact normal and body 1 the opposite, which is
			// why body 1 uses the reversed cross product and a negative inverse mass.
			Vector3.Cross( ref m_relative_contact_position[0], ref impulse, out impulsive_torque );
			Vector3.Transform( ref impulsive_torque, ref inverse_inertia_tensor[0], out a_rotation_change[0] );
			a_velocity_change[0] = Vector3.Zero;

			//apply it to the velocities
			Calvovio.EvHelpers.EvMathHelper.AddScaledVector( ref impulse, m_bodies[0].InverseMass, ref a_velocity_change[0] );

			m_bodies[0].AddVelocity( a_velocity_change[0] );
			m_bodies[0].AddAngularVelocity( a_rotation_change[0] );


			//same for the second body if exist
			if ( m_bodies[1] != null )
			{
				//calculate rotation induced by the impulse
				Vector3.Cross( ref impulse, ref m_relative_contact_position[1], out impulsive_torque );
				Vector3.Transform( ref impulsive_torque, ref inverse_inertia_tensor[1], out a_rotation_change[1] );
				a_velocity_change[1] = Vector3.Zero;

				//apply it to the velocities
				Calvovio.EvHelpers.EvMathHelper.AddScaledVector( ref impulse, -m_bodies[1].InverseMass, ref a_velocity_change[1] );

				m_bodies[1].AddVelocity( a_velocity_change[1] );
				m_bodies[1].AddAngularVelocity( a_rotation_change[1] );

			}
		}

		private Vector3 CalculateFrictionImpulse( Matrix[] an_inverse_inertia_tensor )
		{
			float inverse_mass = m_bodies[0].InverseMass; 

			//build velocity change (can be refactored to be faster)
			Matrix impulse_to_torque;
			// Builds the angular velocity change per unit impulse as -[r]x * I^-1 * [r]x, with the
			// skew matrix turning a cross product into a matrix product.
			Calvovio.EvHelpers.EvMathHelper.SetSkewSymmetric( ref m_relative_contact_position[0], out impulse_to_torque );
			Matrix delta_velocity_world = impulse_to_torque;
			Matrix.Multiply( ref an_inverse_inertia_tensor[0], ref delta_velocity_world, out delta_velocity_world );
			Matrix.Multiply( ref impulse_to_torque, ref delta_velocity_world, out delta_velocity_world );
			delta_velocity_world *= -1;

			// M44 is set to 1 so the 4x4 stays invertible; only the upper 3x3 holds the physics.
			delta_velocity_world.M44 = 1;

			//then for the second one if exist
			if ( m_bodies[1] != null )
			{
				an_inverse_inertia_tensor[1] = m_bodies[1].InverseInertiaTensorWorld;

				//build velocity change (can be refactored to be faster)
				Calvovio.EvHelpers.EvMathHelper.SetSkewSymmetric( ref m_relative_contact_position[1], out impulse_to_torque );
				Matrix delta_velocity_world_parcial = impulse_to_torque;
				delta_velocity_world_parcial *= an_inverse_inertia_tensor[1];
				delta_velocity_world_parcial *= impulse_to_torque;
				delta_velocity_world_parcial *= -1.0f;

				delta_velocity_world_parcial.M44 = 1;

				delta_velocity_world += delta_velocity_world_parcial;
				inverse_mass += m_bodies[1].InverseMass;
			}

			Matrix contact_to_world_transposed;
			Matrix.Transpose( ref m_contact_to_world, out contact_to_world_transposed );
			// Changes basis from world to contact space (C * M * C^T), so each entry gives the
			// velocity change along a contact axis per unit impulse along a contact axis.
			Matrix.Multiply( ref delta_velocity_world, ref contact_to_world_transposed, out contact_to_world_transposed );
			Matrix.Multiply( ref m_contact_to_world, ref contact_to_world_transposed, out contact_to_world_transposed );

			//add linear velocity change
			contact_to_world_transposed.M11 += inverse_mass;
			contact_to_world_transposed.M22 += inverse_mass;
			contact_to_world_transposed.M33 += inverse_mass;
			contact_to_world_transposed.M44 = 1;

			//do the inverse
			Matrix target_mass_inverse;
			Matrix.Invert( ref contact_to_world_transposed, out target_mass_inverse );

			// Find the target velocities to kill
			Vector3 delta_vel = new Vector3( m_desired_delta_velocity , -( m_contact_velocity.Y ), -( m_contact_velocity.Z ) );

			// calculate the impulse
			Vector3 impulse_contact;
			Vector3.Transform( ref delta_vel, ref target_mass_inverse, out impulse_contact );

			// Check for exceeding friction
			float planar_impulse = (float)Math.Sqrt( impulse_contact.Y * impulse_contact.Y + impulse_contact.Z * impulse_contact.Z );

			// Coulomb test: if static friction would need more tangential impulse than friction
			// times the normal impulse, the contact slides instead.
			if ( planar_impulse > impulse_contact.X * m_friction )
			{
				// We need to use dynamic friction
				impulse_contact.Y = impulse_contact.Y / planar_impulse;
				impulse_contact.Z = impulse_contact.Z / planar_impulse;

				// Recomputes the normal impulse with the tangential impulse fixed at friction
				// times the normal impulse in the sliding direction, so the desired normal
				// velocity change is still met.
				impulse_contact.X = contact_to_world_transposed.M11 + ( contact_to_world_transposed.M21 * m_friction * impulse_contact.Y ) + ( contact_to_world_transposed.M31 * m_friction * impulse_contact.Z );
				impulse_contact.X = m_desired_delta_velocity / impulse_contact.X;

				impulse_contact.Y *= m_friction * impulse_contact.X;
				impulse_contact.Z *= m_friction * impulse_contact.X;
			}

			return impulse_contact;
		}

		private Vector3 CalculateFrictionlessImpulse( Matrix[] an_inverse_inertia_tensor )
		{
			Vector3 delta_velocity_world;
			Vector3.Cross( ref m_relative_contact_position[0], ref m_contact_normal, out delta_velocity_world );
			Vector3.Transform( ref delta_velocity_world, ref an_inverse_inertia_tensor[0], out delta_velocity_world );
			Vector3.Cross( ref delta_velocity_world, ref m_relative_contact_position[0], out delta_velocity_world );


			float delta_velocity;
			Vector3.Dot( ref delta_velocity_world, ref m_contact_normal, out delta_velocity );

			// Denominator is the velocity change along the normal per unit impulse, angular plus
			// linear, summed over both bodies.
			delta_velocity += m_bodies[0].InverseMass;

			if ( m_bodies[1] != null )
			{
				an_inverse_inertia_tensor[1] = m_bodies[1].InverseInertiaTensorWorld;

				Vector3.Cross( ref m_relative_contact_position[1], ref m_contact_normal, out delta_velocity_world );
				Vector3.Transform( ref delta_velocity_world, ref an_inverse_inertia_tensor[1], out delta_velocity_world );
				Vector3.Cross( ref delta_velocity_world, ref m_relative_contact_position[1], out delta_velocity_world );


				delta_velocity += Vector3.Dot( delta_velocity_world, m_contact_normal );

				// Add the linear component of velocity change
				delta_velocity += m_bodies[1].InverseMass;
			}

			// Calculate the required size of the impulse
			Vector3 impulse_contact = Vector3.Zero;
			// Only a normal impulse is produced; for example a desired change of 2 with a per-unit
			// change of 0.5 gives an impulse of 4.
			impulse_contact.X = m_desired_delta_velocity / delta_velocity;
			impulse_contact.Y = 0.0f;
			impulse_contact.Z = 0.0f;

			return impulse_contact;
		}

		public EvRigidBody GetRigidBody( int index )
		{
			return m_bodies[index];
		}

		private void CalculateContactBasis()
		{
			Vector3[] contact_tangent = new Vector3[2] { Vector3.Zero, Vector3.Zero };

			// Chooses the world axis least aligned with the normal to build the tangents, which
			// keeps the scale denominator away from zero.
			bool l_z_norm_greater_than_x_norm = Math.Abs( m_contact_normal.X ) > Math.Abs( m_contact_normal.Y );

			if ( l_z_norm_greater_than_x_norm )
			{
				// Scaling factor to ensure the results are normalised
				float scale = 1.0f / (float)Math.Sqrt( m_contact_normal.Z * m_contact_normal.Z + m_contact_normal.X * m_contact_normal.X );

				// The new X-axis is at right angles to the world Y-axis
				contact_tangent[0].X = m_contact_normal.Z * scale;
				contact_tangent[0].Y = 0;
				contact_tangent[0].Z = -m_contact_normal.X * scale;

				// The new Y-axis is at right angles to the new X- and Z- axes
				contact_tangent[1].X = m_contact_normal.Y * contact_tangent[0].X;
				contact_tangent[1].Y = ( m_contact_normal.Z * contact_tangent[0].X ) - ( m_contact_normal.X * contact_tangent[0].Z );
				contact_tangent[1].Z = -m_contact_normal.Y * contact_tangent[0].X;
			}
			else
			{
				// Scaling factor to ensure the results are normalised
				float scale = 1.0f / (float)Math.Sqrt( m_contact_normal.Z * m_contact_normal.Z + m_contact_normal.Y * m_contact_normal.Y );

				// The new X-axis is at right angles to the world X-axis
				contact_tangent[0].X = 0.0f;
				contact_tangent[0].Y = -m_contact_normal.Z * scale;
				contact_tangent[0].Z = m_contact_normal.Y * scale;

				// The new Y-axis is at right angles to the new X- and Z- axes
				contact_tangent[1].X = ( m_contact_normal.Y * contact_tangent[0].Z ) - ( m_contact_normal.Z * contact_tangent[0].Y );
				contact_tangent[1].Y = -m_contact_normal.X * contact_tangent[0].Z;
				contact_tangent[1].Z = m_contact_normal.X * contact_tangent[0].Y;
			}

			// Columns of the basis are normal, tangent and binormal, so the contact-space X axis
			// is the contact normal.
			m_contact_to_world.Right = m_contact_normal;
			m_contact_to_world.Up = contact_tangent[0];
			m_contact_to_world.Backward = contact_tangent[1];
			m_contact_to_world.M44 = 1;
		}

		public void CalculateDesiredDeltaVelocity( float a_dtime )
		{
			//calculate the acceleration speed for each object. Calcululate also along the contact normal (will hit this if not objects are not in contact)
			float velocity_from_last_frame_acc = 0.0f;

			if ( m_bodies[0].Awake )
			{
				velocity_from_last_frame_acc = Vector3.Dot( m_bodies[0].LastFrameAcceleration * a_dtime, m_contact_normal );
			}

			if ( m_bodies[1] != null && m_bodies[1].Awake )
			{
				velocity_from_last_frame_acc -= Vector3.Dot( m_bodies[1].LastFrameAcceleration * a_dtime, m_contact_normal );
			}

			// If the velocity is very slow, limit the restitution
			float thisRestitution = m_restitution;

			// Below 0.01 closing speed restitution is dropped, so resting contacts do not jitter
			// from tiny bounces.
			if ( Math.Abs( m_contact_velocity.X ) < 0.01f )
			{
				thisRestitution = 0.0f;
			}

			// Subtracts the velocity built up by last frame's acceleration, so gravity pulling a
			// resting body into the floor is not turned into a bounce.
			m_desired_delta_velocity = -m_contact_velocity.X - thisRestitution * ( m_contact_velocity.X - velocity_from_last_frame_acc );
		}

		public EvContacts()
		{
			// Do Nothing
		}

		public void SetBodyData( ref EvRigidBody one, ref EvRigidBody two, float a_friction, float a_restitution, EContactType a_contact_type )
		{
			m_bodies[0] = one;
			m_bodies[1] = two;
			m_friction = a_friction;
			m_restitution = a_restitution;

			if ( a_contact_type == EContactType.SPHERE_BOX_CONTACT )
			{
				// Collision events are sent only for sphere-box and sphere-sphere contacts; other
				// contact types send none.
				m_bodies[0].SendOnCollideWoodEvent( m_bodies[1] );
			}
			else if ( a_contact_type == EContactType.SPHERE_SPHERE_CONTACT )
			{
				m_bodies[0].SendOnCollideBallEvent( m_bodies[1] );
			}
		}

		public void SetBodyData( ref EvRigidBody one, float a_friction, float a_restitution )
		{
			m_bodies[0] = one;
			m_bodies[1] = null;
			m_friction = a_friction;
			m_restitution = a_restitution;

			m_bodies[0].OnFloor = true;
			m_bodies[0].SendOnCollideFloorEvent();
		}

		public void CalculateInternals( float a_dtime )
		{
			// Puts a lone body in slot 0, flipping the normal so it still points the right way for
			// body 0.
			if ( m_bodies[0] == null )
			{
				SwapBodies();
			}

			CalculateContactBasis();

			m_relative_contact_position[0] = m_contact_point - m_bodies[0].Position;

			if ( m_bodies[1] != null )
			{
				m_relative_contact_position[1] = m_contact_point - m_bodies[1].Position;
			}

			//calculate the closing velocity
			m_contact_velocity = CalculateLocalVelocity( 0, a_dtime );
			if ( m_bodies[1] != null )
			{
				m_contact_velocity -= CalculateLocalVelocity( 1, a_dtime );
			}

			//calculate the change of closing velocity along the contact normal
			CalculateDesiredDeltaVelocity( a_dtime );
		}

		private Vector3 CalculateLocalVelocity( int a_body_index, float a_dtime )
		{
			EvRigidBody body = m_bodies[a_body_index];

			//work out the velocity of the contact point
			Vector3 velocity;
			velocity = body.AngularVelocity;
			Vector3.Cross( ref velocity, ref m_relative_contact_position[a_body_index], out velocity );
			velocity += body.Velocity;

			//convert the velocity into contact coordinates
			Vector3 contact_velocity;
			Calvovio.EvHelpers.EvMathHelper.TransformTranspose( ref velocity, ref m_contact_to_world, out contact_velocity );

			// calculate the ammount of velocity that was ddeu to forces without reactions.
			Vector3 acc_velocity = body.LastFrameAcceleration * a_dtime;

			// convert the velocity into contact coordinates
			Calvovio.EvHelpers.EvMathHelper.TransformTranspose( ref acc_velocity, ref m_contact_to_world, out acc_velocity );

			// dont take collisions relative to gravity
			acc_velocity.X = 0.0f;

			// add the planar velocities - if theres any friction they change will be removed
			contact_velocity += acc_velocity;

			return contact_velocity;
		}

		public void MatchAvakeState()
		{
			// only one contact or no contact
			if ( m_bodies[1] == null )
			{
				return;
			}

			bool body_one_awake = m_bodies[0].Awake;
			bool body_two_awake = m_bodies[1].Awake;

			// if one is asleep and the other isn't, wake the sleepy one
			if ( body_one_awake ^ body_two_awake )
			{
				if ( body_one_awake )
				{
					m_bodies[1].Awake = true;
				}
				else
				{
					m_bodies[0].Awake = true;
				}
			}
		}

		public float Penetration { get { return m_penetration; } set { m_penetration = value; } }

		private void SwapBodies()
		{
			m_contact_normal *= -1;

			EvRigidBody temp = m_bodies[0];
			m_bodies[0] = m_bodies[1];
			m_bodies[1] = temp;
		}
	}

	public class EvContactsResolver
	{
		private uint m_velocity_iterations = 0;
		private uint m_position_iterations = 0;

		private float m_velocity_epsilon;
		private float m_position_epsilon;

		private uint m_velocity_iterations_used = 0;
		private uint m_position_iterations_used = 0;

		public EvContactsResolver( uint an_iterations_count, float a_velocity_epsilon, float a_position_epsilon )
		{
			VelocityIterations = an_iterations_count;
			PositionIterations = an_iterations_count;

			VelocityEpsilon = a_velocity_epsilon;
			PositionEpsilon = a_position_epsilon;
		}

		private void AdjustPositions( EvContacts[] a_contacts_array, uint a_contacts_count, float a_dtime )
		{
			Vector3[] linear_change = new Vector3[2] { Vector3.Zero, Vector3.Zero };
			Vector3[] angular_change = new Vector3[2] { Vector3.Zero, Vector3.Zero };
			Vector3 delta_position = Vector3.Zero;

			m_position_iterations_used = 0;
			while ( m_position_iterations_used < m_position_iterations )
			{
				// Each pass resolves the contact with the deepest penetration above epsilon; the
				// loop ends early when none exceeds it.
				float max = m_position_epsilon;
				uint index = a_contacts_count;

				for ( uint i = 0; i < a_contacts_count; ++i )
				{
					if ( a_contacts_array[i].Penetration > max )
					{
						max = a_contacts_array[i].Penetration;
						index = i;
					}
				}

				if ( index == a_contacts_count ) break;

				a_contacts_array[index].MatchAvakeState();
				a_contacts_array[index].ApplyPositionChange( linear_change, angular_change, max );

				//again predict deltas affection on other contacts
				//resolve. Adjusts penetrations
				for ( uint j = 0; j < a_contacts_count; ++j )
				{
					for ( int idx1 = 0; idx1 < 2; ++idx1 )
					{
						if ( a_contacts_array[j].GetRigidBody( idx1 ) != null )
						{
							for ( int idx2 = 0; idx2 < 2; ++idx2 )
							{
								if ( a_contacts_array[j].GetRigidBody( idx1 ) == a_contacts_array[index].GetRigidBody( idx2 ) )
								{
									Vector3.Cross( ref angular_change[idx2], ref a_contacts_array[j].m_relative_contact_position[idx1], out delta_position );
									delta_position += linear_change[idx2]; 
									// A contact's penetration is changed by how far its own point
									// on the shared body moved along its normal, and the sign
									// depends on which side of that contact the body is on.
									a_contacts_array[j].m_penetration += Vector3.Dot( delta_position, a_contacts_array[j].m_contact_normal ) * ( ( idx1 != 0 ) ? 1 : -1 );
								}
							}
						}
					}
				}

				m_position_iterations_used++;
			}
		}

		private void AdjustVelocities( EvContacts[] a_contacts_array, uint a_contacts_count, float a_dtime )
		{
			Vector3[] velocity_change = new Vector3[2] { Vector3.Zero, Vector3.Zero };
			Vector3[] rotation_change = new Vector3[2] { Vector3.Zero, Vector3.Zero };
			Vector3 delta_vel = Vector3.Zero;

			//iteratively resove interpenetrations in order of severity
			m_velocity_iterations_used = 0;

			while ( m_velocity_iterations_used < m_velocity_iterations )
			{
				float max = m_velocity_epsilon;
				uint index = a_contacts_count;

				for ( uint i = 0; i < a_contacts_count; ++i )
				{
					// Picks the contact needing the largest velocity change, so the worst closing
					// velocity is resolved first.
					if ( a_contacts_array[i].m_desired_delta_velocity > max )
					{
						max = a_contacts_array[i].m_desired_delta_velocity;
						index = i;
					}
				}

				if ( index == a_contacts_count ) break;// didn't find any interpenetration

				//match the awake state at the contact
				a_contacts_array[index].MatchAvakeState();
				
				// Apply the change for this rigid body
				a_contacts_array[index].ApplyVelocityChange( velocity_change, rotation_change );

				//update the interpenetrations for all particles
				for ( uint i = 0; i < a_contacts_count ; ++i )
				{
					for ( int idx1 = 0; idx1 < 2; ++idx1 )
					{
						if ( a_contacts_array[i].GetRigidBody( idx1 ) != null )
						{

							//calculate the clozing velocities along the conacts normal
							for ( int idx2 = 0; idx2 < 2; ++idx2 )
							{
								if ( a_contacts_array[i].GetRigidBody( idx1 ) == a_contacts_array[index].GetRigidBody( idx2 ) )
								{
									//Calculate the new rigid body contact point's closing velocity
									delta_vel = velocity_change[idx2] + Vector3.Cross( rotation_change[idx2], a_contacts_array[i].m_relative_contact_position[idx1] );

									//we sume here that the normal transposed is the same as the original normal
									Vector3 closingVelocity;
									Calvovio.EvHelpers.EvMathHelper.TransformTranspose( ref delta_vel, ref a_contacts_array[i].m_contact_to_world, out closingVelocity );

									// After the contact velocity is updated, the desired delta
									// velocity is recomputed so the next selection sees fresh
									// values.
									a_contacts_array[i].m_contact_velocity += closingVelocity * ( ( idx1 != 0 ) ? -1 : 1 );

									// calculate the actul amount of the velocity change along the contact normal

									a_contacts_array[i].CalculateDesiredDeltaVelocity( a_dtime );

								}
							}
						}
					}
				}

				m_velocity_iterations_used++;
			}
		}

		private bool IsValid()
		{
			// Zero iterations or a negative epsilon makes ResolveContacts return without doing
			// anything.
			return ( m_velocity_iterations > 0 ) &&
				( m_position_iterations > 0 ) &&
				( m_position_epsilon >= 0 ) &&
				( m_velocity_epsilon >= 0 );
		}

		private float PositionEpsilon { set { m_position_epsilon = value; } }
		private uint PositionIterations { set { m_position_iterations = value; } }

		private void PrepareContacts( EvContacts[] a_contacts_array, uint a_contacts_count, float a_dtime )
		{
			// generate contact velocity and axis and calculate acceleration velocities
			for ( uint i = 0; i < a_contacts_count; ++i )
			{
				a_contacts_array[i].CalculateInternals( a_dtime );
			}
		}

		public void ResolveContacts( EvContacts[] a_contact_array, uint a_contacts_count, float a_dtime )
		{
			// processing required
			if ( a_contacts_count == 0 )
			{
				return;
			}

			// sanity check
			if ( !IsValid() )
			{
				return;
			}

			//prepare contacts for processing
			PrepareContacts( a_contact_array, a_contacts_count, a_dtime );

			//resolve interpenetration problems with the contacts using impulses
			AdjustPositions( a_contact_array, a_contacts_count, a_dtime );

			AdjustVelocities( a_contact_array, a_contacts_count, a_dtime );
		}

		private float VelocityEpsilon { set { m_velocity_epsilon = value; } }
		private uint VelocityIterations { set { m_velocity_iterations = value; } }
	}
}
