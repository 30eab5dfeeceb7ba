using System;

public class StreamSubscription
{
    public Action<Byte[]> Callback; // действие происходящее с потоком
    public string Channel; // ключ проверки для отдельного потока
    public int Slot; // размер данных потока

    public StreamSubscription(Action<Byte[]> Decode, string Key, int Size) // конструктор
    {
        Callback = Decode;
        Channel = Key;
        Slot = Size;
    }
}
