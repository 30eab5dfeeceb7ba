using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Threading;
using FaceVACSPlugin.GUI;
using FaceVACSPlugin.GUI.Controls;

namespace FaceVACSPlugin {
    /// <summary> Отправитель данных </summary>
    public partial interface IQueueWriter<in T> {
        bool IsDisposed { get; }

        /// <summary>
        /// The value is set through this method, while IsNeedFullDecode only reads it back.
        /// </summary>
        void SettIsNeedFullDecode(bool value);
        bool IsNeedFullDecode { get; }
    }

    /// <summary> Получатель данных </summary>
    public partial interface IQueueReader<T> {
        /// <summary>
        /// Задать параметры уведомления о приходе данных
        /// </summary>
        /// <param name="context">На каком потоке вызвать отрисовку</param>
        /// <param name="handler">Обработчик который будет вызван</param>
        /// <param name="onlyWhenEmpty">Вызывать только при первом событии</param>
        void SetNotifyData(SynchronizationContext context, SendOrPostCallback handler, bool onlyWhenEmpty);

        /// <summary>
        /// Readers can wait on this handle for incoming data instead of using the timed Dequeue
        /// overloads.
        /// </summary>
        WaitHandle GetWaitHandle();
        
        string GroupName { get; set; }

        bool IsClientServerQueue { get; set; }

        /// <summary>
        /// Удалить очередь
        /// </summary>
        void Dispose();
    }

    /// <summary>
    /// Lets callers refresh an object through one parameterless call without knowing its concrete
    /// type.
    /// </summary>
    internal interface IUpdateable {
        void Update();
    }

    /// <summary>
    /// Members take the values 0 to 3 in declaration order, so reordering changes any stored or
    /// transmitted value.
    /// </summary>
    public enum InterceptModes {
        /// <summary> Ничего не перехватывать </summary>
        None,

        /// <summary> Только перехватывать </summary>
        OnlyIntercept,

        /// <summary> Перехватывать или не перехватывать всё, в зависимости от внешних настроек </summary>
        All,

        /// <summary>
        /// Перехватывать только распознанные (в зависимости от установленного состояния фильтра) и пересчитывать при необходимости.
        /// </summary>
        OnlyRecognized
    }
}
