/*
 * Controls camera pan and tilt over HTTP by building CGI URLs from GetBaseUrl and sending them
 * with CameraHttpClient3. ExecuteMove turns a move into one command, which is sent once, or into
 * two commands for a diagonal. A background worker resends those two commands every 500 ms until
 * Stop cancels it. Stop cancels that worker and then sends the stop command. Presets are not
 * supported: GetPresetsNames returns null and SetPresetPosition does nothing.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using Basic.Utils.Xml;
using MideDor.DevCon.EasyN.Basic.JSON;
using MideDor.DevCon.EasyN.Basic.Tasks.Attributes;
using Basic.Utils.MIME;
using MideDor.DevCon.EasyN.Basic.Tasks.TaskPool;
using MideDor.DevCon.EasyN.Basic.Utils.Text;

public class PtzCameraController3 : PtzControllerBase
{
   #region Внутренние переменные
   /// <summary>
   /// Non-null only while a two-direction move is being repeated; Stop cancels it and clears it.
   /// </summary>
   private ThreadHelper ptzWorker = null;
   /// <summary>
   /// The worker reads this field once when it starts. Later ExecuteMove calls that arrive while it
   /// runs change the field but not the commands it is already repeating.
   /// </summary>
   private string[] continuousCommands = null;
   #endregion

   #region Конструктор, инициализация
   /// <summary>
   /// Конструктор класса
   /// </summary>
   /// <param name="ip">IP-адрес</param>
   /// <param name="port">Порт для управления</param>
   /// <param name="channel">Суффикс для URL</param>      
   public PtzCameraController3( string ip, string port, string channel )
       : base( ip, port, channel )
   {
   }
   #endregion

   #region Публичные методы
   public override void Initialize()
   {
      // Тут ничего не делаем
   }

   /// <summary>
   /// Returns null, not an empty array, so callers must handle null.
   /// </summary>
   public override string[] GetPresetsNames()
   {
      return null;
   }

   public override void SetPresetPosition( int n )
   {
   }

   public override void Stop()
   {
      // Прерываем постоянные PTZ-команды, если они были...
      if (ptzWorker != null)
      {
         // Clearing the field after Cancel lets the next two-direction move start a fresh worker.
         ptzWorker.Cancel();
         ptzWorker = null;
      }
      // Отсылаем команду остановки движения...
      string[] p = BuildPtzCommands( 0, 0 );
      CameraHttpClient3.SendCommand( GetCredentials(), p[0] );            
   }
   #endregion

   #region Внутренние функции

   /// <summary>
   /// Only the sign of each value matters. For example, (5, -3) gives "right" and "down", which are
   /// handed to the worker, while (0, 4) gives a single "up" that is sent once.
   /// </summary>
   protected override void ExecuteMove( int horzMove, int vertMove )
   {
      // Формируем набор постоянных PTZ-команд...         
      string[] ptzCommands = BuildPtzCommands( horzMove, vertMove );
      if (ptzCommands.Length == 1) // Одноразовая команда...
      {            
         CameraHttpClient3.SendCommand( GetCredentials(), ptzCommands[0] );
      }
      else // Постоянная команда...
      {
         // Выполняем постоянные PTZ-команды...
         continuousCommands = ptzCommands;
         // If a worker already runs, no second one is started; the existing one keeps its own
         // command array.
         if (ptzWorker == null)                          
            ptzWorker = ThreadHelper.Start( ContinuousMoveWorker );            
      }
   }

   // Обработчик потока изменения PTZ
   private void ContinuousMoveWorker( WorkerContext ctx )
   {
      try
      {
         // The state, or without one the commands kept by ExecuteMove, must be a string[]; any other
         // value throws and is only logged, which ends the worker.
         string[] commands = (string[])ctx.State ?? continuousCommands;
         CancellationToken token = ctx.Token;
         // Each pass sends every command and waits 500 ms after each one. A diagonal pair
         // therefore alternates, for example right, 500 ms, up, 500 ms. The token is checked only
         // between full passes.
         while (!token.IsCancellationRequested)
         {
            foreach (string command in commands)
            {
               CameraHttpClient3.SendCommand( GetCredentials(), command );
               ThreadHelper.Wait( 500 );
            }
         }
      }
      catch (Exception e)
      {
         // The error is only logged and the worker then ends.
         Logger.LogError2( e, "Ошибка в потоке выполнения PTZ-команд для эмуляции непрерывного движения" );
      }
   }

   /// <summary>
   /// count is the number of non-zero axes, or 1 when both are zero, so the result has one or two
   /// elements. Each element is GetBaseUrl() plus the fixed CGI prefix plus a direction word. For
   /// example, (0, -7) gives count 1 and the single action "down".
   /// </summary>
   private string[] BuildPtzCommands( int horzMove, int vertMove )
   {
      string pkt = "web/cgi-bin/hi3510/ptzctrl.cgi?-step=0&-act=";
      int count = 0;
      // Определяем количество поворотов...
      if (horzMove != 0)
      {
         count++;
      }
      if (vertMove != 0)
      {
         count++;
      }
      if (horzMove == 0 && vertMove == 0) // Остановка...
         count++;
      string[] commands = null;
      if (count == 2)
      {
         commands = new string[count];
         if (horzMove > 0 && vertMove > 0)
         {
            commands[0] = string.Format( "{0}{1}right", GetBaseUrl(), pkt );
            commands[1] = string.Format( "{0}{1}up", GetBaseUrl(), pkt );
         }
         else if (horzMove > 0 && vertMove < 0)
         {
            commands[0] = string.Format( "{0}{1}right", GetBaseUrl(), pkt );
            commands[1] = string.Format( "{0}{1}down", GetBaseUrl(), pkt );
         }
         else if (horzMove < 0 && vertMove > 0)
         {
            commands[0] = string.Format( "{0}{1}left", GetBaseUrl(), pkt );
            commands[1] = string.Format( "{0}{1}up", GetBaseUrl(), pkt );
         }
         else if (horzMove < 0 && vertMove < 0)
         {
            commands[0] = string.Format( "{0}{1}left", GetBaseUrl(), pkt );
            commands[1] = string.Format( "{0}{1}down", GetBaseUrl(), pkt );
         }
      }
      if (count == 1)
      {
         commands = new string[count];
         if (horzMove > 0 && vertMove == 0)
         {
            commands[0] = string.Format( "{0}{1}right", GetBaseUrl(), pkt );
         }
         else if (horzMove < 0 && vertMove == 0)
         {
            commands[0] = string.Format( "{0}{1}left", GetBaseUrl(), pkt );
         }
         else if (horzMove == 0 && vertMove > 0)
         {
            commands[0] = string.Format( "{0}{1}up", GetBaseUrl(), pkt );
         }
         else if (horzMove == 0 && vertMove < 0)
         {
            commands[0] = string.Format( "{0}{1}down", GetBaseUrl(), pkt );
         }
         else if (horzMove == 0 && vertMove == 0)
         {
            commands[0] = string.Format( "{0}{1}stop", GetBaseUrl(), pkt );
         }
      }         
      return commands;
   }
   #endregion
}
