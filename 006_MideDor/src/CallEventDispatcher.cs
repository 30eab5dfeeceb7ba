/*
 * Turns digital-output writes into callbacks. A SetOutput call with value 1 and a code from 1001
 * to 1004 invokes the handler for that code that was passed to the constructor. Any other code or
 * value is ignored.
 */
using System;

public class CallEventDispatcher :
    DigitalOutputsControllerBase
{
    
    private readonly Action onCode1003;
    
    private readonly Action onCode1001;
    
    private readonly Action onCode1004;
    
    private readonly Action onCode1002;
    
    private const int CodeBase = 1000;
    
    /// <summary>
    /// Handlers are taken in the order 1003, 1001, 1004, 1002, not by ascending code, so callers
    /// must pass them in this order.
    /// </summary>
    public CallEventDispatcher(Action code1003Handler, Action code1001Handler, Action code1004Handler, Action code1002Handler)
    {
        onCode1003 = code1003Handler;
        onCode1001 = code1001Handler;
        onCode1004 = code1004Handler;
        onCode1002 = code1002Handler;
    }

    /// <summary>
    /// Only the value 1 fires a handler. SetOutput(1002, 0) does nothing, while SetOutput(1002, 1)
    /// runs the fourth constructor argument.
    /// </summary>
    public override void SetOutput(int code, int value)
    {
        if (value == 1)
        {
            switch (code)
            {
                case 1001:
                    this.onCode1001();
                    break;
                case 1002:
                    this.onCode1002();
                    break;
                case 1003:
                    this.onCode1003();
                    break;
                case 1004:
                    this.onCode1004();
                    break;
            }
        }
    }
}
