/*
 * Lists the people-counter counting methods used by the REST layer.
 */
namespace ConfigStorage.Rest.Configure.Objects.Channels.PeopleCounting
{
  internal enum RestPeopleCounterCountingMethod
  {
    SinglePeople = 0,
    MultiplePeople = 1,
    /// <summary>
    /// ManyPeople has the same value 1 as MultiplePeople, so the two compare equal and cannot be
    /// told apart once stored.
    /// </summary>
    ManyPeople = MultiplePeople,
  }
}
