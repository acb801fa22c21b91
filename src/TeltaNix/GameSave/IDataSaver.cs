/*
 * Save, load and delete operations on a GameSave; only Load returns a value, a bool.
 */
namespace TeltaNix.GameSave
{
    public interface IDataSaver
    {
        void Save(GameSave save);
        bool Load(GameSave save);
        void Delete();
    }
}
