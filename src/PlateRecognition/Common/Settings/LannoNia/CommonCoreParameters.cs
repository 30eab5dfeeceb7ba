using System;
using System.Collections.Generic;
using System.Linq;
using PlateRecognition.Common.CountryParsing;

namespace PlateRecognition.Common.Settings.LannoNia
{
    /// <summary>
    /// Engine state reported to clients: engine info, mode, licence state and the countries with
    /// their templates.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class CommonCoreParameters
    {
        private ModuleState _moduleState;
        private readonly string _moduleInfo;
        /// <summary>
        /// Null means emulation mode, true high-accuracy mode, false road mode.
        /// </summary>
        private readonly bool? _isRoadMode;
        private Dictionary<Country, Dictionary<string, Stencil>> _availableCountries;

        /// <summary>
        /// Информация о движке рапознавания автомобильных номеров.
        /// </summary>
        public string ModuleInfo => _moduleInfo;

        /// <summary>
        /// Режим распознавания
        /// True - движок запущен в режиме высокой точности.
        /// False - движок запущен в дорожном режиме.
        /// Null - движок с эмуляцией.
        /// </summary>
        public bool? IsRoadMode => _isRoadMode;

        /// <summary>
        /// Информация о доступных странах.<br/>
        /// <b>Ключом выступает объект Country</b>.<br/>
        /// Тогда как значением выступает "словарь шаблонов применяемых к этой стране",<br/>
        /// где <b>ключом выступает идентификатор шаблона</b>, тогда как <b>Stencil (эталон) выступает значением</b>.<br/><br/>
        /// <code>{ Country hu => { "16837218"<id_template> => Stencil<template_full_data> }, ...}</code>
        /// </summary>
        public Dictionary<Country, Dictionary<string, Stencil>> AvailableCountries
        {
            get => _availableCountries;
            set => _availableCountries = value;
        }

        /// <summary>
        /// Идентификаторы доступных стран для распознавания.
        /// </summary>
        public List<string> AvailiableCountriesIds
        {
            // Rebuilt on every read; throws if AvailableCountries was set to null.
            get => _availableCountries.Keys.Select(country => country.Id).ToList();
        }

        /// <summary>
        /// Состояние лицензии модуля автонмоеров.
        /// </summary>
        public ModuleState ModuleState
        {
            get => _moduleState;
            set => _moduleState = value;
        }

        public CommonCoreParameters(string modulInfo, bool? isRoadMode, ModuleState moduleState)
        {
            _moduleInfo = modulInfo;
            _isRoadMode = isRoadMode;
            _moduleState = moduleState;
            // Starts empty, never null, so AvailiableCountriesIds is safe right after
            // construction.
            AvailableCountries = new Dictionary<Country, Dictionary<string, Stencil>>();
        }
    }
}
