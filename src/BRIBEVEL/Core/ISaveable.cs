/*
 * Contract for objects that turn themselves into a SaveValue and restore from one.
 */
namespace BRIBEVEL.Core
{
    public interface ISaveable
    {
        SaveValue Save(SaveDocument document);
        void Load(SaveValue saveValue, SaveDocument document);
    }
}
