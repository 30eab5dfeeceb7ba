/*
 * Defines one serializable catalog entry: a vehicle's plate strings, brand and color, plus owner,
 * company and contact details. Every property is a plain get/set over its own field with no checks
 * or defaults, so strings start as null and Id starts as Guid.Empty until set. Lists of these come
 * from the CSV catalog reader, are held in CatalogSettings, and are copied into RayEvent when the
 * matcher returns one for a recognized plate.
 */
using System;

namespace RayPlugin
{
    /// <summary>
    /// Binary serialization stores the private fields by name, so renaming a field changes the
    /// stored form of saved catalog settings.
    /// </summary>
    [Serializable]
    public class Car
    {
        private Guid _id;
        private string _sourcePlateString;
        private string _sourcePlateStringFormat;
        private string _carBrand;
        private string _carColor;
        private string _ownerLastName;
        private string _ownerFirstName;
        private string _ownerPatronymic;
        private string _companyName;
        private string _job;
        private string _phone;
        private string _additionalInfo;

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string SourcePlateString
        {
            get { return _sourcePlateString; }
            set { _sourcePlateString = value; }
        }
        public string SourcePlateStringFormat
        {
            get { return _sourcePlateStringFormat; }
            set { _sourcePlateStringFormat = value; }
        }
        public string CarBrand
        {
            get { return _carBrand; }
            set { _carBrand = value; }
        }
        public string CarColor
        {
            get { return _carColor; }
            set { _carColor = value; }
        }
        public string OwnerLastName
        {
            get { return _ownerLastName; }
            set { _ownerLastName = value; }
        }
        public string OwnerFirstName
        {
            get { return _ownerFirstName; }
            set { _ownerFirstName = value; }
        }
        public string OwnerPatronymic
        {
            get { return _ownerPatronymic; }
            set { _ownerPatronymic = value; }
        }
        public string CompanyName
        {
            get { return _companyName; }
            set { _companyName = value; }
        }
        public string Job
        {
            get { return _job; }
            set { _job = value; }
        }
        public string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }
        public string AdditionalInfo
        {
            get { return _additionalInfo; }
            set { _additionalInfo = value; }
        }
    }
}
