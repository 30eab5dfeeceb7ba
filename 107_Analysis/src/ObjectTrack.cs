/*
 * A timestamp paired with a list of layer stacks, initially empty.
 */
using System.Collections.Generic;


public class ObjectTrack
{
    public double timestamp;
    public List<LayerStack> layers = new List<LayerStack>();
}
