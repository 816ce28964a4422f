namespace Core
{
    /// <summary>
    /// Stepped once a frame.
    /// </summary>
    public interface IStep
    {
        void Step();
    }
}
