using System;
using Gardalor.IpDevices.Storage.Archive;

//Архивный фрагмент с порядковым номером
public class NumberedArchiveFragment : ArchiveFragment
{
    //Конструктор расширенного класса для архива 
    public NumberedArchiveFragment(DateTime startTime, DateTime endTime, uint fragmentNumber) : base(startTime, endTime)
    {
        // The number is fixed at construction; the setter is private.
        FragmentNumber = fragmentNumber;
    }

    //Номер фрагмента
    private uint _fragmentNumber;
    public uint FragmentNumber
    {
        get { return _fragmentNumber; }
        private set { _fragmentNumber = value; }
    }
}
