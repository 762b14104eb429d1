namespace EvSharedStruct
{
    /// <summary>
    /// Marks an object the world editor may select and move; nothing is called through it.
    /// </summary>
    public interface IEvEditable
    {
    }

    /// <summary>
    /// Marks settings read back through reflection.
    /// </summary>
    public interface IEvReflectionable
    {
    }

    /// <summary>
    /// Packet shared between the game and the editor; its name is imported by the engine's light.
    /// </summary>
    public class EvSharedPacket
    {
    }
}

