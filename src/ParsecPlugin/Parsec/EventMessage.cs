/*
 * Plain serializable record of one ParsecGeneral event: its index, code, source identifier and
 * name, type and subject.
 */
using System;

namespace ParsecPlugin.Parsec
{
  /// <summary>
  ///   Сообщение о событии ParsecGeneral.
  /// </summary>
  [Serializable]
  [GardalorSerializable]
  internal class EventMessage
  {
    #region Properties

    public int Index { get; set; }

    public int EventCode { get; set; }

    public Guid EventSourceId { get; set; }

    public string EventType { get; set; }

    public string Subject { get; set; }

    public string EventSource { get; set; }

    #endregion
  }
}
