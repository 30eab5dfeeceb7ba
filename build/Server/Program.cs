internal static class Program
{
    private static void Main()
    {
        ServiceStartup.Run();
    }
}
