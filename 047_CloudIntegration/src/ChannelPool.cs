/*
 * Hands out integers from a thread-safe stack that is filled once at construction: Acquire pops
 * one and throws when none are left, and Dispose pushes a number back so it can be reused.
 */
using System.Collections.Concurrent;

class ChannelPool : IChannelPool
{
    #region Private field
    
    private readonly ConcurrentStack<int> numberStack = new ConcurrentStack<int>();
    
    #endregion
    
    #region Public constructors
    
    public ChannelPool(int MaxNumber)
    {
        // Pushing from MaxNumber down to 0 leaves 0 on top, so with MaxNumber 2 the pool holds
        // three numbers and Acquire returns 0, then 1, then 2.
        for (var number = MaxNumber; number >= 0; number--)
        {
            numberStack.Push(number);
        }
    }
    #endregion


    #region IChannelPool methods
    
    public int Acquire()
    {
        if (!numberStack.TryPop(out var result))
        {
            throw new ChannelPoolExhaustedException("All channels are busy");
        }

        return result;
    }

    public void Dispose(int number)
    {
        numberStack.Push(number);
    }
    #endregion
}
