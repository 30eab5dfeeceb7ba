/*
 * Keeps a process-wide registry of object classes, where each entry pairs a kind, a subclass
 * number, a scale and a factory, and is identified by its position in five parallel lists. The
 * static constructor builds one factory per kind and registers every kind with subclass 0 and its
 * default scale, so those entries take indices 0, 1 and 2. Later registrations, mostly from parsed
 * XML, either return the index of an existing kind/subclass pair or append a new entry. The
 * getters and InvokeFactory then look entries up by that index.
 */
using System;
using System.Collections.Generic;
using Gardalor.Analysis;
// ReSharper disable CheckNamespace

/// <summary>
/// Статичный класс с таблицей классов объектов и статические методы для
/// объявления индекса класса и получения данных по индексу класса.
/// </summary>
public static class ClassTable
{
    /// <summary>
    /// RegisterClassByName returns this for the "Other" name. It is not a valid argument to the
    /// getters, which index their lists directly.
    /// </summary>
    public const int UnknownIndex = -1;
    public const string OtherClassName = "Other";

    public static readonly string[] ClassNames;

    public static readonly int []DefaultSubclasses;

    public static int[]ClassIndices;
    public static double[] DefaultScales;
    /// <summary>
    /// These five lists are parallel. AddClass appends to all of them together, so position i in
    /// each describes the same registered entry.
    /// </summary>
    private static readonly List<PossibleClasses> _kinds = new List<PossibleClasses>();
    private static readonly List<ClassFactory> _factories = new List<ClassFactory>();
    private static readonly List<int> _subclasses = new List<int>();
    private static readonly List<string> _names = new List<string>();
    private static readonly List<double> _scales = new List<double>();
    /// <summary>
    /// Indexed by the kind's integer value, unlike _factories, which is indexed by registration
    /// order.
    /// </summary>
    private static readonly ClassFactory[] _classFactories;
    public delegate DetectedObjectBase ClassFactory(int x, int y,int w, int h, double scale, int classIndex, double weight);

    static ClassTable()
    {
        _classFactories = new ClassFactory[3];
        _classFactories[0] = HumanObject.Create;
        _classFactories[1] = CarObject.Create;
        _classFactories[2] = HeadObject.Create;

        ClassNames = new string[3];

        for (int i = 0; i < 3; i++)
        {
            ClassNames[i] = ((PossibleClasses) i).ToString();
        }

        DefaultSubclasses = new int[3];
        ClassIndices = new int[3];
        DefaultScales = new double[3];
        DefaultSubclasses[0] = 0;
        DefaultScales[0] = 1.8;

        DefaultSubclasses[1] = 0;
        DefaultScales[1] = 2.0;

        DefaultSubclasses[2] = 0;
        DefaultScales[2] = 0.4;


        // The field initializers have already run, so the lists exist and are empty. Each pair is
        // therefore new, and ClassIndices ends as {0, 1, 2}.
        for(int i = 0; i < 3; i++)
        {
            ClassIndices[i] = ClassTable.RegisterClass((PossibleClasses)i, DefaultSubclasses[i],
                ClassTable.DefaultScales[i]);
        }
    }

    public static DetectedObjectBase InvokeFactory(int x, int y, int w, int h, double scale, 
        int classIndex, double weight)
    {
        // classIndex is both the lookup key and the value forwarded to the factory. An index
        // outside the registered range makes the List indexer throw ArgumentOutOfRangeException.
        return _factories[classIndex](x, y, w, h, scale, classIndex, weight);
    }

    public static PossibleClasses GetKind(int subclassIndex)
    {
        return _kinds[subclassIndex];
    }

    public static string GetClassName(int subclassIndex)
    {
        return _names[subclassIndex];
    }

    public static int GetSubclass(int subclassIndex)
    {
        return _subclasses[subclassIndex];
    }

    public static double GetScale(int subclassIndex)
    {
        return _scales[subclassIndex];
    }

    /// <summary>
    /// Получает тип и возвращает его индекс в базе
    /// </summary>
    /// <param name="classType"></param>
    /// <returns>Индекс типа в базе</returns>
    public static int RegisterClass(PossibleClasses classType, int subType, double scale)
    {
        // Matching uses kind and subclass only and ignores scale, so re-registering an existing
        // pair keeps its first scale. For example, after the static constructor,
        // RegisterClass((PossibleClasses)1, 0, 3.5) returns 1 and GetScale(1) still gives 2.0.
        for (int i = 0; i < _names.Count; ++i)
        {
            var lhs = _kinds[i];
            if ((lhs == classType) && (_subclasses[i] == subType))
                return i;
        }

        AddClass(classType, subType, scale);

        // AddClass has just appended to every list, so the new entry is the last one.
        return _names.Count - 1;
    }

    /// <summary>
    /// Получает объект по его типу, и возвращает его индекс в базе
    /// </summary>
    /// <param name="classType"></param>
    /// <returns>Индекс объекта, или -1 для прочих объектов</returns>
    public static int RegisterClassByName(string classType, int subType, double scale)
    {
        // Uses ordinal string equality, so only the exact text "Other" maps to UnknownIndex, and
        // nothing is registered for it.
        if (classType == OtherClassName)
            return UnknownIndex;
        return RegisterClass(ParseKind(classType), subType, scale);
    }

    private static PossibleClasses ParseKind(string classType)
    {
        // Names are matched exactly against ClassNames, which hold the enum member names. A null
        // or differently cased name falls through to the exception.
        for (int i = 0; i < 3; ++i)
        {
            if (classType == ClassNames[i])
                return (PossibleClasses)i;
        }
        throw new Exception("Не существует такого класса объектов");
    }

    private static void AddClass(PossibleClasses classType, int subType, double scale)
    {
        // A kind whose integer value is outside 0..2 matches nothing and throws before any list is
        // changed.
        for (int i = 0; i < 3; i++)
        {
            if ((int) classType == i)
            {
                _kinds.Add(classType);
                _names.Add(ClassNames[i]);
                _subclasses.Add(subType);
                _factories.Add(_classFactories[i]);
                _scales.Add(scale);
                return;
            }
        }

        throw new Exception("Не существует такого класса объектов");
    }
}

// ReSharper restore CheckNamespace
