/// <summary>
/// Groups mutable static defaults: level and step bounds of 1 to 10, default step 1, timeout count
/// 1.
/// </summary>
public class ServiceDefaults
{
    public class RangeLimits
    {
        public static int MinLevel = 1;
        public static int MaxLevel = 10;
        public static int MinStep = 1;
        public static int MaxStep = 10;
        public static int DefaultStep = 1;
    }

    public class TimeoutDefaults
    {
        public static int DefaultCount = 1;
    }
}
