namespace Gardalor.Archiving
{
	/// <summary>
	/// Serialized by both mechanisms, so renaming or retyping the public fields changes the stored
	/// and transmitted form.
	/// </summary>
	[System.Serializable, System.AlarusSerializable]
	public class DbLink: ArchivePos
	{
        #region - Constructors

        /// <summary>
        /// Конструктор объекта для обработки записей в БД.
        /// </summary>
        /// <param name="srcid">ID объекта, для которого осуществляется обработка записей в БД.</param>
        /// <param name="timestmp">Последнее значение метки времени.</param>
        /// <param name="fileid">ID файла, в котором содержится запись с timestamp.</param>
        /// <param name="filepos">Позиция записи в файле, в котором содержится запись с timestamp.</param>
        public DbLink(
			System.Guid srcid,
			System.DateTime timestmp,
			System.Guid fileid,
			System.Int64 filepos)
			: base(fileid, filepos)
		{
			// FileId and FilePos are set by the ArchivePos base constructor; only the source and
			// timestamp are stored here.
			this.srcid = srcid;
			this.timestmp = timestmp;
		}

		#endregion
		/// <summary>
		/// ID объекта-источника записи
		/// </summary>
		public System.Guid srcid;
		/// <summary>
		/// Метка времени записи
		/// </summary>
		public System.DateTime timestmp;
		/// <summary>
		/// Имя таблицы
		/// </summary>
		public const string Name = "links";

		/// <summary>
		/// Сравнение двух объектов
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			// Equality needs all four of timestamp, file, position and source to match;
			// GetHashCode is not overridden here, so instances used as hash keys may not group as
			// equal.
			if ((obj is DbLink) && ((obj as DbLink).timestmp == this.timestmp) && ((obj as DbLink).FileId == this.FileId) && ((obj as DbLink).FilePos == this.FilePos) && ((obj as DbLink).srcid == this.srcid))
				return true;
			else
				return false;
		}
	}
}
