/*
 * Rebuilds a CarSettings object from compiled content. It reads the fields one after another from
 * the binary stream: a shape file path, seven floats, two vectors and a string, two more floats
 * and a bounding-box vector.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EvSharedStruct
{
    /// <summary>
    /// Content pipeline reader in charge of loading car settings file.
    /// </summary>
    public class CarSettingsReader : ContentTypeReader<CarSettings>
    {
        /// <summary>
        /// existingInstance is ignored, and each call returns a new object.
        /// </summary>
        protected override CarSettings Read(ContentReader input, CarSettings existingInstance)
        {
            CarSettings settings = new CarSettings();
            
            // The stream carries no field tags, so this order must match the content writer
            // exactly; swapping two reads shifts every later value.
            settings.m_CarShapeFilePath = input.ReadString();
            
            settings.m_CarMass = input.ReadSingle();
            settings.m_CarMaxSpeed = input.ReadSingle();
            settings.m_CarAcceleration = input.ReadSingle();
            settings.m_CarTurningAngle = input.ReadSingle();
            settings.m_CarGrip = input.ReadSingle();
            settings.m_CarMaxThrust = input.ReadSingle();
            settings.m_CarBoost = input.ReadSingle();
            
            settings.m_CarEmitterReactor = input.ReadVector3();
            settings.m_CarEmitterReactor2 = input.ReadVector3();
            settings.m_CarReactorSystem = input.ReadString();
            
            settings.m_CarFriction = input.ReadSingle();
            settings.m_CarRestitution = input.ReadSingle();
            
            settings.m_CarBoundingBox = input.ReadVector3();

            return settings;
        }
    }
}
