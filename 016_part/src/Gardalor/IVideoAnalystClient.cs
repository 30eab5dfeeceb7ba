using System;
using System.Collections.Generic;

namespace Gardalor
{
    /// <summary>
    /// Copies settings through their JSON form (with their types; a [Serializable] settings class by its fields, made
    /// again without its constructors), so the copy shares nothing with the original.
    /// </summary>
    public static class JsonSettingsSerializer
    {
        public static T Copy<T>(T settings)
        {
            var json = new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.All, ContractResolver = new FieldsResolver() };
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Newtonsoft.Json.JsonConvert.SerializeObject(settings, json), json);
        }

        private sealed class FieldsResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            public FieldsResolver()
            {
                IgnoreSerializableAttribute = false;
            }

            protected override Newtonsoft.Json.Serialization.JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                if (objectType.IsSerializable)
                    contract.DefaultCreator = () => System.Runtime.Serialization.FormatterServices.GetUninitializedObject(objectType);
                return contract;
            }
        }
    }
}

namespace GUISDK.GuiEngine
{
    /// <summary>The view (window or control) that shows the view model it marks.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ViewAttribute : Attribute
    {
        public ViewAttribute(Type viewType)
        {
            ViewType = viewType;
        }

        public Type ViewType { get; }
    }
}
