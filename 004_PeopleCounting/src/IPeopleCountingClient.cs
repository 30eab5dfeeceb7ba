/// <summary>The people counting plug-in's analyst client (the 2D counter's settings editor and report editor).</summary>
interface IPeopleCountingClient
{
}
