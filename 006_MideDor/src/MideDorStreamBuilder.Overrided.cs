/// <summary>
/// Holds a fixed integer id and a name. Equals counts another IdNamePair as equal when both the id
/// and the name match, comparing names ordinally, and returns false for null or any other type.
/// </summary>
internal class IdNamePair
{
    private readonly int _id;
    private readonly string _name;

    public IdNamePair(int id, string name)
    {
        _id = id;
        _name = name;
    }

    public int Id
    {
        get
        {
            return _id;
        }
    }

    public string Name
    {
        get
        {
            return _name;
        }
    }

    public override bool Equals(object obj)
    {
        IdNamePair other = obj as IdNamePair;
        if (other == null)
        {
            return false;
        }

        return Id == other.Id && Name == other.Name;
    }
}
