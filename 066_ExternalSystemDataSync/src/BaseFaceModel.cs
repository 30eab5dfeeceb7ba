/*
 * Immutable value models for records from an external system: items, colored items, persons and
 * persons with groups. Each class sets its properties once in the constructor and defines value
 * equality over them, comparing strings case-insensitively and leaving ModifyDate out, so two
 * records that differ only in modification time count as equal. Equals accepts only an argument of
 * the same runtime type and then calls a type-specific EqualsCore. The derived types run the base
 * EqualsCore first and then compare their own extra fields. GetHashCode folds the same fields with
 * a multiply-by-397 and XOR pattern, so equal objects hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;

class ExternalItem
{
    public ExternalItem(Guid id, string externalKey, string name, bool? intercept, DateTime modifyDate, string code)
    {
        Id = id;
        ExternalKey = externalKey;
        Name = name;
        Intercept = intercept;
        ModifyDate = modifyDate;
        Code = code;

    }

    public Guid Id { get; }
    public string ExternalKey { get; }
    public string Name { get; }
    public bool? Intercept { get; }
    public DateTime ModifyDate { get; }
    public string Code { get; }


    /// <summary>
    /// True only when ExternalKey is neither null nor empty; a key made only of spaces still counts
    /// as present.
    /// </summary>
    public bool HasExternalKey()
    {
        return !string.IsNullOrEmpty(ExternalKey);
    }

    public override bool Equals(object obj)
    {
        var itemObj = obj as ExternalItem;
        // The as-cast alone would let a ColoredExternalItem argument through; the GetType check is
        // what rejects it here.
        if (itemObj == null || itemObj.GetType() != GetType())
        {
            return false;
        }

        return EqualsCore(itemObj);
    }

    /// <summary>
    /// Hashes the same fields Equals compares except Intercept's null state; strings are hashed
    /// ignoring case, matching how Equals compares them.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = Id.GetHashCode();
            // Multiplying by 397 before each XOR makes the result depend on field order, and
            // unchecked lets the multiplication wrap instead of throwing on overflow.
            hashCode = (hashCode * 397) ^ (Code != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Code) : 0);
            hashCode = (hashCode * 397) ^ (ExternalKey != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(ExternalKey) : 0);
            hashCode = (hashCode * 397) ^ (Name != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name) : 0);
            hashCode = (hashCode * 397) ^ Intercept.GetHashCode();
            return hashCode;
        }
    }

    /// <summary>
    /// Checks the Guid first, then Code, ExternalKey and Name with invariant-culture
    /// case-insensitive comparison, where two nulls match and null never matches a string, not even
    /// an empty one; for example Code "ab" and "AB" are equal. Intercept uses lifted equality, so
    /// null matches only null and is not equal to false.
    /// </summary>
    protected bool EqualsCore(ExternalItem other)
    {
        if (!Id.Equals(other.Id))
        {
            return false;
        }
        if (String.Compare(Code, other.Code, StringComparison.InvariantCultureIgnoreCase) != 0)
        {
            return false;
        }
        if (String.Compare(ExternalKey, other.ExternalKey, StringComparison.InvariantCultureIgnoreCase) != 0)
        {
            return false;
        }
        if (String.Compare(Name, other.Name, StringComparison.InvariantCultureIgnoreCase) != 0)
        {
            return false;
        }
        if (Intercept != other.Intercept)
        {
            return false;
        }
        return true;
    }
}

sealed class ColoredExternalItem : ExternalItem
{
    /// <summary>
    /// Takes code before modifyDate, the reverse of the base constructor's order, and passes them
    /// on in the base order.
    /// </summary>
    public ColoredExternalItem(Guid id, string externalKey, string name, bool? intercept, string code, DateTime modifyDate, string color)
        : base(id, externalKey, name, intercept, modifyDate, code)
    {
        Color = color;
    }

    public string Color { get; }

    /// <summary>
    /// A plain ExternalItem never equals a ColoredExternalItem, from either side.
    /// </summary>
    public override bool Equals(object obj)
    {
        var groupObj = obj as ColoredExternalItem;
        if (groupObj == null)
        {
            return false;
        }

        return EqualsCore(groupObj);
    }

    public override int GetHashCode()
    {
        // Multiplication binds tighter than XOR, so this is (base hash * 397) XOR the
        // case-insensitive Color hash, with zero for a null Color.
        return base.GetHashCode() * 397 ^ (Color != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Color) : 0);
    }

    /// <summary>
    /// Runs the base field checks first, then compares Color case-insensitively with invariant
    /// culture, null matching only null.
    /// </summary>
    private bool EqualsCore(ColoredExternalItem other)
    {
        if (!base.EqualsCore(other))
        {
            return false;
        }
        if (String.Compare(Color, other.Color, StringComparison.InvariantCultureIgnoreCase) != 0)
        {
            return false;
        }
        return true;
    }
}

class ExternalPerson
{
    public ExternalPerson(Guid id, string externalKey, string firstName, string patronymic, string secondName, string additionalInfo,
        DateTime modifyDate, string code)
    {
        Id = id;
        ExternalKey = externalKey;
        FirstName = firstName;
        Patronymic = patronymic;
        SecondName = secondName;
        AdditionalInfo = additionalInfo;
        ModifyDate = modifyDate;
        Code = code;
    }

    public Guid Id { get; }
    public string ExternalKey { get; }
    public string FirstName { get; }
    public string Patronymic { get; }
    public string SecondName { get; }
    public string AdditionalInfo { get; }
    public DateTime ModifyDate { get; }
    public string Code { get; }


    public bool HasExternalKey()
    {
        return !string.IsNullOrEmpty(ExternalKey);
    }

    public override bool Equals(object obj)
    {
        var faceObj = obj as ExternalPerson;
        if (faceObj == null || faceObj.GetType() != GetType())
        {
            return false;
        }

        return EqualsCore(faceObj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = Id.GetHashCode();
            hashCode = (hashCode * 397) ^ (Code != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Code) : 0);
            hashCode = (hashCode * 397) ^ (ExternalKey != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(ExternalKey) : 0);
            hashCode = (hashCode * 397) ^ (FirstName != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(FirstName) : 0);
            hashCode = (hashCode * 397) ^ (Patronymic != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Patronymic) : 0);
            hashCode = (hashCode * 397) ^ (SecondName != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(SecondName) : 0);
            hashCode = (hashCode * 397) ^ (AdditionalInfo != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(AdditionalInfo) : 0);
            return hashCode;
        }
    }

    /// <summary>
    /// Same scheme as the item comparison: Guid first, then Code, ExternalKey and the four name and
    /// info fields, each compared ignoring case with invariant culture.
    /// </summary>
    protected bool EqualsCore(ExternalPerson other)
    {
        if (!Id.Equals(other.Id))
        {
            return false;
        }
        if (String.Compare(Code, other.Code, StringComparison.InvariantCultureIgnoreCase) != 0)
        {
            return false;
        }
        if (String.Compare(ExternalKey, other.ExternalKey, StringComparison.InvariantCultureIgnoreCase) != 0)
        {
            return false;
        }
        if (String.Compare(FirstName, other.FirstName, StringComparison.InvariantCultureIgnoreCase) != 0)
        {
            return false;
        }
        if (String.Compare(Patronymic, other.Patronymic, StringComparison.InvariantCultureIgnoreCase) != 0)
        {
            return false;
        }
        if (String.Compare(SecondName, other.SecondName, StringComparison.InvariantCultureIgnoreCase) != 0)
        {
            return false;
        }
        if (String.Compare(AdditionalInfo, other.AdditionalInfo, StringComparison.InvariantCultureIgnoreCase) != 0)
        {
            return false;
        }
        return true;
    }
}

sealed class ExternalPersonWithGroups : ExternalPerson
{
    public ExternalPersonWithGroups(Guid id, string externalKey, string firstName, string patronymic, string secondName, string additionalInfo,
        DateTime modifyDate, string code, IEnumerable<Guid> groups, IEnumerable<string> groupNames)
        : base(id, externalKey, firstName, patronymic, secondName, additionalInfo, modifyDate, code)
    {
        // The sequences are stored as given, not copied, so Equals and GetHashCode enumerate them
        // again on every call and see any later change to the underlying collection.
        Groups = groups;
        GroupNames = groupNames;
    }

    public IEnumerable<Guid> Groups { get; }
    public IEnumerable<string> GroupNames { get; }

    public override bool Equals(object obj)
    {
        var visitorObj = obj as ExternalPersonWithGroups;
        if (visitorObj == null)
        {
            return false;
        }

        return EqualsCore(visitorObj);
    }

    /// <summary>
    /// Hashes the list contents in order, so two equal persons with separate lists hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return (base.GetHashCode() * 397 ^ (Groups != null ? Groups.Aggregate(0, (h, g) => unchecked(h * 397 ^ g.GetHashCode())) : 0)) * 397 ^
            (GroupNames != null ? GroupNames.Aggregate(0, (h, n) => unchecked(h * 397 ^ (n != null ? StringComparer.CurrentCultureIgnoreCase.GetHashCode(n) : 0))) : 0);
    }

    private bool EqualsCore(ExternalPersonWithGroups other)
    {
        if (!base.EqualsCore(other))
        {
            return false;
        }
        // Both sequences are compared element by element in order, names with the current culture
        // ignoring case rather than the invariant culture used for the base fields; the same
        // groups in another order make two persons unequal.
        if (!GroupNames.SequenceEqual(other.GroupNames, StringComparer.CurrentCultureIgnoreCase))
        {
            return false;
        }
        if (!Groups.SequenceEqual(other.Groups))
        {
            return false;
        }
        return true;
    }
}
