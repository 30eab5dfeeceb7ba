/*
 * Persisted visualiser settings holding whether queue overlays are shown, true by default. On
 * deserialization the flag is first reset to true, and then any value in the obsolete
 * ShowAnalystResult field is copied into it and that field is set to null, so older saved data
 * moves to the plain flag.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using Gardalor.GUI;

namespace QueueCounter
{
	[Serializable]
	class VisualiserParams
	{
		VisualiserParams() 
		{ }

		public static VisualiserParams Create()
		{
			return new VisualiserParams();
		}

		/// <summary>
		/// OptionalField lets older saved data without this field load; it then reads true.
		/// </summary>
		[System.Runtime.Serialization.OptionalField]
        private bool _isShowAnalystResult = true;

		[System.Runtime.Serialization.OptionalField]
		[Obsolete]
		public ParameterWithChangeHandler<bool> ShowAnalystResult;

		public bool IsShowAnalystResult
		{
			get { return _isShowAnalystResult; }
			set { _isShowAnalystResult = value; }
		}
		
		[System.Runtime.Serialization.OnDeserializing]
		void OnDeserializingMethod(System.Runtime.Serialization.StreamingContext context)
		{
			// Field initializers do not run during binary deserialization, so the default is set
			// here before the stored fields are read.
			_isShowAnalystResult = true;
		}

		[System.Runtime.Serialization.OnDeserialized]
		void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
		{
			if (ShowAnalystResult != null)
			{
				IsShowAnalystResult = ShowAnalystResult.GetValue();
				ShowAnalystResult = null;
			}
		}
	}
}
