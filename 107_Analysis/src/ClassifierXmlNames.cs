/*
 * Gathers the element names used in classifier XML and converts the operator between its integer
 * code and its XML text: 0 for OR and 1 for AND. Both conversions reject any other value with an
 * XmlException.
 */
using System.Xml;

public static class ClassifierXmlNames
{
    public const string
        ObjectInfoTag = "objectInfo";

    public const string
        ObjectTypeTag = "objectType";
        
    public const string
        SubclassTag = "subclass";

    public const string
        FeatureIndexTag = "featureIndex";

    public const string
        FeatureTypeTag = "featureType";
        
    public const string
        SimpleFeatureTag = "simpleFeature";

    public const string
        OrOperator = "OR";

    public const string
        AndOperator = "AND";

    public const string
        StrongClassifierTag = "strongClassifier";
        
    public const string
        ThresholdTag = "threshold";

    public const string
        WeakClassifierTag = "weakClassifier";
        
    public const string
        WeightTag = "weight";

    public const string
        StageTag = "stage";
        
    public const string
        CascadeTag = "cascade";

    public const string
        WidthTag = "width";

    public const string
        HeightTag = "height";
        
    public const string
        RealHeightTag = "realHeight";

    public static string
        OperatorToString( int value )
    {
        // Any code other than 0 or 1 throws before the empty string is returned, so callers only
        // ever get OR or AND.
        switch ( value )
        {
            case 0:
                return OrOperator;

            case 1:
                return AndOperator;

            default:
                ThrowInvalidFeatureType();
                return "";
        }
    }

    public static int
        OperatorFromString( string value )
    {
        // Matching is exact and case-sensitive, so "or" throws. The -1 is never returned, because
        // the helper always throws.
        switch ( value )
        {
            case OrOperator:
                return 0;

            case AndOperator:
                return 1;

            default:
                ThrowInvalidFeatureType();
                return -1;
        }
    }

    private static void
        ThrowInvalidFeatureType()
    {
        // Both conversions share this helper, so operator errors carry this feature-type message.
        throw new XmlException( "Неверное значение типа фичи" );
    }
}
