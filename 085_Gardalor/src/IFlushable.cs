internal interface IFlushable
{
    void Flush();
}
