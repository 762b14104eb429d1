/*
 * One keyframe: a bone index, the time it applies at, and that bone's transform. As a struct, a
 * list of keyframes holds the values themselves rather than references.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace EvSharedStruct
{
    /* Classe para armazenar as variaveis de KeyFrame
     * */
    public struct EvAvatarKeyFrame
    {
        [ContentSerializer]
        public int Bone { get; private set; }

        [ContentSerializer]
        public TimeSpan Time { get; private set; }

        [ContentSerializer]
        public Matrix Transform { get; private set; }

        /// <summary>
        /// The call to this() zero-initializes the struct first, so the auto-property setters can
        /// be used inside the constructor.
        /// </summary>
        public EvAvatarKeyFrame(int a_bone, TimeSpan a_time, Matrix a_transform) : this()
        {
            Bone = a_bone;
            Time = a_time;
            Transform = a_transform;
        }

    }
}
