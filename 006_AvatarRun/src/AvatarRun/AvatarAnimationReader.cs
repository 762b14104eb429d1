/*
 * Reads a baked avatar animation from compiled content: a frame count, a bone-data count, then
 * per-bone frame blocks whose matrices are split into rotation quaternions and translations. Each
 * of the 71 bones gets arrays exactly duration frames long.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace AvatarRun
{
    public class AvatarAnimationReader : ContentTypeReader<AvatarAnimationEx>
    {
        public const int BoneCount = 71;

        protected override AvatarAnimationEx Read(ContentReader input, AvatarAnimationEx existingInstance)
        {
            int duration = input.ReadInt32();
            var frames = new AvatarAnimationEx.SFrame[BoneCount];
            // Read the total bone transforms. 
            int count = input.ReadInt32();

            // Count only gates reading. The loop always covers all 71 bones, and if count is zero
            // or less every entry of frames stays null.
            if (count > 0)
            {

                for (int x = 0; x < frames.Length; x++)
                {
                    int durationrw = input.ReadInt32();
                    frames[x] = new AvatarAnimationEx.SFrame();
                    frames[x].translation = new Vector3[duration];
                    frames[x].rotation = new Quaternion[duration];
                    for (int i = 0; i < duration; i++)
                    {
                        // Bones with fewer stored frames are padded. For example, with duration 30
                        // and durationrw 20, frames 20 to 29 get identity rotation and zero
                        // translation.
                        if (i < durationrw)
                        {
                            Matrix transform = input.ReadMatrix();

                            frames[x].rotation[i] = Quaternion.CreateFromRotationMatrix(transform);
                            frames[x].translation[i] = transform.Translation;
                        }
                        else
                        {
                            frames[x].rotation[i] = Quaternion.Identity;
                            frames[x].translation[i] = Vector3.Zero;
                        }
                    }
                }
            }
            return new AvatarAnimationEx(frames, duration);

        }
    }
}
