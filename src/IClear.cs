/// <summary>
/// An object that can be reset for reuse (ObjectPool clears what it takes back).
/// </summary>
public interface IClear
{
    void Clear();
}
