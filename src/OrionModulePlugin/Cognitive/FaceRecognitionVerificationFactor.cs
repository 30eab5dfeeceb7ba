/*
 * Face recognition factor whose Key is the numeric id as text and whose Key2 is the person's full
 * name, so the post-processor can match it by either one.
 */
using System;

namespace OrionModulePlugin.Cognitive
{
    internal class FaceRecognitionVerificationFactor : VerificationFactor
    {
        private readonly string _firstName;
        private readonly string _lastName;
        private readonly string _secondName;
        private readonly Guid _guid;
        private DateTime _time;
        private readonly int _id;

        public FaceRecognitionVerificationFactor(Guid guid, DateTime time, string firstName, string secondName,string lastName, int id)
        {
            _firstName = firstName;
            _secondName = secondName;
            _lastName = lastName;
            _guid = guid;
            Time = time;
            _id = id;
        }

        public override Guid ModuleGuid()
        {
            return _guid;
        }
        public override DateTime Time
        {
            get => _time;
            set => _time = value;
        }

        public override int Id => _id;

        /// <summary>
        /// Id 42 gives "42". Faces without an external id carry 0 and so all get Key "0".
        /// </summary>
        public override string Key => string.Format("{0}", Id);

        /// <summary>
        /// Last, first and second name joined by single spaces; a null part formats as empty, e.g.
        /// "L F ".
        /// </summary>
        public override string Key2 => string.Format("{0} {1} {2}", _lastName, _firstName, _secondName);
    }
}
