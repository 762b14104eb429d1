namespace Calvovio.EvGraphics
{
    /// <summary>
    /// The XNA 3.1 sprite blend modes that the engine's public signatures take. The sprite batches
    /// map AlphaBlend to BlendState.NonPremultiplied (XNA 3.1 alpha was not premultiplied), None to
    /// BlendState.Opaque and Additive to BlendState.Additive.
    /// </summary>
    public enum SpriteBlendMode
    {
        None,
        AlphaBlend,
        Additive,
    }
}
