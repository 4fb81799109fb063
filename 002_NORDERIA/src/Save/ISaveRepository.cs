/*
 * Key-based storage contract to check, read, write and delete string content.
 */
namespace NORDERIA.Save
{
    public interface ISaveRepository
    {
        bool Exists(string key);
        string Read(string key);
        bool Write(string key, string content);
        bool Delete(string key);
    }
}
