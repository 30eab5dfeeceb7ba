using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor.Analysis;

/// <summary>
/// Описывает класс-индекс объекта. Не добавлять в него DataMember'ы!!!! 
/// По результатам компарации у объектов выставят культовые параметры.
/// </summary>
public abstract class ObjectIndex : ICloneable
{
	/// <summary>
	/// Every serialized index starts with the 16 bytes of its type GUID; CreateFromBytes uses them
	/// to choose the subclass.
	/// </summary>
	private const int GuidSize = 16;
	/// <summary>
	/// Each cluster is stored as a fixed 73-byte record, the size LoadFromBytes reads per cluster.
	/// </summary>
	private const int ClusterRecordSize = 73;
	/// <summary>
	/// These GUIDs come from the Guid attributes on HumanIndex and CarIndex, so changing an
	/// attribute makes earlier stored bytes unreadable.
	/// </summary>
	private static readonly Guid HumanIndexGuid =	typeof (Gardalor.Analysis.ObjectIndexing.HumanIndex).GUID;
	private static readonly Guid CarIndexGuid =	typeof (Gardalor.Analysis.ObjectIndexing.CarIndex).GUID;
	public List<ClusterStatistics> Parts =	new List<ClusterStatistics>(); //Templates in detected motionObject

	public bool IsFlagged; //сложные или простые нормы используются при классификации

	//для исключения ошибочного обновления норм в классификаторе с изменившимися настройками 
	public double Score = Double.NaN; //calibration value for pprox_TO_templ alg

	public bool IsComplete; //используется ли юзерская разметка (RECALCULATED_CHECK)

	/// <summary>
	/// Архетип всех объектов. если человек - то он всегда пересекает line
	/// ВНИМАНИЕ!!!!!!!!!! время жизни объекта (ActiveTime) везде убрали, и теперь байт класса объекта всегда свободен
	/// </summary>
	public const byte NoneFlag = 0;

	public abstract PossibleClasses ClassKind { get; }

	/// <summary>
	/// Compare this template with other. 0... infinity. 0 on equality
	/// </summary>
	/// <param name="patternObj">Guidlines for comparation</param>
	/// <param name="tmpBuffers">Различные буферы для уменьшения затрат памяти на выполнение функции</param>
	/// <param name="compPar">Parameter for comparator</param>
	public abstract double ComputeDistance(ObjectIndex patternObj, FeatureVectors tmpBuffers, ComparisonOptions compPar);


	/// <summary>
	/// сравнивает список неизменнхы эталонов patternList с тем, что записан в this,
	/// подбирая комбинацию переворотов для наибольшего схождения
	/// </summary>
	/// <param name="patternList">список неизменнхы эталонов</param>
	/// <param name="tmpBuffers">Различные буферы для уменьшения затрат памяти на выполнение функции</param>
	/// <param name="compPar">настройки компаратора эталонов</param>
	/// <returns>лучшую из найденных разниц</returns>
	public abstract double ComputeListDistance(List<AbstractIndex> patternList, FeatureVectors tmpBuffers, ComparisonOptions compPar);


	/// <summary>
	/// Compare object class
	/// </summary>
	/// <param name="other">Object to compare</param>
	/// <returns>true if same class</returns>
	public bool IsSameKind(ObjectIndex other)
	{
	 // Exact runtime types must match; a subclass of HumanIndex does not count as the same kind.
	 return GetType()==other.GetType();
	}
	/// <summary>
	/// Layout is the type GUID followed by SerializeBody's output. Returns null when there are no
	/// parts or writing fails.
	/// </summary>
	public byte[] SerializeWithId()
	{
	    try
	    {
	        byte[] data = SerializeBody();
	        if (data != null && data.Length > 0)
	        {
	            using (MemoryStream ms = new MemoryStream(GuidSize + data.Length))
	            {
	                using (BinaryWriter bw = new BinaryWriter(ms))
	                {
	                    Guid id = GetType().GUID;
	                    bw.Write(id.ToByteArray());
	                    bw.Write(data, 0, data.Length);
	                }
	                ms.Flush();
	                return ms.ToArray();
	            }
	        }
	    }
	    catch (Exception)
	    {
	        return null;
	    }

	    return null;
	}

    /// <summary>
    /// Reads the body written by SerializeBody. The trailing flags and score are optional: shorter
    /// records leave the current defaults, so older data without these fields still loads.
    /// </summary>
    protected bool LoadFromBytes(byte[] data)
	{
        try
        {
            if (data != null && data.Length > 0)
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        //Read normas of object
                        int normsCount = br.ReadInt32();
                        // A zero or negative count leaves Parts untouched, keeping the empty list
                        // from construction.
                        if (normsCount > 0)
                        {
                            Parts = new List<ClusterStatistics>(normsCount);
                            for (int i = 0; i < normsCount; i++)
                            {
                                ClusterStatistics norm = new ClusterStatistics(
                                    br.ReadBytes(ClusterRecordSize));
                                Parts.Add(norm);
                            }
                        }
                        //Если не прочитали до конца - значит дальше поля с простыми нормами
                        if (br.BaseStream.Position < br.BaseStream.Length)
                            IsFlagged = br.ReadBoolean();
                        //Если не прочитали до конца - значит дальше поля с юзерскими нормами
                        if (br.BaseStream.Position < br.BaseStream.Length)
                            IsComplete = br.ReadBoolean();
                        if (br.BaseStream.Position < br.BaseStream.Length)
							Score = br.ReadDouble();
						// Returns true even when the trailing fields are absent; any read error is
						// logged and gives false.
						return true;
                    }
                }
            }
            return false;
        }
        catch (Exception e)
        {
            ErrorLogger.LogError(e,
                "");
            return false;
        }
    }


    /// <summary>
    /// Layout: count as Int32, count records, IsFlagged, IsComplete, then Score as a double. Fields
    /// must stay in this order since LoadFromBytes reads them by position.
    /// </summary>
    protected byte[] SerializeBody()
	{
        try
        {
            if (Parts != null && Parts.Count > 0)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (BinaryWriter bw = new BinaryWriter(ms))
                    {
                        //Save all normas to this motion object
                        bw.Write(Parts.Count);
                        foreach (ClusterStatistics pixelCluster in Parts)
                        {
                            bw.Write(pixelCluster.ToBytes());
                        }
                        bw.Write(IsFlagged);
                        bw.Write(IsComplete);
						bw.Write(Score);
					}
                    ms.Flush();
                    return ms.ToArray();
                }
            }
        }
        catch (Exception e)
        {
            ErrorLogger.LogError(e,
                "Ошибка при серилизации PeopleVideoObjectIndex.");
        }

        return null;
    }

    /// <summary>
    /// Создать объект конкретного типа из переданного массива байтов.
    /// </summary>
    /// <param name="data">Массив байтов, в котором содержаться закодированные данные.</param>
    /// <returns>Нужный объект, или null, если что-то пошло не так.</returns>
    public static ObjectIndex CreateFromBytes(byte[] data)
    {
        try
        {
            // Data no longer than the GUID cannot hold a body and gives null.
            if (data != null && data.Length > GuidSize)
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        ObjectIndex newIndex;

                        Guid guid = new Guid(br.ReadBytes(GuidSize));
                        if (guid == HumanIndexGuid)
                            newIndex = new Gardalor.Analysis.ObjectIndexing.HumanIndex();
                        else if (guid == CarIndexGuid)
                            newIndex = new Gardalor.Analysis.ObjectIndexing.CarIndex();
                        else
                            throw new System.Exception("Classified Object has unknown ID");

                        // A body that LoadFromBytes cannot read gives null.
                        if (!newIndex.LoadFromBytes(
                            br.ReadBytes(data.Length - GuidSize)))
                            return null;

                        return newIndex;
                    }
                }
            }
        }
        catch (Exception)
        {
            return null;
        }

        return null;
    }

    /// <summary>
    /// Создает копию объекта класса.
    /// </summary>
    /// <returns>Копия объекта класса.</returns>
    public object Clone()
    {
        // A deep copy goes through a full serialize and parse round trip; an index with no parts
        // serializes to null and so clones to null.
        return CreateFromBytes(SerializeWithId());
    }
}
