/*
 * Event arguments that hand any single object to event handlers.
 */
using System;

namespace FaceVACSPlugin.GUI
{
    public class ObjectEventArg : EventArgs
    {
        public Object Object;

        public ObjectEventArg(Object obj)
        {
            this.Object = obj;
        }
    }
}
