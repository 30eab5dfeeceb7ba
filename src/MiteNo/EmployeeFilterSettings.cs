/*
 * Holds the employee filter choice, either allow everything or lists of group and employee ids, in
 * a serializable form, and restores the defaults after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MiteNo
{
    [Serializable]
    [GardalorSerializable]
    internal class EmployeeFilterSettings
    {
        /// <summary>
        /// Nullable so that a value missing from the stream can be detected and treated as true.
        /// </summary>
        [OptionalField] private bool? _allowAll = true;
        [OptionalField] private List<Guid> _allowedGroups = new List<Guid>();
        [OptionalField] private List<Guid> _allowedEmployees = new List<Guid>();

        public bool AllowAll
        {
            get { return _allowAll ?? true; }
            set { _allowAll = value; }
        }

        public List<Guid> AllowedGroups
        {
            get { return _allowedGroups; }
            set { _allowedGroups = value; }
        }

        public List<Guid> AllowedEmployees
        {
            get { return _allowedEmployees; }
            set { _allowedEmployees = value; }
        }

        /// <summary>
        /// Formatter deserialization does not run field initializers, so fields absent from the
        /// stream arrive as null. This method puts back allow-all and empty lists.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (_allowAll == null)
            {
                _allowAll = true;
            }

            if (_allowedGroups == null)
            {
                _allowedGroups = new List<Guid>();
            }

            if (_allowedEmployees == null)
            {
                _allowedEmployees = new List<Guid>();
            }
        }
    }
}
