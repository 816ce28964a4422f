namespace Core.Interface
{
    /// <summary>
    /// Ticked once a frame while Engine runs, through TickManager or Engine.AddTickObject.
    /// </summary>
    public interface ITickObject
    {
        void Tick(float deltaTime);
    }
}
