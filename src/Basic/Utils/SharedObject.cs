using System;
using System.Collections.Generic;
using Gardalor.Common.Utils;
using Basic.Utils.Memory;

namespace Basic.Utils
{
  /// <summary>
  /// Предоставляет функциональность по созданию объектов для разделения между несколькими вызовами – «общего использования».
  /// <remarks>
  /// <para>
  /// Когда создается общий объект, создается объект для внутренних нужд, который отслеживает количество ссылок на этот объект.
  /// </para>
  /// </remarks>
  /// </summary>
  public class SharedObject<T> where T: IDisposable
  {
    /// <summary>
    /// Словарь, хранит разделяемые объекты вместе со счётчиками ссылок на них
    /// </summary>
    private static readonly Dictionary<string, SmartReference<T>> ObjectsDictionary = new Dictionary<string, SmartReference<T>>();

    /// <summary>
    /// Предоставляет либо существующий экземпляр объекта, определенного ассоциированным с ним ключом, либо создает новый экземпляр объекта, если такого экземпляра не существует.
    /// </summary>
    /// <param name="key">Имя, используемое для того чтобы опознать разделяемый объект.</param>
    /// <param name="createDelegate">Способ создания объекта</param>
    /// <returns>Объект, который ранее был создан для разделения</returns>
    public static T Get(string key, Func<T> createDelegate)
    {
      // One static dictionary exists per T, and the lock serialises Get and Return for that T.
      // createDelegate runs inside the lock. If it throws, no entry is added.
      lock (ObjectsDictionary)
      {
        SmartReference<T> smartReference;

        if (ObjectsDictionary.TryGetValue(key, out smartReference))
        {
          // For an existing key createDelegate is never invoked, so a different factory passed
          // later is ignored.
          smartReference.AddSubscriber();
        }
        else
        {
          // The new object is added only after createDelegate returns successfully.
          smartReference = new SmartReference<T>(createDelegate());
          ObjectsDictionary.Add(key, smartReference);
        }

        return smartReference.Object;
      }
    }

    /// <summary>
    /// Освобождает ссылку на объект; если никто больше его не использует, объект удаляется из словаря
    /// </summary>
    /// <param name="key">Ключ используемый для того чтобы получить значение из словаря объектов</param>
    public static void Return(string key)
    {
      // An unknown key, or a second Return after removal, is silently ignored.
      lock (ObjectsDictionary)
      {
        SmartReference<T> smartReference;

        if (!ObjectsDictionary.TryGetValue(key, out smartReference))
        {
          return;
        }

        // The entry stays while any subscriber remains. Each Get should be matched by exactly one
        // Return with the same key.
        if (smartReference.RemoveSubscriber() != 0)
        {
          return;
        }

        // Once removed, the next Get for this key creates a fresh object through its delegate.
        ObjectsDictionary.Remove(key);
      }
    }
  } //EndClass
} //EndNamespace
