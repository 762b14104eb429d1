/*
 * Holds one Camera for ICameraService and hands it out through a read-only property or an implicit
 * conversion, so the service can be used where a Camera is expected.
 */
using Microsoft.Xna.Framework;

namespace AvatarRun
{
    public class CameraService : ICameraService
    {
        Camera camera;

        public CameraService(Camera camera)
        {
            this.camera = camera;
        }

        public Camera Camera 
        {
            get { return camera; }
        }

        public static implicit operator Camera(CameraService cs)
        {
            return cs.Camera;
        }
    }
}
