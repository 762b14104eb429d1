using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EvSharedStruct
{
    /// <summary>
    /// Car tuning values; no reader is shown here, so they stay at their type defaults until set
    /// elsewhere.
    /// </summary>
    public class CarSettings
    {
        // car mesh
        public string m_CarShapeFilePath;
        // mass of the car
        public float m_CarMass;
        // max speed of this car
        public float m_CarMaxSpeed;
        // car acceleration
        public float m_CarAcceleration;
        // wheel max rotation angle
        public float m_CarTurningAngle;
        // car grip (to not derapate)
        public float m_CarGrip;
        // thrust power
        public float m_CarMaxThrust;
        // boost power
        public float m_CarBoost;
        // car emitter reactor
        public Vector3 m_CarEmitterReactor;
        // car emitter reactor2
        public Vector3 m_CarEmitterReactor2;
        // car reactor system
        public string m_CarReactorSystem;
        // bounding friction between tracks
        public float m_CarFriction;
        // restitution between tracks
        public float m_CarRestitution;
        // Boundingbox
        public Vector3 m_CarBoundingBox;
    }

    /// <summary>
    /// Ship placement read as matrix, then SIDE, then TYPE, all as plain values.
    /// </summary>
    public class EvSpaceGameShipSettingsReader : ContentTypeReader<EvSpaceGameShipSettings>
    {
        protected override EvSpaceGameShipSettings Read(ContentReader input, EvSpaceGameShipSettings existingInstance)
        {
            EvSpaceGameShipSettings l_result = new EvSpaceGameShipSettings();

            l_result.WORLD_MATRIX = input.ReadMatrix();
            l_result.SIDE = input.ReadString();
            l_result.TYPE = input.ReadString();

            return l_result;
        }
    }

}
