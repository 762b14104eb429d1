namespace Calvovio.EvGraphics
{
    /// <summary>
    /// Indices of the main model shader's parameters, in the order the shader declares them
    /// (the same names EvModel.CacheEffectParameters looks up).
    /// </summary>
    public enum EvEffectParameterIndex
    {
        WorldMatrix = 0,
        ViewMatrix = 1,
        ProjectionMatrix = 2,
        EyePosition = 3,
        DirLight0Direction = 4,
        DirLight0DiffuseColor = 5,
        HemiDirection = 6,
        SkyColor = 7,
        GroundColor = 8,
    }
}
