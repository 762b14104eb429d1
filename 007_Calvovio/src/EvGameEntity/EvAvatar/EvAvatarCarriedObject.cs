using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Calvovio.EvGraphics;

namespace Calvovio.EvGameEntity.EvAvatar
{
    public class EvAvatarCarriedObject
    {
        /// <summary>
        /// Model compared by HaveSameModel; it must be set before that predicate is used, for
        /// example with List.FindAll.
        /// </summary>
        public static EvGraphics.EvModel s_predicate_model_to_test;

        /// <summary>
        /// The 3D model for the carried object.
        /// </summary>
        private EvModel m_model;
        public EvModel Model { get { return m_model; } }

        /// <summary>
        /// The 3D object offset from the carried bone.
        /// </summary>
        private Matrix m_offset;
        public Matrix Offset { 
            get { return m_offset; }
            set { m_offset = value; }
        }

        /// <summary>
        /// The bone carrying the 3D object
        /// </summary>
        private AvatarBone m_holding_bone;
        /// <summary>
        /// A carried 3D object is define by a offset of a model from a bone.
        /// And the bone name.
        /// </summary>
        /// <param name="a_model">The 3D model to carry.</param>
        /// <param name="a_bone">The carrying bone.</param>
        /// <param name="an_offset">The offset/orientation of the model.</param>
        public EvAvatarCarriedObject(EvModel a_model, AvatarBone a_bone, Matrix an_offset)
        {
            m_model = a_model;
            m_holding_bone = a_bone;
            m_offset = an_offset;
        }

        /// <summary>
        /// Must be called once per frame.
        /// </summary>
        /// <param name="a_bones_world_space_list"></param>
        public void Update(List<Matrix> a_bones_world_space_list)
        {
            // The offset is applied in bone space, then the bone's world matrix; the list is
            // indexed by the AvatarBone value.
            m_model.World = m_offset * a_bones_world_space_list[(int)m_holding_bone];
        }

        public static bool HaveSameModel(EvAvatarCarriedObject a_carry)
        {
            return a_carry.Model == s_predicate_model_to_test;
        }
        
    }
}
