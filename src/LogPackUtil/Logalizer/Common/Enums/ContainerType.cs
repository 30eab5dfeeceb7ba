/*
 * Attribute for enum fields that tags each field with the LogContainer its data belongs to.
 */
using System;

namespace LogPackUtil.Logalizer.Common.Enums
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ContainerType : Attribute
    {
        public LogContainer Type { get; }

        public ContainerType(LogContainer type)
        {
            Type = type;
        }
    }
}
