/*
 * Saves and loads one byte array.
 */
namespace CalraTo.Transports
{
    public interface ITransport
    {
        void Save(byte[] data);
        byte[] Load();
    }
}
