/*
 * Lists the two REST people-counter counting methods: single or multiple people.
 */
namespace ConfigStorage.Rest.Configure.Objects.Channels.PeopleCounting
{
    internal enum RestPeopleCounterCountingMethod
    {
        SinglePeople,
        MultiplePeople
    }
}
