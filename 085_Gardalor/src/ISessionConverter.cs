internal interface ISessionConverter
{
    SessionEntry Convert(SessionData data);
}
