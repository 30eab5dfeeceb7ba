/*
 * A threshold paired with a list of weighted objects, initially empty.
 */
using System.Collections.Generic;

public class ObjectGroup
{
    public double threshold;
    public List<WeightedObject> tracks = new List<WeightedObject>();
}
