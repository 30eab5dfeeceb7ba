/*
 * Keeps one process-wide list of per-channel people counters, loaded from a binary file in the
 * application data directory when the singleton is created and written back by SaveIfDue.
 * UpdateCounter, SaveIfDue and GetCounter all take the same lock, so updates, reads and saves of
 * the list do not interleave. The list stays null, and HasCounters false, when the file is absent
 * or fails to load; the first UpdateCounter then creates it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Alrelin.ZalraRo;
using Gardalor;

public class CounterStore
{
    private const string CountersFileName = "counters.bin";

    private static readonly TimeSpan SaveInterval = TimeSpan.FromMinutes(2);

    private List<CounterNode> _counters;
    public bool HasCounters => _counters != null;
    private readonly object _syncRoot = new object();
    public static readonly CounterStore Instance = new CounterStore();
    private DateTime _lastSaveTime = DateTime.MinValue;
    
    private CounterStore()
    {
      string fileFullName = GetFileFullName();

      if (!File.Exists(fileFullName))
        return;

      // LoadCounters logs and returns null on any read or deserialization error, so the store
      // starts empty instead of failing construction.
      _counters =
        CounterSerializer.LoadCounters(fileFullName);
    }

    private string GetFileFullName()
    {
      string directoryName = AppDataPaths.GetDataDirectory();
      directoryName = Path.Combine(directoryName, CountersFileName);

      return directoryName;
    }

    public void UpdateCounter(CounterNode node)
    {
      lock (_syncRoot)
      {
        if (_counters == null)
          _counters = new List<CounterNode>();

        for (int i = 0; i < _counters.Count; i++)
        {
          if (_counters[i].Channel == node.Channel)
          {
            // A node replaces the stored one only if neither count goes down. For example, stored
            // In 10, Out 4 and incoming In 9, Out 5 is logged and dropped because In fell.
            if (_counters[i].In > node.In || _counters[i].Out > node.Out)
            {
              string msg = "Ошибка Update! channel = " + _counters[i].Channel + " " +
                           "_counters[i].In = " + _counters[i].In + " " +
                           "_counters[i].Out = " + _counters[i].Out + " " +
                           "node.In = " + node.In + " " +
                           "node.Out = " + node.Out;
              LoggerStore.Log(msg);
              return;
            }

            _counters[i] = node;
            return;
          }
        }

        // A channel not yet in the list is appended.
        _counters.Add(node);
      }
    }

    public void SaveIfDue(bool abort)
    {
      lock (_syncRoot)
      {
        // abort forces a write; otherwise a write happens at most every two minutes. Because
        // _lastSaveTime starts at DateTime.MinValue, the first call always writes.
        if (abort || IsSaveDue())
        {
          Save();

          // The save time advances even when Save wrote nothing because the list was null.
          _lastSaveTime = DateTime.Now;
        }
      }
    }

    private bool IsSaveDue()
    {
      return DateTime.Now > _lastSaveTime + SaveInterval;
    }

    private void Save()
    {
      if (_counters == null)
        return;

      string fileName = GetFileFullName();
      CounterSerializer.WriteCounters(_counters, fileName);
    }
    
    public CounterNode GetCounter(Guid channel)
    {
      lock (_syncRoot)
      {
        foreach (CounterNode node in _counters)
        {
          if (node.Channel == channel)
          {
            return node;
          }
        }

        return new CounterNode();
      }
    }

    private static class CounterSerializer
    {
      public static List<CounterNode> LoadCounters(string fileName)
      {
        try
        {
          var bytes = File.ReadAllBytes(fileName);
          return Deserialize(bytes);
        }
        catch (Exception e)
        {
          LoggerStore.Write(e, "Ошибка при десериализации CounterNode");

          return null;
        }
      }

      private static List<CounterNode> Deserialize(byte[] data)
      {
        BinaryFormatter bf = new BinaryFormatter();
        // The binder limits the deserialized graph to the counter list types, Guid, DateTime,
        // string and primitives. Anything else throws SerializationException, which LoadCounters
        // catches.
        bf.Binder = new CounterTypesBinder();
        using (MemoryStream ms = new MemoryStream(data))
        {
          return (List<CounterNode>)bf.Deserialize(ms);
        }
      }

      public static void WriteCounters(List<CounterNode> data, string fileName)
      {
        byte[] bytes = Serialize(data);
        File.WriteAllBytes(fileName, bytes);
      }

      private static byte[] Serialize(List<CounterNode> counterNodes)
      {
        BinaryFormatter bf = new BinaryFormatter();

        using (var ms = new MemoryStream())
        {
          bf.Serialize(ms, counterNodes);
          ms.Position = 0;
          return ms.ToArray();
        }
      }
    }

    private sealed class CounterTypesBinder : SerializationBinder
    {
      private static readonly Type[] AllowedTypes =
      {
        typeof(List<CounterNode>), typeof(CounterNode), typeof(CounterNode[]), typeof(Guid), typeof(DateTime), typeof(string)
      };

      public override Type BindToType(string assemblyName, string typeName)
      {
        // The type is resolved from the stream's own assembly and type names; a name that cannot
        // be resolved gives null and is rejected like a disallowed type.
        Type type = Type.GetType(typeName + ", " + assemblyName);
        if (type != null && (type.IsPrimitive || Array.IndexOf(AllowedTypes, type) >= 0))
          return type;

        throw new SerializationException("Недопустимый тип при десериализации: " + typeName);
      }
    }
  }
