/*
 * Declares a single parameterless Init for objects needing setup.
 */
namespace Core
{
    public interface IInit
    {
        void Init();
    }
}
